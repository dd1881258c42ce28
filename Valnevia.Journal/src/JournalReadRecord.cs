/*
 * Read-side form of a journal entry, carrying names for product and module where Record carries
 * ids. Constructors build on each other, each adding fields to the shorter overload. The longest
 * one also sets an explicit source host and unpacks extended-data bytes into text through
 * StringData. Code and ExtendedData travel through private data members, because their public
 * properties are not data members.
 */
using System;
using System.Runtime.Serialization;

namespace Valnevia.Journal
{
    [DataContract]
    public class JournalReadRecord
    {
        public const int NoId = -1;

        /// <summary>
        /// Held as decoded text, unlike Record, which keeps raw bytes. It is a data member because
        /// ExtendedData has no setter to serialize through.
        /// </summary>
        [DataMember]
        private string _extendedData;

        /// <summary>
        /// Code is sent as this int rather than as the enum, so any integer survives the round trip
        /// even when no Code member matches it.
        /// </summary>
        [DataMember]
        private int _code;

        public JournalReadRecord()
        {
        }

        public JournalReadRecord(int recordId, string product, string module, string host, Code code, DateTimeOffset timestamp)
        {
            RecordId = recordId;
            Product = product;
            Module = module;
            Host = host;
            // SourceHost defaults to the host; only the longest constructor replaces it.
            SourceHost = host;
            Code = code;
            Timestamp = timestamp;
        }

        public JournalReadRecord(int recordId, string product, string module, string host, Code code, DateTimeOffset timestamp, string user)
            : this(recordId, product, module, host, code, timestamp)
        {
            User = user;
        }

        public JournalReadRecord(int recordId, string product, string module, string host, Code code, DateTimeOffset timestamp, string user, string parameter, object value)
            : this(recordId, product, module, host, code, timestamp, user)
        {
            Parameter = parameter;
            Value = value;
        }

        public JournalReadRecord(int recordId, string product, string module, string host, string sourceHost, Code code, byte[] data, DateTimeOffset timestamp, string user, string parameter, object value)
            : this(recordId, product, module, host, code, timestamp, user, parameter, value)
        {
            SourceHost = sourceHost;
            // Expects the StringData XML that Record writes for strings and integers, and null
            // data leaves the text null. For example, the bytes of <StringData data="42" /> become
            // "42".
            _extendedData = Deserialize(data);
        }

        [DataMember]
        public int RecordId { get; set; }

        [DataMember]
        public string Product { get; set; }

        [DataMember]
        public string Module { get; set; }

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
            // This cast does not check its value, so an unknown number from the wire comes back as
            // an unnamed Code value.
            get { return (Code)_code; }
            set { _code = (int)value; }
        }

        [DataMember]
        public DateTimeOffset Timestamp { get; set; }

        public string ExtendedData
        {
            get { return _extendedData; }
        }

        private string Deserialize(byte[] data)
        {
            return data == null ? null : StringData.Deserialize(data).Data;
        }
    }
}
