/*
 * Round-trips objects through BinaryFormatter bytes; null goes to null in both directions, and an
 * empty array also gives null.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;

namespace Melnoro.IKPBasis.CommonExtensions
{
    /// <summary>
    /// Расширение функционала сериализации объектов
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Представить сериализованным объектом в  байты
        /// </summary>
        /// <param name="obj">Сериализуемый объект</param>
        /// <returns>Сериализованный байтовый массив</returns>
        public static byte[] ToByteArray(this Object obj)
        {
            if (obj == null)
            {
                return null;
            }
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                // Serialize throws if any object in the graph is not serializable.
                bf.Serialize(ms, obj);
                // ToArray copies the bytes out before the using block disposes the stream.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Из массива байт в объект
        /// </summary>
        /// <param name="array">Сериализованный массив</param>
        /// <returns>Объект</returns>
        public static Object ToObject(this byte[] array)
        {
            if (array.IsNullOrEmpty())
            {
                return null;
            }
            var bf = new BinaryFormatter();
            using (var ms = new MemoryStream(array))
            {
                // The result is typed object, so callers cast it to the type that ToByteArray
                // wrote.
                return bf.Deserialize(ms);
            }
        }
    }
}
