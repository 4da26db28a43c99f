using System;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    [Serializable]
    public class BrVcard
    {
        [XmlAttribute("id")]
        public int Id { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("number")]
        public string Number { get; set; }

        public void setId(int id) { Id = id; }
    }
}
