using System;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    /// <summary>One capability element: supported="true|false", optionally constrained.</summary>
    [Serializable]
    public class BrCapabilityItem
    {
        [XmlAttribute("constrained")]
        public string Constrained { get; set; }

        [XmlAttribute("supported")]
        public bool Supported { get; set; }
    }
}
