using System;

namespace Melnoro.CfgFiles.Common.CryptoAlgorithms
{
    public abstract class GOSTCrypto
    {
        private readonly Byte[][] SubstitutionBox = {
                                                        new Byte[] { 3, 14, 0, 10, 2, 9, 8, 15, 11, 5, 12, 1, 6, 13, 7, 4 },
                                                        new Byte[] { 9, 7, 13, 3, 0, 12, 15, 2, 8, 10, 6, 14, 1, 4, 11, 5 },
                                                        new Byte[] { 15, 2, 3, 7, 5, 9, 10, 6, 14, 0, 11, 12, 8, 1, 13, 4 },
                                                        new Byte[] { 14, 6, 2, 10, 0, 12, 15, 1, 11, 9, 8, 7, 3, 4, 13, 5 },
                                                        new Byte[] { 7, 3, 1, 13, 5, 9, 10, 2, 15, 14, 6, 0, 11, 4, 8, 12 },
                                                        new Byte[] { 13, 3, 2, 5, 0, 6, 8, 10, 1, 7, 15, 12, 9, 11, 14, 4 },
                                                        new Byte[] { 2, 14, 1, 9, 6, 3, 15, 13, 8, 4, 11, 5, 10, 7, 0, 12 },
                                                        new Byte[] { 9, 10, 3, 11, 6, 12, 4, 5, 7, 8, 15, 0, 2, 13, 14, 1 }
                                                    };

        public static String ExpandKey(String key)
        {
            var countOfSymbolFromKey = Math.Min(key.Length, 32);
            if (countOfSymbolFromKey <= 0) return String.Empty;

            var fullKey = key.Substring(0, countOfSymbolFromKey);

            while (fullKey.Length < 32)
            {
                var len = 32 - fullKey.Length;
                if (len <= 0) break;

                fullKey += key.Substring(0, Math.Min(len, countOfSymbolFromKey));
            }

            return fullKey;
        }

        protected UInt32[] GenerateKeys(Byte[] key)
        {
            if (key.Length != 32)
                throw new Exception("Wrong key.");

            var keys = new UInt32[8];
            for (var i = 0; i < 8; i++)
                keys[i] = BitConverter.ToUInt32(key, 4 * i);

            return keys;
        }

        protected UInt32 Substitution(UInt32 value)
        {
            UInt32 result = 0;
            for (var i = 0; i < 8; i++)
            {
                var part = (Byte)((value >> 4 * i) & 0xF);
                part = SubstitutionBox[i][part];
                result |= (UInt32)(part << 4 * i);
            }
            return result;
        }
    }
}
