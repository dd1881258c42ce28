// Stand-in for the lib60870 fork: the information objects the tree reads and sends, each coding its element
// (after the object address) as IEC 60870-5-101 §7.3 lays it out, plus the file transfer objects of §7.3.6.
using System;
using System.Collections.Generic;
using System.Linq;

namespace lib60870.CS101
{
    public abstract class InformationObject
    {
        protected InformationObject(int objectAddress)
        {
            ObjectAddress = objectAddress;
        }

        public int ObjectAddress { get; set; }

        public abstract TypeID Type { get; }

        internal abstract void Encode(List<byte> buf);

        internal static InformationObject Decode(TypeID type, int ioa, byte[] m, ref int p, int end)
        {
            var r = new Reader(m, p, end);
            InformationObject io;
            switch (type)
            {
                case TypeID.M_SP_NA_1: io = new SinglePointInformation(ioa, (r.Byte() & 1) == 1); break;
                case TypeID.M_SP_TA_1: { var v = (r.Byte() & 1) == 1; r.Skip(3); io = new SinglePointInformation(ioa, v, TypeID.M_SP_TA_1); break; }
                case TypeID.M_SP_TB_1: { var v = (r.Byte() & 1) == 1; io = new SinglePointWithCP56Time2a(ioa, v, r.Time()); break; }
                case TypeID.M_DP_NA_1: io = new DoublePointInformation(ioa, (DoublePointValue)(r.Byte() & 3)); break;
                case TypeID.M_BO_NA_1: { var v = r.UInt(); r.Byte(); io = new Bitstring32(ioa, v); break; }
                case TypeID.M_BO_TB_1: { var v = r.UInt(); r.Byte(); io = new Bitstring32WithCP56Time2a(ioa, v, r.Time()); break; }
                case TypeID.M_ME_NA_1: { var v = r.Short(); r.Byte(); io = new MeasuredValueNormalized(ioa, v); break; }
                case TypeID.M_ME_ND_1: io = new MeasuredValueNormalizedWithoutQuality(ioa, r.Short()); break;
                case TypeID.M_ME_NB_1: { var v = r.Short(); r.Byte(); io = new MeasuredValueScaled(ioa, v); break; }
                case TypeID.M_ME_TE_1: { var v = r.Short(); r.Byte(); io = new MeasuredValueScaledWithCP56Time2a(ioa, v, r.Time()); break; }
                case TypeID.M_ME_NC_1: { var v = r.Float(); r.Byte(); io = new MeasuredValueShort(ioa, v); break; }
                case TypeID.M_ME_TF_1: { var v = r.Float(); r.Byte(); io = new MeasuredValueShortWithCP56Time2a(ioa, v, r.Time()); break; }
                case TypeID.M_IT_NA_1: io = new IntegratedTotals(ioa, new BinaryCounterReading(r.Int(), r.Byte())); break;
                case TypeID.M_IT_TB_1: io = new IntegratedTotalsWithCP56Time2a(ioa, new BinaryCounterReading(r.Int(), r.Byte()), r.Time()); break;
                case TypeID.M_EI_NA_1: io = new EndOfInitialization(ioa, r.Byte()); break;
                case TypeID.P_AC_NA_1: io = new StringData(ioa, r.Text()); break;
                case TypeID.C_SC_NA_1: { var sco = r.Byte(); io = new SingleCommand(ioa, (sco & 1) == 1, (sco & 0x80) != 0, (sco >> 2) & 0x1f); break; }
                case TypeID.C_SE_NB_1: { var v = r.Short(); r.Byte(); io = new SetpointCommand(ioa, new ScaledValue(v)); break; }
                case TypeID.C_SE_NC_1: { var v = r.Float(); r.Byte(); io = new SetpointCommandFloat(ioa, v); break; }
                case TypeID.C_BO_NA_1: io = new Bitstring32Command(ioa, r.UInt()); break;
                case TypeID.C_IC_NA_1: io = new InterrogationCommand(ioa, r.Byte()); break;
                case TypeID.C_CI_NA_1: io = new CounterInterrogationCommand(ioa, r.Byte()); break;
                case TypeID.C_RD_NA_1: io = new ReadCommand(ioa); break;
                case TypeID.C_CS_NA_1: io = new ClockSynchronizationCommand(ioa, r.Time()); break;
                case TypeID.C_AU_NA_1: io = new AuthorizationCommand(ioa, r.Bytes(r.Byte())); break;
                case TypeID.F_FR_NA_1: io = new FileReady(ioa, (NameOfFile)r.UShort(), r.UInt24(), r.Byte()); break;
                case TypeID.F_SR_NA_1: io = new SectionReady(ioa, (NameOfFile)r.UShort(), r.Byte(), r.UInt24(), r.Byte()); break;
                case TypeID.F_SC_NA_1: io = new FileCallOrSelect(ioa, (NameOfFile)r.UShort(), r.Byte(), r.Byte()); break;
                case TypeID.F_LS_NA_1: io = new FileLastSegmentOrSection(ioa, (NameOfFile)r.UShort(), r.Byte(), r.Byte(), r.Byte()); break;
                case TypeID.F_AF_NA_1: io = new FileACK(ioa, (NameOfFile)r.UShort(), r.Byte(), r.Byte()); break;
                case TypeID.F_SG_NA_1: { var nof = (NameOfFile)r.UShort(); var nos = r.Byte(); var len = r.Byte(); io = new FileSegment(ioa, nof, nos, r.Bytes(len)); break; }
                default: return null;
            }
            p = r.Pos;
            return io;
        }

        private class Reader
        {
            private readonly byte[] _m; private readonly int _end;
            public int Pos;
            public Reader(byte[] m, int p, int end) { _m = m; Pos = p; _end = end; }
            private void Need(int n) { if (Pos + n > _end) throw new ASDUParsingException("element truncated"); }
            public byte Byte() { Need(1); return _m[Pos++]; }
            public void Skip(int n) { Need(n); Pos += n; }
            public short Short() { Need(2); var v = BitConverter.ToInt16(_m, Pos); Pos += 2; return v; }
            public ushort UShort() { Need(2); var v = BitConverter.ToUInt16(_m, Pos); Pos += 2; return v; }
            public int Int() { Need(4); var v = BitConverter.ToInt32(_m, Pos); Pos += 4; return v; }
            public uint UInt() { Need(4); var v = BitConverter.ToUInt32(_m, Pos); Pos += 4; return v; }
            public int UInt24() { Need(3); var v = _m[Pos] + (_m[Pos + 1] << 8) + (_m[Pos + 2] << 16); Pos += 3; return v; }
            public float Float() { Need(4); var v = BitConverter.ToSingle(_m, Pos); Pos += 4; return v; }
            public CP56Time2a Time() { Need(7); var t = new CP56Time2a(_m, Pos); Pos += 7; return t; }
            public byte[] Bytes(int n) { Need(n); var b = new byte[n]; Array.Copy(_m, Pos, b, 0, n); Pos += n; return b; }
            public string Text() { int n = Byte(); return lib60870.ParamVariant.TextEncoding.GetString(Bytes(n)); }
        }

        internal static void Put(List<byte> b, short v) { b.AddRange(BitConverter.GetBytes(v)); }
        internal static void Put(List<byte> b, ushort v) { b.AddRange(BitConverter.GetBytes(v)); }
        internal static void Put(List<byte> b, int v) { b.AddRange(BitConverter.GetBytes(v)); }
        internal static void Put(List<byte> b, uint v) { b.AddRange(BitConverter.GetBytes(v)); }
        internal static void Put(List<byte> b, float v) { b.AddRange(BitConverter.GetBytes(v)); }
        internal static void Put24(List<byte> b, int v) { b.Add((byte)v); b.Add((byte)(v >> 8)); b.Add((byte)(v >> 16)); }
        internal static void Put(List<byte> b, CP56Time2a t) { b.AddRange(t.GetEncodedValue()); }
    }

    public class ScaledValue
    {
        public ScaledValue(short value) { ShortValue = value; }
        public short ShortValue { get; set; }
        public int Value => ShortValue;
    }

    public class BinaryCounterReading
    {
        public BinaryCounterReading(int value, byte sequence = 0) { Value = value; SequenceNumber = (byte)(sequence & 0x1f); Flags = (byte)(sequence & 0xe0); }
        public int Value { get; set; }
        public byte SequenceNumber { get; }
        public byte Flags { get; }
        internal byte Encoded => (byte)(SequenceNumber | Flags);
    }

    public enum DoublePointValue : byte { INTERMEDIATE = 0, OFF = 1, ON = 2, INDETERMINATE = 3 }

    public class SinglePointInformation : InformationObject
    {
        private readonly TypeID _type;
        public SinglePointInformation(int ioa, bool value) : this(ioa, value, TypeID.M_SP_NA_1) { }
        internal SinglePointInformation(int ioa, bool value, TypeID type) : base(ioa) { Value = value; _type = type; }
        public bool Value { get; set; }
        public override TypeID Type => _type;
        internal override void Encode(List<byte> b) { b.Add((byte)(Value ? 1 : 0)); if (_type == TypeID.M_SP_TA_1) { b.Add(0); b.Add(0); b.Add(0); } }
    }

    public class SinglePointWithCP56Time2a : SinglePointInformation
    {
        public SinglePointWithCP56Time2a(int ioa, bool value, CP56Time2a timestamp) : base(ioa, value, TypeID.M_SP_TB_1) { Timestamp = timestamp; }
        public CP56Time2a Timestamp { get; }
        internal override void Encode(List<byte> b) { b.Add((byte)(Value ? 1 : 0)); Put(b, Timestamp); }
    }

    public class DoublePointInformation : InformationObject
    {
        public DoublePointInformation(int ioa, DoublePointValue value) : base(ioa) { Value = value; }
        public DoublePointValue Value { get; set; }
        public override TypeID Type => TypeID.M_DP_NA_1;
        internal override void Encode(List<byte> b) { b.Add((byte)Value); }
    }

    public class Bitstring32 : InformationObject
    {
        public Bitstring32(int ioa, uint value) : base(ioa) { Value = value; }
        public uint Value { get; set; }
        public override TypeID Type => TypeID.M_BO_NA_1;
        internal override void Encode(List<byte> b) { Put(b, Value); b.Add(0); }
    }

    public class Bitstring32WithCP56Time2a : Bitstring32
    {
        public Bitstring32WithCP56Time2a(int ioa, uint value, CP56Time2a timestamp) : base(ioa, value) { Timestamp = timestamp; }
        public CP56Time2a Timestamp { get; }
        public override TypeID Type => TypeID.M_BO_TB_1;
        internal override void Encode(List<byte> b) { base.Encode(b); Put(b, Timestamp); }
    }

    public class MeasuredValueNormalized : InformationObject
    {
        public MeasuredValueNormalized(int ioa, short rawValue) : base(ioa) { RawValue = rawValue; }
        public short RawValue { get; set; }
        public override TypeID Type => TypeID.M_ME_NA_1;
        internal override void Encode(List<byte> b) { Put(b, RawValue); b.Add(0); }
    }

    public class MeasuredValueNormalizedWithoutQuality : InformationObject
    {
        public MeasuredValueNormalizedWithoutQuality(int ioa, short rawValue) : base(ioa) { RawValue = rawValue; }
        public short RawValue { get; set; }
        public override TypeID Type => TypeID.M_ME_ND_1;
        internal override void Encode(List<byte> b) { Put(b, RawValue); }
    }

    public class MeasuredValueScaled : InformationObject
    {
        public MeasuredValueScaled(int ioa, short value) : base(ioa) { ScaledValue = new ScaledValue(value); }
        public ScaledValue ScaledValue { get; }
        public override TypeID Type => TypeID.M_ME_NB_1;
        internal override void Encode(List<byte> b) { Put(b, ScaledValue.ShortValue); b.Add(0); }
    }

    public class MeasuredValueScaledWithCP56Time2a : MeasuredValueScaled
    {
        public MeasuredValueScaledWithCP56Time2a(int ioa, short value, CP56Time2a timestamp) : base(ioa, value) { Timestamp = timestamp; }
        public CP56Time2a Timestamp { get; }
        public override TypeID Type => TypeID.M_ME_TE_1;
        internal override void Encode(List<byte> b) { base.Encode(b); Put(b, Timestamp); }
    }

    public class MeasuredValueShort : InformationObject
    {
        public MeasuredValueShort(int ioa, float value) : base(ioa) { Value = value; }
        public float Value { get; set; }
        public override TypeID Type => TypeID.M_ME_NC_1;
        internal override void Encode(List<byte> b) { Put(b, Value); b.Add(0); }
    }

    public class MeasuredValueShortWithCP56Time2a : MeasuredValueShort
    {
        public MeasuredValueShortWithCP56Time2a(int ioa, float value, CP56Time2a timestamp) : base(ioa, value) { Timestamp = timestamp; }
        public CP56Time2a Timestamp { get; }
        public override TypeID Type => TypeID.M_ME_TF_1;
        internal override void Encode(List<byte> b) { base.Encode(b); Put(b, Timestamp); }
    }

    public class IntegratedTotals : InformationObject
    {
        public IntegratedTotals(int ioa, BinaryCounterReading bcr) : base(ioa) { BCR = bcr; }
        public BinaryCounterReading BCR { get; }
        public override TypeID Type => TypeID.M_IT_NA_1;
        internal override void Encode(List<byte> b) { Put(b, BCR.Value); b.Add(BCR.Encoded); }
    }

    public class IntegratedTotalsWithCP56Time2a : IntegratedTotals
    {
        public IntegratedTotalsWithCP56Time2a(int ioa, BinaryCounterReading bcr, CP56Time2a timestamp) : base(ioa, bcr) { Timestamp = timestamp; }
        public CP56Time2a Timestamp { get; }
        public override TypeID Type => TypeID.M_IT_TB_1;
        internal override void Encode(List<byte> b) { base.Encode(b); Put(b, Timestamp); }
    }

    public class EndOfInitialization : InformationObject
    {
        public EndOfInitialization(int ioa, byte coi) : base(ioa) { COI = coi; }
        public byte COI { get; }
        public override TypeID Type => TypeID.M_EI_NA_1;
        internal override void Encode(List<byte> b) { b.Add(COI); }
    }

    /// <summary>The fork's string parameter: a length byte and the text in code page 1251.</summary>
    public class StringData : InformationObject
    {
        public StringData(int ioa, string dataString) : base(ioa) { DataString = dataString ?? string.Empty; }
        public string DataString { get; }
        public override TypeID Type => TypeID.P_AC_NA_1;
        internal override void Encode(List<byte> b)
        {
            var bytes = lib60870.ParamVariant.TextEncoding.GetBytes(DataString);
            if (bytes.Length > 200) bytes = bytes.Take(200).ToArray();
            b.Add((byte)bytes.Length); b.AddRange(bytes);
        }
    }

    public class SingleCommand : InformationObject
    {
        public SingleCommand(int ioa, bool command, bool selectCommand, int qu) : base(ioa) { State = command; Select = selectCommand; QU = qu; }
        public bool State { get; }
        public bool Select { get; }
        public int QU { get; }
        public override TypeID Type => TypeID.C_SC_NA_1;
        internal override void Encode(List<byte> b) { b.Add((byte)((State ? 1 : 0) | ((QU & 0x1f) << 2) | (Select ? 0x80 : 0))); }
    }

    public class SetpointCommand : InformationObject
    {
        public SetpointCommand(int ioa, ScaledValue value) : base(ioa) { ScaledValue = value; }
        public ScaledValue ScaledValue { get; }
        public override TypeID Type => TypeID.C_SE_NB_1;
        internal override void Encode(List<byte> b) { Put(b, ScaledValue.ShortValue); b.Add(0); }
    }

    /// <summary>Set-point command, short floating point (C_SE_NC_1).</summary>
    public class SetpointCommandFloat : InformationObject
    {
        public SetpointCommandFloat(int ioa, float value) : base(ioa) { Value = value; }
        public float Value { get; }
        public override TypeID Type => TypeID.C_SE_NC_1;
        internal override void Encode(List<byte> b) { Put(b, Value); b.Add(0); }
    }

    public class Bitstring32Command : InformationObject
    {
        public Bitstring32Command(int ioa, uint value) : base(ioa) { Value = value; }
        public uint Value { get; }
        public override TypeID Type => TypeID.C_BO_NA_1;
        internal override void Encode(List<byte> b) { Put(b, Value); }
    }

    public class InterrogationCommand : InformationObject
    {
        public InterrogationCommand(int ioa, byte qoi) : base(ioa) { QOI = qoi; }
        public byte QOI { get; }
        public override TypeID Type => TypeID.C_IC_NA_1;
        internal override void Encode(List<byte> b) { b.Add(QOI); }
    }

    public class CounterInterrogationCommand : InformationObject
    {
        public CounterInterrogationCommand(int ioa, byte qcc) : base(ioa) { QCC = qcc; }
        public byte QCC { get; }
        public override TypeID Type => TypeID.C_CI_NA_1;
        internal override void Encode(List<byte> b) { b.Add(QCC); }
    }

    public class ReadCommand : InformationObject
    {
        public ReadCommand(int ioa) : base(ioa) { }
        public override TypeID Type => TypeID.C_RD_NA_1;
        internal override void Encode(List<byte> b) { }
    }

    public class ClockSynchronizationCommand : InformationObject
    {
        public ClockSynchronizationCommand(int ioa, CP56Time2a newTime) : base(ioa) { NewTime = newTime; }
        public CP56Time2a NewTime { get; }
        public override TypeID Type => TypeID.C_CS_NA_1;
        internal override void Encode(List<byte> b) { Put(b, NewTime); }
    }

    /// <summary>The fork's authorisation command: a length byte and the password bytes.</summary>
    public class AuthorizationCommand : InformationObject
    {
        public AuthorizationCommand(int ioa, byte[] password) : base(ioa) { Password = password ?? new byte[0]; }
        public byte[] Password { get; }
        public override TypeID Type => TypeID.C_AU_NA_1;
        internal override void Encode(List<byte> b) { b.Add((byte)Password.Length); b.AddRange(Password); }
    }

    public class FileReady : InformationObject
    {
        public FileReady(int ioa, NameOfFile nof, int lengthOfFile, byte frq) : base(ioa) { NOF = nof; LengthOfFile = lengthOfFile; FRQ = frq; }
        public NameOfFile NOF { get; }
        public int LengthOfFile { get; }
        /// <summary>File ready qualifier: bit 7 set means "not ready" (negative).</summary>
        public byte FRQ { get; }
        public override TypeID Type => TypeID.F_FR_NA_1;
        internal override void Encode(List<byte> b) { Put(b, (ushort)NOF); Put24(b, LengthOfFile); b.Add(FRQ); }
    }

    public class SectionReady : InformationObject
    {
        public SectionReady(int ioa, NameOfFile nof, byte nameOfSection, int lengthOfSection, byte srq) : base(ioa) { NOF = nof; NameOfSection = nameOfSection; LengthOfSection = lengthOfSection; SRQ = srq; }
        public NameOfFile NOF { get; }
        public byte NameOfSection { get; }
        public int LengthOfSection { get; }
        public byte SRQ { get; }
        public override TypeID Type => TypeID.F_SR_NA_1;
        internal override void Encode(List<byte> b) { Put(b, (ushort)NOF); b.Add(NameOfSection); Put24(b, LengthOfSection); b.Add(SRQ); }
    }

    /// <summary>Call directory, select file, call file, call section (SCQ 1 select, 2 request file, 3 deactivate, 4 delete, 5 select section, 6 request section).</summary>
    public class FileCallOrSelect : InformationObject
    {
        public FileCallOrSelect(int ioa, NameOfFile nof, byte nameOfSection, byte scq) : base(ioa) { NOF = nof; NameOfSection = nameOfSection; SCQ = scq; }
        public NameOfFile NOF { get; }
        public byte NameOfSection { get; }
        public byte SCQ { get; }
        public override TypeID Type => TypeID.F_SC_NA_1;
        internal override void Encode(List<byte> b) { Put(b, (ushort)NOF); b.Add(NameOfSection); b.Add(SCQ); }
    }

    /// <summary>Last segment or section (LSQ 1 file transfer without deactivation, 3 section transfer without deactivation, 4 section transfer with deactivation), with the checksum CHS.</summary>
    public class FileLastSegmentOrSection : InformationObject
    {
        public FileLastSegmentOrSection(int ioa, NameOfFile nof, byte nameOfSection, byte lsq, byte chs) : base(ioa) { NOF = nof; NameOfSection = nameOfSection; LSQ = lsq; CHS = chs; }
        public NameOfFile NOF { get; }
        public byte NameOfSection { get; }
        public byte LSQ { get; }
        public byte CHS { get; }
        public override TypeID Type => TypeID.F_LS_NA_1;
        internal override void Encode(List<byte> b) { Put(b, (ushort)NOF); b.Add(NameOfSection); b.Add(LSQ); b.Add(CHS); }
    }

    /// <summary>Acknowledge file or section (AFQ 1 positive file, 2 negative file, 3 positive section, 4 negative section).</summary>
    public class FileACK : InformationObject
    {
        public FileACK(int ioa, NameOfFile nof, byte nameOfSection, byte afq) : base(ioa) { NOF = nof; NameOfSection = nameOfSection; AFQ = afq; }
        public NameOfFile NOF { get; }
        public byte NameOfSection { get; }
        public byte AFQ { get; }
        public override TypeID Type => TypeID.F_AF_NA_1;
        internal override void Encode(List<byte> b) { Put(b, (ushort)NOF); b.Add(NameOfSection); b.Add(AFQ); }
    }

    public class FileSegment : InformationObject
    {
        public FileSegment(int ioa, NameOfFile nof, byte nameOfSection, byte[] data) : base(ioa) { NOF = nof; NameOfSection = nameOfSection; Data = data; }
        public NameOfFile NOF { get; }
        public byte NameOfSection { get; }
        public byte[] Data { get; }
        public override TypeID Type => TypeID.F_SG_NA_1;
        internal override void Encode(List<byte> b) { Put(b, (ushort)NOF); b.Add(NameOfSection); b.Add((byte)Data.Length); b.AddRange(Data); }
    }
}
