/*
 * Reads and writes single bits and bit ranges inside integer masks of several widths. Two styles
 * sit side by side: shift-and-mask methods that return false or leave the mask alone for an
 * out-of-range index, and methods that unpack the value into a System.Collections.BitArray via
 * BitConverter, edit bits there and pack the result back, which throw when an offset falls outside
 * the array. Each Updated* method returns a modified copy by running the matching ref-based
 * UpdateMaskByValue on a local. No state is shared between calls.
 */
namespace Melnoro.Common.Maths
{
    public static class BitOperations
    {
        /// <summary>
        /// Represents 1 byte of 8 bit.
        /// </summary>
        public const int BitsInByte = 8;

        /// <summary>
        /// Returns false instead of throwing when the index is negative or past the allowed bound,
        /// so callers can probe any index.
        /// </summary>
        public static bool GetBitValueByIndex(this int mask, int index, int maxIndex = 32)
        {
            var maxInt = sizeof(int) * BitsInByte;
            // A maxIndex inside [0, 32) is an inclusive upper bound; anything else, including the
            // default 32 or a negative value, falls back to the full width. Example: maxIndex 5
            // accepts index 5 but rejects 6, while maxIndex 40 accepts 0 to 31.
            var en = (maxIndex < maxInt) && (maxIndex >= 0) ? (index <= maxIndex) : index < maxInt;

            return (index >= 0) && en && ((mask & (1 << index)) != 0);
        }
        public static bool GetBitValueByIndex(this uint mask, int index, int maxIndex = 32)
        {
            // The uint width is also 32 bits, so sizeof(int) gives the same bound as sizeof(uint).
            var maxInt = sizeof(int) * BitsInByte;
            var en = (maxIndex < maxInt) && (maxIndex >= 0) ? (index <= maxIndex) : index < maxInt;
            return (index >= 0) && en && ((mask & (1 << index)) != 0);
        }
        public static bool GetBitValueByIndex(this byte mask, int index, int maxIndex = 8)
        {
            // The width here is 8, so the default maxIndex 8 falls back to index < 8, and maxIndex
            // 3 limits reads to bits 0 to 3.
            var maxInt = sizeof(byte) * BitsInByte;
            var en = (maxIndex < maxInt) && (maxIndex >= 0) ? (index <= maxIndex) : index < maxInt;
            return (index >= 0) && en && ((mask & (1 << index)) != 0);
        }
        public static void UpdateMaskByValue(ref this int mask, int index, bool value)
        {
            // An out-of-range index leaves the mask unchanged and reports nothing.
            if ((index < 0) || (index >= sizeof(int) * BitsInByte))
                return;

            if (value)
                mask = mask | (1 << index);
            else
                mask = mask & ~(1 << index);
        }
        public static int UpdatedMaskByValue(this int mask, int index, bool value)
        {
            // The mask parameter is passed by value, so the caller's variable is not modified.
            var resultMask = mask;
            UpdateMaskByValue(ref resultMask, index, value);
            return resultMask;
        }
        public static void UpdateMaskByValue(ref this uint mask, int index, bool value)
        {
            if ((index < 0) || (index >= sizeof(uint) * BitsInByte))
                return;

            if (value)
                mask = mask | (uint)(1 << index);
            else
                mask = mask & ~(uint)(1 << index);
        }
        public static uint UpdatedMaskByValue(this uint mask, int index, bool value)
        {
            var resultMask = mask;
            UpdateMaskByValue(ref resultMask, index, value);
            return resultMask;
        }
        public static void UpdateMaskByValue(ref this ushort mask, int index, bool value)
        {
            if ((index < 0) || (index >= sizeof(ushort) * BitsInByte))
                return;

            // The shift and mask happen in int and the cast truncates back to 16 bits, which also
            // drops the high ones produced by ~(1 << index).
            if (value)
                mask = (ushort)(mask | (1 << index));
            else
                mask = (ushort)(mask & ~(1 << index));
        }
        public static ushort UpdatedMaskByValue(this ushort mask, int index, bool value)
        {
            var resultMask = mask;
            UpdateMaskByValue(ref resultMask, index, value);
            return resultMask;
        }
        public static void UpdateMaskByValue(ref this short mask, int index, bool value)
        {
            if ((index < 0) || (index >= sizeof(short) * BitsInByte))
                return;

            // Setting index 15 flips the sign bit. Example: 0 with index 15 becomes (short)0x8000,
            // which is -32768.
            if (value)
                mask = (short)(mask | (1 << index));
            else
                mask = (short)(mask & ~(1 << index));
        }
        public static short UpdatedMaskByValue(this short mask, int index, bool value)
        {
            var resultMask = mask;
            UpdateMaskByValue(ref resultMask, index, value);
            return resultMask;
        }
        public static void UpdateMaskByValue(ref this byte mask, int index, bool value)
        {
            if ((index < 0) || (index >= sizeof(byte) * BitsInByte))
                return;

            if (value)
                mask = (byte)(mask | (1 << index));
            else
                mask = (byte)(mask & ~(1 << index));
        }
        public static byte UpdatedMaskByValue(this byte mask, int index, bool value)
        {
            var resultMask = mask;
            UpdateMaskByValue(ref resultMask, index, value);
            return resultMask;
        }
        public static bool BitByOffset(this ushort val, ushort offsBit)
        {
            // BitArray puts bit i of byte k at index 8k + i and BitConverter uses machine byte
            // order, so on little-endian machines offsBit equals the bit position. An offsBit of
            // 16 or more makes the BitArray indexer throw ArgumentOutOfRangeException.
            System.Collections.BitArray ba = new System.Collections.BitArray(System.BitConverter.GetBytes(val));
            return ba[offsBit];
        }
        public static bool BitByOffset(this byte val, ushort offsBit)
        {
            // The byte is zero-extended, so on little-endian machines offsets 8 to 15 read false.
            return BitByOffset((ushort)val, offsBit);
        }
        /// <summary>
        /// Extracts countBits bits starting at offsBits into the low bits of the result. Example:
        /// val 0xB4 (1011 0100), offsBits 2, countBits 3 reads bits 1, 0, 1 and returns 5.
        /// </summary>
        public static ushort BitsByOffset(this ushort val, ushort offsBits, ushort countBits)
        {
            System.Collections.BitArray baSrc = new System.Collections.BitArray(System.BitConverter.GetBytes(val));
            System.Collections.BitArray baDest = new System.Collections.BitArray(countBits);

            for (ushort i = 0; i < countBits; i++)
            {
                // offsBits + countBits must stay within the 16 source bits, or the indexer throws.
                baDest[i] = baSrc[i + offsBits];
            }

            var data = new byte[2];
            // CopyTo fills only the low countBits bits and leaves the rest of data zero; countBits
            // 0 returns 0.
            baDest.CopyTo(data, 0);
            return System.BitConverter.ToUInt16(data, 0);
        }
        /// <summary>
        /// Same extraction over 32 bits, so offsBits + countBits must not exceed 32.
        /// </summary>
        public static uint BitsByOffset(this uint val, ushort offsBits, ushort countBits)
        {
            System.Collections.BitArray baSrc = new System.Collections.BitArray(System.BitConverter.GetBytes(val));
            System.Collections.BitArray baDest = new System.Collections.BitArray(countBits);

            for (ushort i = 0; i < countBits; i++)
            {
                baDest[i] = baSrc[i + offsBits];
            }

            var data = new byte[4];
            baDest.CopyTo(data, 0);
            return System.BitConverter.ToUInt32(data, 0);
        }
        /// <summary>
        /// Writes the low countBits bits of val into destVal starting at offsBits and keeps the
        /// other bits. Example: destVal 0, offsBits 4, countBits 3, val 5 gives 0b101 shifted left
        /// 4, which is 80.
        /// </summary>
        public static void SetBitsValue(ref ushort destVal, ushort offsBits, ushort countBits, ushort val)
        {
            System.Collections.BitArray baDest = new System.Collections.BitArray(System.BitConverter.GetBytes(destVal));
            System.Collections.BitArray baSrc = new System.Collections.BitArray(System.BitConverter.GetBytes(val));

            for (ushort i = 0; i < countBits; i++)
            {
                baDest[i + offsBits] = baSrc[i];
            }

            var data = new byte[2];
            baDest.CopyTo(data, 0);
            destVal = System.BitConverter.ToUInt16(data, 0);
        }
        public static void SetBitsValue(ref byte destVal, ushort offsBits, ushort countBits, ushort val)
        {
            System.Collections.BitArray baDest = new System.Collections.BitArray(System.BitConverter.GetBytes(destVal));
            System.Collections.BitArray baSrc = new System.Collections.BitArray(System.BitConverter.GetBytes(val));

            for (ushort i = 0; i < countBits; i++)
            {
                baDest[i + offsBits] = baSrc[i];
            }

            var data = new byte[2];
            baDest.CopyTo(data, 0);
            // The work is done on 2 bytes, so on little-endian machines bits written at offsets 8
            // to 15 are dropped by this cast to byte.
            destVal = (byte)System.BitConverter.ToUInt16(data, 0);
        }
        /// <summary>
        /// Sets or clears one bit; offsBits of 16 or more throws from the BitArray indexer.
        /// </summary>
        public static void SetBitValue(ref ushort destVal, ushort offsBits, bool val)
        {
            System.Collections.BitArray baDest = new System.Collections.BitArray(System.BitConverter.GetBytes(destVal));
            baDest[offsBits] = val;

            var data = new byte[2];
            baDest.CopyTo(data, 0);
            destVal = System.BitConverter.ToUInt16(data, 0);
        }
        public static void SetBitValue(ref byte destVal, ushort offsBits, bool val)
        {
            // The explicit ushort cast makes the array 16 bits wide, and the byte cast below keeps
            // only the low 8 bits.
            System.Collections.BitArray baDest = new System.Collections.BitArray(System.BitConverter.GetBytes((ushort)destVal));
            baDest[offsBits] = val;

            var data = new byte[2];
            baDest.CopyTo(data, 0);
            destVal = (byte)System.BitConverter.ToUInt16(data, 0);
        }
    }
}
