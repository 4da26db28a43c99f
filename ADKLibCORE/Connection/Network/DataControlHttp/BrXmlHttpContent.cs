using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Serialization;

namespace Norvirex.Connection.Network.DataControlHttp
{
    public static class BrXmlHttpContent
    {
        /// <summary>The object as a UTF-8 XML document under rootName.</summary>
        public static HttpContent Create<T>(XmlSerializerNamespaces ns, string rootName, T obj)
        {
            using (var ms = new MemoryStream())
            {
                using (var writer = new StreamWriter(ms, new UTF8Encoding(false)))
                {
                    new XmlSerializer(typeof(T), new XmlRootAttribute(rootName)).Serialize(writer, obj, ns);
                }
                var content = new ByteArrayContent(ms.ToArray());
                content.Headers.ContentType = new MediaTypeHeaderValue("application/xml") { CharSet = "utf-8" };
                return content;
            }
        }
    }
}
