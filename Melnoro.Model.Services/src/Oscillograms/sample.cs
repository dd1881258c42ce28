/*
 * Stores one sample of an oscillogram: analog values packed as three bytes each, and digital
 * states as bits, eight per byte. ComtradeFile.save_dat_sample reads them back through get_analog,
 * get_discrete and get_discrete_data.
 */
using System.Collections.Generic;
using System.Linq;

namespace Melnoro.Model.Services.Oscillograms
{
    public class sample
    {
        private const int ChannelSizeA = 3;
        /// <summary>
        /// 8 bits = 1 byte
        /// </summary>
        public const int BitsInByte = 8;

        public sample()
        {
            Analog = new List<byte>();
            Discrete = new List<byte>();
        }

        public bool get_discrete(uint iD)
        {
            var bytearr = iD / BitsInByte;
            var byteIndex = iD % BitsInByte;
            // An index past the stored bytes reads as false.
            return bytearr < Discrete.Count() && Common.Maths.BitOperations.GetBitValueByIndex(Discrete[(int)bytearr], (int)byteIndex, BitsInByte);
        }

        public void set_discrete(uint iD, bool x)
        {
            var bytearr = iD / BitsInByte;
            // Grows the bit bytes with zeros so any index can be set; iD 10, for example, extends
            // the list to two bytes and updates bit index 2 of byte 1.
            while (Discrete.Count() <= bytearr)
            {
                Discrete.Add(0x00);
            }
            var byteIndex = iD % BitsInByte;
            Discrete[(int)bytearr] = Common.Maths.BitOperations.UpdatedMaskByValue(Discrete[(int)bytearr], (int)byteIndex, x);
        }

        /// <summary>
        /// Rebuilds a 24-bit little-endian value with its sign; a channel not yet stored
        /// reads as 0.
        /// </summary>
        public int get_analog(uint iA)
        {
            int result = 0;
            if (Analog.Count >= (iA * 3 + 3))
            {
                result = Analog[(int)iA * 3] | (Analog[(int)iA * 3 + 1] << 8) | ((sbyte)Analog[(int)iA * 3 + 2] << 16);
            }
            return result;
        }

        public void SetAnalog(uint iA, int x)
        {
            // iA is not used: each call appends three bytes, so each channel must be set once, in
            // index order 0, 1, 2 and so on. The fourth byte of x is dropped, so values outside
            // the 24-bit signed range do not read back unchanged.
            var data = System.BitConverter.GetBytes(x);
            Analog.Add(data[0]);
            Analog.Add(data[1]);
            Analog.Add(data[2]);
        }

        public void set_analog(uint iA, float x)
        {
            // Math.Round rounds midpoints to even: 2.5 → 2, 3.5 → 4.
            SetAnalog(iA, (int)System.Math.Round((double)x));
        }

        public void set_analog(uint iA, double x)
        {
            SetAnalog(iA, (int)System.Math.Round(x));
        }

        private List<byte> Analog { get; set; }
        private List<byte> Discrete { get; set; }

        internal IEnumerable<byte> get_discrete_data()
        {
            return Discrete;
        }

        internal void clear()
        {
            Analog.Clear();
            Discrete.Clear();
        }
    }
}
