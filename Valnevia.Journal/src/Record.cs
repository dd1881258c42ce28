/*
 * Write-side form of a journal entry that clients build and send through IJournal. Constructors
 * chain from the basic one, which sets ids, host, code and time, and the overloads taking an
 * object also store it as extended-data bytes. Strings and integer types become compact StringData
 * XML; any other object is written by an XmlSerializer for its own runtime type.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

namespace Valnevia.Journal
{
    [DataContract]
    public class Record
    {
        public const int NoId = -1;

        /// <summary>
        /// Stored already serialized, so the wire contract only carries bytes and never the
        /// caller's object type.
        /// </summary>
        [DataMember]
        private byte[] _extendedData;

        /// <summary>
        /// Code is carried as an int so the enum property needs no data member; see the property
        /// below.
        /// </summary>
        [DataMember]
        private int _code;

        public Record()
        {
        }

        public Record(int productId, int moduleId, string host, Code code, DateTimeOffset timestamp)
        {
            ProductId = productId;
            ModuleId = moduleId;
            Host = host;
            // SourceHost starts equal to the host; callers may overwrite it through the public
            // setter.
            SourceHost = host;
            Code = code;
            Timestamp = timestamp;
        }

        public Record(int productId, int moduleId, string host, Code code, object data, DateTimeOffset timestamp)
            : this(productId, moduleId, host, code, timestamp)
        {
            // Runs after the chained constructor, so extended data is filled in on top of the
            // basic fields.
            _extendedData = Serialize(data);
        }

        public Record(int productId, int moduleId, string host, Code code, DateTimeOffset timestamp, string user)
            : this(productId, moduleId, host, code, timestamp)
        {
            User = user;
        }

        public Record(int productId, int moduleId, string host, Code code, object data, DateTimeOffset timestamp, string user)
            : this(productId, moduleId, host, code, timestamp, user)
        {
            _extendedData = Serialize(data);
        }

        public Record(int productId, int moduleId, string host, Code code, DateTimeOffset timestamp, string user, string parameter, object value)
            : this(productId, moduleId, host, code, timestamp, user)
        {
            Parameter = parameter;
            Value = value;
        }

        public Record(int productId, int moduleId, string host, Code code, object data, DateTimeOffset timestamp, string user, string parameter, object value)
            : this(productId, moduleId, host, code, timestamp, user, parameter, value)
        {
            _extendedData = Serialize(data);
        }

        [DataMember]
        public int ProductId { get; set; }

        [DataMember]
        public int ModuleId { get; set; }

        [DataMember]
        public string Host { get; set; }

        [DataMember]
        public string SourceHost { get; set; }

        [DataMember]
        public string User { get; set; }

        [DataMember]
        public string Parameter { get; set; }

        [DataMember]
        public object Value { get; set; }

        public Code Code
        {
            get { return (Code)_code; }
            set { _code = (int)value; }
        }

        [DataMember]
        public DateTimeOffset Timestamp { get; set; }

        public byte[] ExtendedData
        {
            get { return _extendedData; }
        }

        private byte[] Serialize(object data)
        {
            // A null object leaves ExtendedData null, and JournalReadRecord then decodes it back
            // to null.
            if (data == null)
            {
                return null;
            }

            // Casting to string first makes the call below pick the string overload rather than
            // recurse into this one.
            var stringData = data as string;
            if (stringData != null)
            {
                return Serialize(stringData);
            }

            // Only char and the integer types are turned into text here. For example, the int 42
            // is stored as "42" inside StringData, while a double, decimal or bool goes to the
            // generic branch below.
            if (data is char || data is byte || data is sbyte || data is short || data is ushort ||
                data is int || data is uint || data is long || data is ulong)
            {
                return Serialize(data.ToString());
            }

            // Writes the object's own XML with the serializer's default settings, so the result is
            // not in StringData form.
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(data.GetType()).Serialize(stream, data);
                return stream.ToArray();
            }
        }

        private byte[] Serialize(string stringData)
        {
            var data = new StringData { Data = stringData };
            using (var stream = new MemoryStream())
            {
                // Mapping the empty prefix to the empty namespace stops the serializer adding the
                // usual xmlns:xsi and xmlns:xsd attributes, keeping the output to the bare
                // element.
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                ns.Add("", "");

                // Leaving out the XML declaration and duplicate namespaces keeps the output short.
                // For example, "abc" becomes <StringData data="abc" />.
                using (XmlWriter writer = XmlWriter.Create(stream, new XmlWriterSettings() { OmitXmlDeclaration = true, NamespaceHandling = NamespaceHandling.OmitDuplicates }))
                {
                    var serializer = new XmlSerializer(data.GetType());
                    serializer.Serialize(writer, data, ns);
                    return stream.ToArray();
                }
            }
        }
    }
}
