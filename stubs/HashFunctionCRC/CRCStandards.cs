// Stand-in for System.Data.HashFunction.CRC 1.x (not served): the CRC standards X25, MODBUS and CRC32 that
// ExtensionsCrc and ControllerMonitor (on a stream) call. Each computes the reflected CRC bit by bit and returns the value's bytes low byte first.
namespace System.Data.HashFunction.CRCStandards
{
    public abstract class CRCStandardBase
    {
        private readonly int _bits;
        private readonly ulong _reflectedPolynomial;
        private readonly ulong _init;
        private readonly ulong _xorOut;

        protected CRCStandardBase(int bits, ulong reflectedPolynomial, ulong init, ulong xorOut)
        {
            _bits = bits;
            _reflectedPolynomial = reflectedPolynomial;
            _init = init;
            _xorOut = xorOut;
        }

        public byte[] ComputeHash(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var crc = _init;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ _reflectedPolynomial : crc >> 1;
            }
            crc ^= _xorOut;
            var result = new byte[_bits / 8];
            for (var i = 0; i < result.Length; i++)
                result[i] = (byte)(crc >> (8 * i));
            return result;
        }

        public byte[] ComputeHash(IO.Stream data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            var buffer = new IO.MemoryStream();
            data.CopyTo(buffer);
            return ComputeHash(buffer.ToArray());
        }
    }

    /// <summary>CRC-16/X-25: polynomial 0x1021 reflected, init 0xFFFF, final xor 0xFFFF.</summary>
    public class X25 : CRCStandardBase
    {
        public X25() : base(16, 0x8408, 0xFFFF, 0xFFFF) { }
    }

    /// <summary>CRC-16/MODBUS: polynomial 0x8005 reflected, init 0xFFFF, no final xor.</summary>
    public class MODBUS : CRCStandardBase
    {
        public MODBUS() : base(16, 0xA001, 0xFFFF, 0x0000) { }
    }

    /// <summary>CRC-32 (IEEE 802.3): polynomial 0x04C11DB7 reflected, init and final xor 0xFFFFFFFF.</summary>
    public class CRC32 : CRCStandardBase
    {
        public CRC32() : base(32, 0xEDB88320, 0xFFFFFFFF, 0xFFFFFFFF) { }
    }
}
