/*
 * Decodes one record from a binary stream into an object identifier plus a transfer reason, a
 * timestamp, a value and a quality byte. FromStream creates the instance and calls ReadTUniDData,
 * which reads in sequence the identifier fields, a one-byte reason, a tagged timestamp block and
 * then a value whose layout is chosen by the DType decoded from the identifier. The reading steps
 * share state through fields: DType must be set before ReadValueQuality runs, and the time flags
 * are filled while the timestamp is read. GetQualities afterwards turns the raw Quality byte into
 * flags.
 */
using System;
using System.IO;
using Melnoro.IKPBasis.IEC60870;


namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Extends TOI with the decoded payload; the two Set calls in ReadTObjId fill the inherited
    /// identifier part.
    /// </summary>
    public class TUniDData : TOI
    {
        public TransferReason Cot;
        public EDGroup DGroup;
        public EDType DType;
        /// <summary>
        /// The boxed runtime type follows DType: bool, byte, int (Bit12, Byte3 and the signed
        /// three- and four-byte types), ushort, uint, float, double, sbyte, short, string or
        /// byte[].
        /// </summary>
        public object Value;
        /// <summary>
        /// Zero for types with no quality byte, except Float and Double, which set it to 1 when the
        /// value read is not finite.
        /// </summary>
        public byte Quality;
        public DateTime Timestamp;

        /// <summary>
        /// These three flags are reset on every timestamp read and only set by formats that carry
        /// them.
        /// </summary>
        public bool TimeDevice;
        public bool TimeInvalid;
        public bool TimeSummer;

        /// <summary>
        /// The tag byte is cast straight to this enum, so its values follow declaration order:
        /// NoTime is 0 and Time4B is 5.
        /// </summary>
        private enum TimeFormat
        {
            NoTime,
            CP56Time2a,
            Unix4,
            Unix5,
            Unix4ms,
            Time4B
        }
        /// <summary>
        /// Produces the identifier text, then the value, then the timestamp.
        /// </summary>
        private const string FullDataFormat = "{0} - {1}, {2}";

        public override string ToString()
        {
            return string.Format(FullDataFormat, base.ToString(), Value, Timestamp);
        }

        public static TUniDData FromStream(Stream stream)
        {
            // A null stream gives null rather than an empty record.
            if (stream == null) return null;
            var data = new TUniDData();
            data.ReadTUniDData(stream);
            
            return data;
        }

        /// <summary>
        /// Example: QBool byte 0x81 gives Value true and Quality 0x80, so only IV is reported; a
        /// Float with Quality 0x90 reports BL and IV.
        /// </summary>
        public Qualities GetQualities()
        {
            var flags = Qualities.None;
            // For QBit2 and QBool bit 0 is part of the value byte, so it is not read as overflow.
            if ((DType != EDType.QBit2 && DType != EDType.QBool) && (Quality & 0x1) > 0)
                flags |= Qualities.OV;
            if ((Quality & 0x10) > 0)
                flags |= Qualities.BL;
            if ((Quality & 0x20) > 0)
                flags |= Qualities.SB;
            if ((Quality & 0x40) > 0)
                flags |= Qualities.NT;
            if ((Quality & 0x80) > 0)
                flags |= Qualities.IV;
            return flags;
        }

        private void ReadValueQuality(BinaryReader reader)
        {
            // Reset first so types without a quality byte report no flags from an earlier read.
            Quality = 0;
            switch (DType)
            {
                case EDType.String:
                    Value = ReadStringValue(reader);
                    break;

                case EDType.Dim1:
                    Value = ReadDim1Value(reader);
                    break;

                case EDType.Dim2:
                    Value = ReadDim2Value(reader);
                    break;

                case EDType.Bool:
                    var boolValue = reader.ReadByte();
                    Value = ((boolValue & 0x1) > 0);
                    break;

                case EDType.QBool:
                    boolValue = reader.ReadByte();
                    // The low bit is the value and the remaining bits are quality flags.
                    Quality = (byte)(boolValue & ~0x1);
                    Value = (boolValue & 0x1) > 0;
                    break;

                case EDType.Bit2:
                    var bit2Value = reader.ReadByte();
                    // Example: byte 0x07 keeps only the low two bits, giving 3.
                    Value = (byte)(bit2Value & 0x3);
                    break;

                case EDType.QBit2:
                    bit2Value = reader.ReadByte();
                    // Example: byte 0xC2 gives Value 2 and Quality 0xC0, which GetQualities
                    // reports as IV and NT.
                    Quality = (byte)(bit2Value & ~0x3);
                    Value = (byte)(bit2Value & 0x3);
                    break;

                case EDType.Bit8:
                case EDType.Byte:
                    Value = reader.ReadByte();
                    break;

                case EDType.Bit12:
                    // Two bytes are read but only the low twelve bits are kept; 0xF123 gives
                    // 0x123, that is 291.
                    Value = reader.ReadUInt16() & 0xFFF;
                    break;

                case EDType.Byte2:
                    Value = reader.ReadUInt16();
                    break;

                case EDType.Byte3:
                    Value = ReadThreeBytes(reader);
                    break;

                case EDType.Byte4:
                    Value = reader.ReadUInt32();
                    break;

                case EDType.Float:
                    var singleValue = reader.ReadSingle();
                    if (float.IsNaN(singleValue) | float.IsInfinity(singleValue))
                    {
                        // A NaN or infinite float is replaced with 0 and marked with quality bit
                        // 0, which GetQualities reports as overflow.
                        Quality = 1;
                        singleValue = 0;
                    }
                    Value = singleValue;
                    break;

                case EDType.Double:
                    var doubleValue = reader.ReadDouble();
                    if (double.IsInfinity(doubleValue) | double.IsNaN(doubleValue))
                    {
                        // Same overflow marking as for Float.
                        Quality = 1;
                        doubleValue = 0;
                    }
                    Value = doubleValue;
                    break;

                // quality data
                case EDType.QByte:
                    Value = reader.ReadByte();
                    Quality = reader.ReadByte();
                    break;

                case EDType.QByte2:
                    Value = reader.ReadUInt16();
                    Quality = reader.ReadByte();
                    break;

                case EDType.QByte3:
                    Value = ReadThreeBytes(reader);
                    Quality = reader.ReadByte();
                    break;

                case EDType.QByte4:
                    Value = reader.ReadUInt32();
                    Quality = reader.ReadByte();
                    break;

                // For quality types the invalid value is zeroed but the quality comes from the
                // stream byte that follows.
                case EDType.QFloat:
                    singleValue = reader.ReadSingle();
                    if (float.IsNaN(singleValue) | float.IsInfinity(singleValue))
                    {
                        singleValue = 0;
                    }
                    Value = singleValue;
                    Quality = reader.ReadByte();
                    break;

                case EDType.QDouble:
                    doubleValue = reader.ReadDouble();
                    if (double.IsInfinity(doubleValue) | double.IsNaN(doubleValue))
                    {
                        doubleValue = 0;
                    }
                    Value = doubleValue;
                    Quality = reader.ReadByte();
                    break;
                // Signed types are read as little-endian two's complement; only the SQ variants
                // are followed by a quality byte.
                case EDType.SByte:
                    Value = reader.ReadSByte();
                    break;
                case EDType.SByte2:
                    Value = reader.ReadInt16();
                    break;
                case EDType.SByte4:
                    Value = reader.ReadInt32();
                    break;
                case EDType.SQByte:
                    Value = reader.ReadSByte();
                    Quality = reader.ReadByte();
                    break;
                case EDType.SQByte2:
                    Value = reader.ReadInt16();
                    Quality = reader.ReadByte();
                    break;
                case EDType.SQByte3:
                    Value = ReadSignThreeBytes(reader);
                    Quality = reader.ReadByte();
                    break;
                case EDType.SQByte4:
                    Value = reader.ReadInt32();
                    Quality = reader.ReadByte();
                    break;
                default:
                    // By this point the identifier, reason and timestamp have already been
                    // consumed from the stream.
                    throw new NotSupportedException();
            }
        }

        private void ReadTUniDData(Stream stream)
        {
            if (stream == null) return;
            BinaryReader reader = new BinaryReader(stream);

            // The order matters: identifier, reason, timestamp, then value, as laid out in the
            // stream.
            ReadTObjId(stream);
            // The reason is a single byte cast directly to TransferReason.
            Cot = (TransferReason)reader.ReadByte();
            Timestamp = ReadTimestamp(reader);
            ReadValueQuality(reader);
        }

        private void ReadTObjId(Stream stream)
        {
            if (stream == null) return;
            BinaryReader reader = new BinaryReader(stream);

            // The task byte and the object type byte together select the module through
            // GetTDevice.
            var task = (ETask)reader.ReadByte();
            var otype = (EOType)reader.ReadByte();
            var module = TObjId.GetTDevice(task, otype);

            // The device number is read as signed 16 bits.
            var devnum = reader.ReadInt16();
            Set(module, devnum);
            var ioa = reader.ReadUInt16();
            // One byte carries both the data type and the data group; LL_DType and LL_DGroup split
            // it.
            var dtgrp = reader.ReadByte();
            DType = TObjId.LL_DType(dtgrp);
            DGroup = TObjId.LL_DGroup(dtgrp);
            // The type pin is derived from the module, group, type and address, so the group and
            // type must be set first.
            Set(TObjId.GetTypePin(module, DGroup, DType, ioa), ioa);
        }

        /// <summary>
        /// Operands are evaluated left to right, so the first byte is the lowest; bytes 0x01 0x02
        /// 0x03 give 0x030201, that is 197121.
        /// </summary>
        private static int ReadThreeBytes(BinaryReader reader)
        {
            return (reader.ReadByte() +
                    (reader.ReadByte() << 8) +
                    (reader.ReadByte() << 16));
        }

        private static int ReadSignThreeBytes(BinaryReader reader)
        {
            // Example: bytes 0x00 0x00 0x80 give 0x800000, which becomes 0xFF800000, that is
            // -8388608.
            int res = ReadThreeBytes(reader);
            // Extends bit 23 into the top byte, so 0xFFFFFF becomes -1.
            if ((res & 0x00800000) > 0)
                res = res | unchecked((int)0xFF000000);
            return res;
        }

        private byte[] ReadDim2Value(BinaryReader reader)
        {
            // A two-byte length prefix allows up to 65535 bytes; ReadBytes returns a shorter array
            // if the stream ends first.
            var len = reader.ReadUInt16();
            return reader.ReadBytes(len);
        }

        private byte[] ReadDim1Value(BinaryReader reader)
        {
            // A one-byte length prefix allows up to 255 bytes; a length of zero gives an empty
            // array.
            byte len = reader.ReadByte();
            return reader.ReadBytes(len);
        }

        private string ReadStringValue(BinaryReader reader)
        {
            // Characters are appended until a zero character; a leading zero gives an empty
            // string, and the end of the stream before a zero makes ReadChar throw.
            string res = string.Empty;
            char ch;
            while ((ch = reader.ReadChar()) != 0) res += ch;
            return res;
        }

        private DateTime ReadTimestamp(BinaryReader reader)
        {
            // The tag byte is followed by seven bytes in every branch below, so the value always
            // starts at the same offset.
            var timeTag = (TimeFormat)reader.ReadByte();
            // Reset so that formats without flags, and NoTime, report false.
            TimeInvalid = false;
            TimeDevice = false;
            TimeSummer = false;
            // Every format consumes the same eight bytes after the tag, so the value that follows
            // always starts at the same offset.
            switch (timeTag)
            {

                case TimeFormat.CP56Time2a:
                    var cp56 = new CP56Time2a();
                    // CP56Time2a takes all seven bytes, and its own summer, device and invalid
                    // bits supply the flags.
                    cp56.SetData(reader.ReadBytes(7));
                    TimeSummer = cp56.Summer;
                    TimeDevice = cp56.TimeDevice;
                    TimeInvalid = cp56.Invalid;
                    return cp56.ToDateTime();
                
                case TimeFormat.Unix4:
                    var time4 = ReadTime4b(reader);
                    // Flags byte, four seconds bytes and these two unused bytes make seven.
                    reader.ReadUInt16(); // msec
                    return time4;
                
                case TimeFormat.Unix5:
                    // The extra byte counts 1/256 of a second, so 128 adds 500 ms; the following
                    // byte is read and discarded to reach seven.
                    var time5 = ReadTime4b(reader)
                        .AddMilliseconds(1000f * reader.ReadByte() / 256f);
                    reader.ReadByte(); // msec
                    return time5;
                
                case TimeFormat.Unix4ms:

                    // Here the two trailing bytes are used as a millisecond count, so 250 adds 250
                    // ms; flags, seconds and milliseconds again total seven bytes.
                    return ReadTime4b(reader)
                        .AddMilliseconds(reader.ReadUInt16());


                case TimeFormat.Time4B:
                    // The flags byte comes first, then four bytes decoded by Time4B, then two
                    // unused bytes.
                    ReadTimeFlags(reader);
                    var time3 = new Time4B();
                    time3.SetData(reader.ReadBytes(4));
                    var dt = time3.ToDateTime();
                    reader.ReadUInt16(); // msec
                    return dt;
            }
            // Unknown tags and NoTime skip seven bytes and return MinValue.
            reader.ReadBytes(7);
            return DateTime.MinValue;
        }

        private DateTime ReadTime4b(BinaryReader reader)
        {
            ReadTimeFlags(reader);
            var secondsSince1970 = reader.ReadUInt32();
            // Counts seconds from the 1970 epoch with an unspecified DateTime kind; 86400 adds
            // exactly one day.
            return new DateTime(1970, 1, 1).AddSeconds(secondsSince1970);
        }

        private void ReadTimeFlags(BinaryReader reader)
        {
            var flags = reader.ReadByte();
            // Bit 0 is summer time and bit 1 is device time; other bits are ignored and
            // TimeInvalid is left unchanged.
            TimeSummer = (flags & 0x01) > 0;
            TimeDevice = (flags & 0x02) > 0;
        }
    }
}
