using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Norvirex.DataControl
{
    /// <summary>Base of the Phoenix XML documents: no namespace, parsed with XmlSerializer.</summary>
    [Serializable]
    public abstract class BrXmlRootElement
    {
        public static XmlSerializerNamespaces NAMESPACE_DICTIONARY = new XmlSerializerNamespaces(new[] { new XmlQualifiedName("", "") });

        /// <exception cref="ArgumentException">the stream is no such document</exception>
        public static T Parse<T>(Stream s)
        {
            try
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(s);
            }
            catch (InvalidOperationException e)
            {
                throw new ArgumentException("wrong xml format", e);
            }
        }
    }
}
