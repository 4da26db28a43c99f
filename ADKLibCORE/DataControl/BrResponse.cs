using System;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    [Serializable]
    public class BrResponse
    {
        /// <summary>-1 = no id.</summary>
        [XmlAttribute("id")]
        public int Id { get; set; } = -1;

        [XmlAttribute("result")]
        public string Result { get; set; }

        public bool isSuccess() { return Result == "success"; }
        public int getId() { return Id; }
    }
}
