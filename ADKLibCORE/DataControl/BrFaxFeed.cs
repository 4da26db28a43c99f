using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    /// <summary>The received-fax index (faxes/rx/index).</summary>
    [Serializable]
    [XmlRoot("feed")]
    public class BrFaxFeed : BrXmlRootElement
    {
        [XmlElement("entry")]
        public List<BrFaxEntry> Entry { get; set; } = new List<BrFaxEntry>();
    }
}
