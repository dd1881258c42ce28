/*
 * Computes MD5 hashes of byte arrays as hex text and compares them with stored hashes.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Melnoro.CfgFiles.Common
{
    public static class MD5Hash
    {
        /// <summary>
        /// Получить хэш md5
        /// </summary>
        public static string GetMd5Hash(byte[] input)
        {
            var md5Hash = MD5.Create();
            byte[] data = md5Hash.ComputeHash(input);
            var sBuilder = new StringBuilder();
            // Each of the 16 hash bytes becomes two lowercase hex digits, giving a 32-character
            // string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
          }

        // Verify a hash against a string.
        public static bool VerifyMd5Hash(byte[] input, string hash)
        {
           var hashOfInput = GetMd5Hash(input);
           var comparer = StringComparer.OrdinalIgnoreCase;
           // Case is ignored, so an uppercase stored hash matches.
           return comparer.Equals(hashOfInput.ToUpper(), hash.ToUpper());
        }
    }
}
