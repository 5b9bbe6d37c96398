using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace GlobalSharedDataLib.Net.Utilities
{
    /// <summary>
    /// Objects travel and are stored as XML text in UTF-16 (little endian, no byte order mark).
    /// </summary>
    public static class Serialization
    {
        public static byte[] SerializeObject<T>(T obj)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, obj);
                return Encoding.Unicode.GetBytes(writer.ToString());
            }
        }

        public static T DeserializeObject<T>(byte[] data)
        {
            return DeserializeObject<T>(Encoding.Unicode.GetString(data));
        }

        public static T DeserializeObject<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
