/*
 * Wraps one string as the data attribute of a StringData element. This is the byte format Record
 * writes for text and integer extended data, and the format JournalReadRecord reads back.
 */
using System.IO;
using System.Xml.Serialization;

namespace Valnevia.Journal
{
    public class StringData
    {
        [XmlAttribute(AttributeName = "data")]
        public string Data { get; set; }

        public static StringData Deserialize(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return new XmlSerializer(typeof(StringData)).Deserialize(stream) as StringData;
            }
        }
    }
}
