// Stand-in for the lib60870 fork: the application service data unit (ASDU) of IEC 60870-5-101/104 and the
// application layer parameters (field sizes), coding and decoding the standard layout.
using System;
using System.Collections.Generic;

namespace lib60870.CS101
{
    public class ApplicationLayerParameters
    {
        public int SizeOfCOT { get; set; } = 2;
        public int OA { get; set; } = 0;
        public int SizeOfCA { get; set; } = 2;
        public int SizeOfIOA { get; set; } = 3;
        public int MaxSizeOfASDU { get; set; } = 249;

        public ApplicationLayerParameters Clone()
        {
            return (ApplicationLayerParameters)MemberwiseClone();
        }
    }

    public class ASDU
    {
        private readonly List<InformationObject> _objects = new List<InformationObject>();

        public ASDU(ApplicationLayerParameters parameters, TypeID typeId, CauseOfTransmission cot, bool isTest, bool isNegative, int oa, int ca)
        {
            Parameters = parameters ?? new ApplicationLayerParameters();
            TypeId = typeId;
            Cot = cot;
            IsTest = isTest;
            IsNegative = isNegative;
            Oa = oa;
            Ca = ca;
        }

        public ApplicationLayerParameters Parameters { get; }
        public TypeID TypeId { get; }
        public CauseOfTransmission Cot { get; set; }
        public bool IsTest { get; set; }
        public bool IsNegative { get; set; }
        public int Oa { get; }
        public int Ca { get; }
        public int NumberOfElements => _objects.Count;

        public InformationObject GetElement(int index)
        {
            return _objects[index];
        }

        public ASDU AddInformationObject(InformationObject io)
        {
            _objects.Add(io);
            return this;
        }

        /// <summary>Type, VSQ (one object per address: SQ = 0), COT with P/N and T bits, OA, CA, then address and element of each object.</summary>
        public byte[] AsByteArray()
        {
            var buf = new List<byte> { (byte)TypeId, (byte)(_objects.Count & 0x7f) };
            byte cot = (byte)((byte)Cot & 0x3f);
            if (IsNegative) cot |= 0x40;
            if (IsTest) cot |= 0x80;
            buf.Add(cot);
            if (Parameters.SizeOfCOT == 2) buf.Add((byte)Oa);
            buf.Add((byte)(Ca & 0xff));
            if (Parameters.SizeOfCA == 2) buf.Add((byte)(Ca >> 8));
            foreach (var io in _objects)
            {
                for (int i = 0; i < Parameters.SizeOfIOA; i++)
                    buf.Add((byte)(io.ObjectAddress >> (8 * i)));
                io.Encode(buf);
            }
            return buf.ToArray();
        }

        public static ASDU Parse(ApplicationLayerParameters p, byte[] msg, int start, int length)
        {
            p = p ?? new ApplicationLayerParameters();
            int end = start + length;
            int pos = start;
            if (length < 2 + p.SizeOfCOT + p.SizeOfCA) throw new ASDUParsingException("ASDU too short");
            var typeId = (TypeID)msg[pos++];
            byte vsq = msg[pos++];
            byte cot = msg[pos++];
            int oa = p.SizeOfCOT == 2 ? msg[pos++] : 0;
            int ca = msg[pos++];
            if (p.SizeOfCA == 2) ca += msg[pos++] << 8;
            var asdu = new ASDU(p, typeId, (CauseOfTransmission)(cot & 0x3f), (cot & 0x80) != 0, (cot & 0x40) != 0, oa, ca);
            int count = vsq & 0x7f;
            bool sequence = (vsq & 0x80) != 0;
            int ioa = 0;
            for (int n = 0; n < count; n++)
            {
                if (!sequence || n == 0)
                {
                    if (pos + p.SizeOfIOA > end) throw new ASDUParsingException("ASDU truncated");
                    ioa = 0;
                    for (int i = 0; i < p.SizeOfIOA; i++) ioa += msg[pos++] << (8 * i);
                }
                else
                {
                    ioa++;
                }
                var io = InformationObject.Decode(typeId, ioa, msg, ref pos, end);
                if (io == null) throw new ASDUParsingException("unknown type " + (int)typeId);
                asdu._objects.Add(io);
            }
            return asdu;
        }

        public override string ToString()
        {
            return $"{TypeId} COT={Cot}{(IsNegative ? " NEG" : "")} CA={Ca} n={NumberOfElements}";
        }
    }

    public class ASDUParsingException : Exception
    {
        public ASDUParsingException(string message) : base(message)
        {
        }
    }
}
