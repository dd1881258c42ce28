using System.IO;
using System.Xml.Serialization;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Преобразование объектов в XML и обратно.
    /// </summary>
    public class XmlService
    {
        public byte[] Serialize<T>(T value)
        {
            using (var ms = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(ms, value);
                return ms.ToArray();
            }
        }

        public T Deserialize<T>(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(ms);
            }
        }
    }
}
