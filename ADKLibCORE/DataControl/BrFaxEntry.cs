using System;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    [Serializable]
    public class BrFaxEntry
    {
        [XmlAttribute("image_id")]
        public string ImageId { get; set; }

        public string getImageId() { return ImageId; }
    }
}
