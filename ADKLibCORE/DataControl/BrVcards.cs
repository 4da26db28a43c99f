using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    [Serializable]
    [XmlRoot("vcards")]
    public class BrVcards : BrXmlRootElement
    {
        [XmlElement("vcard")]
        public List<BrVcard> Vcard { get; set; } = new List<BrVcard>();

        private BrPhoneBookType phoneBookType;

        public List<BrVcard> getVcard() { return Vcard; }
        public BrPhoneBookType getPhoneBookType() { return phoneBookType; }
        public void setPhoneBookType(BrPhoneBookType phoneBookType) { this.phoneBookType = phoneBookType; }
    }
}
