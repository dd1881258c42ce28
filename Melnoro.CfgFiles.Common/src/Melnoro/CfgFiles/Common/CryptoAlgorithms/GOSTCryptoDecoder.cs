using System;
using System.Text;
using System.Threading.Tasks;

namespace Melnoro.CfgFiles.Common.CryptoAlgorithms
{
    public class GOSTCryptoDecoder : GOSTCrypto, IDecryptable
    {
        #region IDecryptable

        String IDecryptable.Decode(String data, String key, Boolean isParallel)
        {
            var encodedBytes = Convert.FromBase64String(data);
            var decodedBytes = ((IDecryptable)this).Decode(encodedBytes, key, isParallel);

            var decodedData = Encoding.Unicode.GetString(decodedBytes);

            return decodedData;
        }

        Byte[] IDecryptable.Decode(Byte[] data, String key, Boolean isParallel)
        {
            return ((IDecryptable)this).Decode(data, Encoding.Unicode.GetBytes(key), isParallel);
        }

        Byte[] IDecryptable.Decode(Byte[] data, Byte[] key, Boolean isParallel)
        {
            var subkeys = base.GenerateKeys(key);
            var decodedData = new Byte[data.Length];
            var block = new Byte[8];

            if (isParallel)
            {
                Parallel.For(0, data.Length / 8, i =>
                {
                    var localBlock = new Byte[8];
                    Array.Copy(data, 8 * i, localBlock, 0, 8);
                    Array.Copy(DecodeBlock(localBlock, subkeys), 0, decodedData, 8 * i, 8);
                });
            }
            else
            {
                for (var i = 0; i < data.Length / 8; i++)
                {
                    Array.Copy(data, 8 * i, block, 0, 8);
                    Array.Copy(DecodeBlock(block, subkeys), 0, decodedData, 8 * i, 8);
                }
            }


            return decodedData;
        }

        #endregion

        private Byte[] DecodeBlock(Byte[] block, UInt32[] keys)
        {
            UInt32 left = BitConverter.ToUInt32(block, 0), right = BitConverter.ToUInt32(block, 4);

            for (var i = 0; i < 32; i++)
            {
                var keyIndex = i < 8 ? i % 8 : 7 - i % 8;
                var newLeft = (left + keys[keyIndex]) % UInt32.MaxValue;
                newLeft = base.Substitution(newLeft);
                newLeft = (UInt32)((((UInt64)(newLeft << 11)) & 0xFFFFFFFFFFFFFFE0) | ((newLeft >> 11) & 0x1F));
                newLeft ^= right;

                if (i < 31)
                {
                    right = left;
                    left = newLeft;
                }
                else
                {
                    right = newLeft;
                }
            }

            var result = new Byte[8];
            var arrLeft = BitConverter.GetBytes(left);
            var arrRight = BitConverter.GetBytes(right);
            for (var i = 0; i < 4; i++)
            {
                result[i] = arrLeft[i];
                result[4 + i] = arrRight[i];
            }

            return result;
        }
    }
}
