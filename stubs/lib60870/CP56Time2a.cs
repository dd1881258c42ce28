// Stand-in for the lib60870 fork: the seven-byte time tag CP56Time2a of IEC 60870-5-4.
using System;

namespace lib60870
{
    public class CP56Time2a
    {
        private readonly byte[] _encoded = new byte[7];

        public CP56Time2a(DateTime time)
        {
            int ms = time.Second * 1000 + time.Millisecond;
            _encoded[0] = (byte)(ms & 0xff);
            _encoded[1] = (byte)(ms >> 8);
            _encoded[2] = (byte)time.Minute;
            _encoded[3] = (byte)time.Hour;
            _encoded[4] = (byte)(time.Day | (((int)time.DayOfWeek == 0 ? 7 : (int)time.DayOfWeek) << 5));
            _encoded[5] = (byte)time.Month;
            _encoded[6] = (byte)(time.Year % 100);
        }

        public CP56Time2a(byte[] data, int startIndex)
        {
            if (data == null || data.Length < startIndex + 7)
                throw new ArgumentException("CP56Time2a needs 7 bytes");
            Array.Copy(data, startIndex, _encoded, 0, 7);
        }

        public int Millisecond => (_encoded[0] + (_encoded[1] << 8)) % 1000;
        public int Second => (_encoded[0] + (_encoded[1] << 8)) / 1000;
        public int Minute => _encoded[2] & 0x3f;
        public int Hour => _encoded[3] & 0x1f;
        public int DayOfMonth => _encoded[4] & 0x1f;
        public int Month => _encoded[5] & 0x0f;
        public int Year => (_encoded[6] & 0x7f) + 2000;
        public bool Invalid => (_encoded[2] & 0x80) != 0;
        public bool SummerTime => (_encoded[3] & 0x80) != 0;

        public DateTime GetDateTime()
        {
            return new DateTime(Year, Math.Max(1, Month), Math.Max(1, DayOfMonth), Hour, Minute, Second, Millisecond);
        }

        public byte[] GetEncodedValue()
        {
            return (byte[])_encoded.Clone();
        }

        public override bool Equals(object obj)
        {
            var other = obj as CP56Time2a;
            if (other == null) return false;
            for (int i = 0; i < 7; i++)
                if (_encoded[i] != other._encoded[i]) return false;
            return true;
        }

        public override int GetHashCode()
        {
            return BitConverter.ToInt32(_encoded, 0) ^ _encoded[4] ^ (_encoded[5] << 8) ^ (_encoded[6] << 16);
        }

        public override string ToString()
        {
            return GetDateTime().ToString("dd.MM.yyyy HH:mm:ss.fff");
        }
    }
}
