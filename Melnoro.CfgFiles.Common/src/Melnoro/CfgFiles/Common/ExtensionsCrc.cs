/*
 * Computes checksums of byte arrays with several CRC implementations and formats byte sequences as
 * hexadecimal text; each method builds a new hash object per call and returns its hash bytes.
 */
using System;
using System.Collections.Generic;
using System.Data.HashFunction.CRCStandards;
using Grid;
using Melnoro.CfgFiles.Common.HashAlgorithms;
using Force.Crc32;

namespace Melnoro.CfgFiles.Common
{
    public static class ExtensionsCrc
    {
        public static byte[] CRC16_CCITT_X25(this byte[] data)
        {
            var crc = new X25();
            return crc.ComputeHash(data);
        }
        /// <summary>
        /// Only the first sizeData bytes are hashed. They are copied into a new array of that size,
        /// so a sizeData greater than data.Length makes Array.Copy throw.
        /// </summary>
        public static byte[] CRC16_IBM_MODBUS(this byte[] data, int sizeData)
        {
            var byteSize = new byte[sizeData];

            Array.Copy(data, byteSize, sizeData);

            var crc = new MODBUS();
            return crc.ComputeHash(byteSize);
        }
        public static byte[] CRC32(this byte[] data)
        {
            var crc = new CRC32();
            return crc.ComputeHash(data);
        }
        //crc32 алгоритм, который wot-71 был 
        public static byte[] CRC32_IEEE(this byte[] data)
        {
            return CRC32_IEEE(data, 0, data.Length);
        }
        public static byte[] CRC32_IEEE(this byte[] data,int offset,int length)
        {
            var crc = new Crc32Algorithm();
            return crc.ComputeHash(data, offset, length);
        }
        /// <summary>
        /// Writes each byte as two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF"; empty input
        /// gives an empty string.
        /// </summary>
        public static string ToString(IEnumerable<byte> data)
        {
            string result = string.Empty;
            if (data.IsNullOrEmpty())
            {
                return result;
            }
            foreach (var b in data)
            {
                result += b.ToString("X2");
            }
            return result;
        }
    }
}
