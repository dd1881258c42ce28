// Stand-in for the Kaitai Struct C# runtime's KaitaiStream (the runtime is not served): a little-endian
// binary reader over a file or a byte array with the members the journal parsers call, including the
// bit-field reads (little-endian and big-endian bit order) and positioning.
using System;
using System.IO;

namespace Kaitai
{
    public class KaitaiStream
    {
        private readonly Stream _stream;
        private ulong _bits;
        private int _bitsLeft;

        public KaitaiStream(string fileName)
            : this(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
        }

        public KaitaiStream(byte[] data)
            : this(new MemoryStream(data ?? new byte[0], false))
        {
        }

        private KaitaiStream(Stream stream)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
        }

        /// <summary>Current byte position in the stream.</summary>
        public long Pos => _stream.Position;

        /// <summary>Moves to an absolute byte position; a pending bit field is dropped.</summary>
        public void Seek(long position)
        {
            AlignToByte();
            _stream.Seek(position, SeekOrigin.Begin);
        }

        private void AlignToByte()
        {
            _bits = 0;
            _bitsLeft = 0;
        }

        public byte[] ReadBytes(long count)
        {
            if (count < 0)
                throw new ArgumentOutOfRangeException(nameof(count));
            AlignToByte();
            var result = new byte[count];
            var done = 0;
            while (done < count)
            {
                var n = _stream.Read(result, done, (int)(count - done));
                if (n <= 0)
                    throw new EndOfStreamException($"requested {count} bytes, got {done}");
                done += n;
            }
            return result;
        }

        public byte ReadU1() => ReadBytes(1)[0];

        public ushort ReadU2le() => (ushort)ReadLe(2);

        public short ReadS2le() => unchecked((short)ReadLe(2));

        public uint ReadU4le() => (uint)ReadLe(4);

        public int ReadS4le() => unchecked((int)ReadLe(4));

        public ulong ReadU8le() => ReadLe(8);

        public float ReadF4le()
        {
            var b = ReadBytes(4);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(b);
            return BitConverter.ToSingle(b, 0);
        }

        /// <summary>
        /// Reads an n-bit unsigned field, taking bits from the low end of each byte first
        /// (little-endian bit order); the fields of one byte follow each other from bit 0 up.
        /// </summary>
        public ulong ReadBitsIntLe(int n)
        {
            CheckBitCount(n);
            ulong result = 0;
            for (var i = 0; i < n; i++)
            {
                if (_bitsLeft == 0)
                {
                    _bits = NextByte();
                    _bitsLeft = 8;
                }
                var bit = _bits & 1;
                _bits >>= 1;
                _bitsLeft--;
                result |= bit << i;
            }
            return result;
        }

        /// <summary>
        /// Reads an n-bit unsigned field, taking bits from the high end of each byte first
        /// (big-endian bit order); the first bit read is the most significant bit of the result.
        /// </summary>
        public ulong ReadBitsIntBe(int n)
        {
            CheckBitCount(n);
            ulong result = 0;
            for (var i = 0; i < n; i++)
            {
                if (_bitsLeft == 0)
                {
                    _bits = NextByte();
                    _bitsLeft = 8;
                }
                _bitsLeft--;
                var bit = (_bits >> _bitsLeft) & 1;
                result = (result << 1) | bit;
            }
            return result;
        }

        private static void CheckBitCount(int n)
        {
            if (n < 0 || n > 64)
                throw new ArgumentOutOfRangeException(nameof(n), "a bit field holds 0 to 64 bits");
        }

        private byte NextByte()
        {
            var b = _stream.ReadByte();
            if (b < 0)
                throw new EndOfStreamException("no byte left for a bit field");
            return (byte)b;
        }

        private ulong ReadLe(int size)
        {
            var b = ReadBytes(size);
            ulong v = 0;
            for (var i = size - 1; i >= 0; i--)
                v = (v << 8) | b[i];
            return v;
        }
    }
}
