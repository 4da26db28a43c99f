using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    /// <summary>The device's answer to a phone book or fax feed change; status 100 = success.</summary>
    [Serializable]
    [XmlRoot("responses")]
    public class BrResponses : BrXmlRootElement
    {
        [XmlAttribute("status")]
        public int Status { get; set; }

        [XmlElement("response")]
        public List<BrResponse> Response { get; set; } = new List<BrResponse>();

        public int getStatus() { return Status; }
        public List<BrResponse> getResponse() { return Response; }
    }
}
