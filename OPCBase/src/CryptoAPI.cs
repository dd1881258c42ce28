/*
 * Encrypts and decrypts strings with a password-derived DES key through the Windows CryptoAPI, and
 * converts ciphertext bytes to printable text and back. Encrypt and Decrypt follow the same chain:
 * acquire a temporary provider context, MD5-hash the password bytes, derive the DES key from that
 * hash, run the cipher, then destroy the key and the hash and release the context, in that order.
 * The key comes only from the password bytes, so a string round-trips only when both calls use the
 * same password and the same system default encoding. Any failure yields null rather than an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace OPCBase
{
    public static class CryptoAPI
    {
        /// <summary>
        /// The algorithm class sits in bits 13 to 15 of an ALG_ID; ALG_CLASS_ALL sets all three.
        /// </summary>
        public enum CryptAlgClass : uint
        {
            ALG_CLASS_ANY = (0),
            ALG_CLASS_SIGNATURE = (1 << 13),
            ALG_CLASS_MSG_ENCRYPT = (2 << 13),
            ALG_CLASS_DATA_ENCRYPT = (3 << 13),
            ALG_CLASS_HASH = (4 << 13),
            ALG_CLASS_KEY_EXCHANGE = (5 << 13),
            ALG_CLASS_ALL = (7 << 13)
        }

        /// <summary>
        /// The algorithm type starts at bit 9, above the sub-id bits and below the class bits.
        /// </summary>
        public enum CryptAlgType : uint
        {
            ALG_TYPE_ANY = 0,
            ALG_TYPE_DSS = (1 << 9),
            ALG_TYPE_RSA = (2 << 9),
            ALG_TYPE_BLOCK = (3 << 9),
            ALG_TYPE_STREAM = (4 << 9),
            ALG_TYPE_DH = (5 << 9),
            ALG_TYPE_SECURECHANNEL = (6 << 9)
        }

        /// <summary>
        /// Sub-ids fill the low bits, and values repeat between groups because a sub-id only has
        /// meaning together with a class and a type.
        /// </summary>
        public enum CryptAlgSID : uint
        {
            ALG_SID_ANY = (0),
            // Microsoft RSA SChannel Provider
            ALG_SID_RSA_ANY = 0,
            ALG_SID_RSA_PKCS = 1,
            ALG_SID_RSA_MSATWORK = 2,
            ALG_SID_RSA_ENTRUST = 3,
            ALG_SID_RSA_PGP = 4,
            // Microsoft DSS Provider
            ALG_SID_DSS_ANY = 0,
            ALG_SID_DSS_PKCS = 1,
            ALG_SID_DSS_DMS = 2,
            // Microsoft Elliptic Curve Signature Provider
            ALG_SID_ECDSA = 3,
            // DES
            ALG_SID_DES = 1,
            // Triple DES
            ALG_SID_3DES = 3
        }

        /// <summary>
        /// Each id ORs class, type and sub-id together, for example CALG_DES = 0x6000 | 0x600 | 1 =
        /// 0x6601 and CALG_MD5 = 0x8000 | 0 | 3 = 0x8003.
        /// </summary>
        public enum ALG_ID : uint
        {
            // DES
            CALG_DES = (uint)(CryptAlgClass.ALG_CLASS_DATA_ENCRYPT) | (uint)(CryptAlgType.ALG_TYPE_BLOCK) | (uint)(CryptAlgSID.ALG_SID_DES),

            // MD5
            CALG_MD5 = (uint)(CryptAlgClass.ALG_CLASS_HASH) | (uint)(CryptAlgType.ALG_TYPE_ANY) | (uint)(CryptAlgSID.ALG_SID_ANY + 3)
        }

        public const uint PROV_RSA_FULL = 1;
        /// <summary>
        /// This asks for a context without a persisted key container, which is enough for hashing
        /// and for session keys that live only in memory.
        /// </summary>
        public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
        const uint NTE_BAD_KEYSET = 0x80090016;

        #region API

        [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", SetLastError = true)]
        public static extern bool CryptAcquireContext(out IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptCreateHash", SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, ALG_ID Algid, IntPtr hKey, uint dwFlags, out IntPtr phHash);

        [DllImport("advapi32.dll", EntryPoint = "CryptHashData", SetLastError = true)]
        public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, int dwDataLen, uint dwFlags);

        [DllImport("advapi32.dll", EntryPoint = "CryptDeriveKey", SetLastError = true)]
        public static extern bool CryptDeriveKey(IntPtr hProv, ALG_ID Algid, IntPtr hBaseData, uint dwFlags, ref IntPtr phKey);

        [DllImport("advapi32.dll", EntryPoint = "CryptDestroyHash", SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);
        
        /// <summary>
        /// hHash and Final are plain ints here: 0 means no parallel hashing, and a nonzero Final
        /// makes the call pad the last block.
        /// </summary>
        [DllImport("advapi32.dll", EntryPoint = "CryptEncrypt", SetLastError = true)]
        public static extern bool CryptEncrypt(IntPtr hKey, int hHash, int Final, int dwFlags, byte[] pbData, ref int pdwDataLen, int dwBufLen);

        [DllImport("advapi32.dll", EntryPoint = "CryptDecrypt", SetLastError = true)]
        public static extern bool CryptDecrypt(IntPtr hKey, IntPtr hHash, bool Final, uint dwFlags, byte[] pbData, ref int pdwDataLen);

        [DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey", SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);
        
        [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);
        
        #endregion

        /// <summary>
        /// Returns the ciphertext as BinToText digits, or null if any CryptoAPI step fails or
        /// throws.
        /// </summary>
        public static string Encrypt(string msg, string pswd)
        {
            IntPtr hKey = IntPtr.Zero;

            string stret = null;

            try
            {
                IntPtr hCryptProv;

                if (!CryptAcquireContext(out hCryptProv, null, null, PROV_RSA_FULL, CRYPT_VERIFYCONTEXT))
                    return null;

                IntPtr hHash;

                // When hash creation fails, the context is released here because the shared
                // cleanup below is never reached.
                if (!CryptCreateHash(hCryptProv, ALG_ID.CALG_MD5, IntPtr.Zero, 0, out hHash))
                {
                    CryptReleaseContext(hCryptProv, 0);

                    return null;
                }

                // The key comes from the MD5 of these default-encoding bytes, so Decrypt must hash
                // the identical bytes to rebuild the same key.
                byte[] bpswd = Encoding.Default.GetBytes(pswd);

                if (CryptHashData(hHash, bpswd, bpswd.Length, 0) &&
                    CryptDeriveKey(hCryptProv, ALG_ID.CALG_DES, hHash, 0, ref hKey))
                {
                    byte[] bbufDec = Encoding.Default.GetBytes(msg);

                    int buflen = bbufDec.Length;

                    // This is a size query: with a null buffer the call only writes into buflen
                    // the room the padded ciphertext needs, so for DES's 8-byte block 5 plaintext
                    // bytes need 8 and 8 bytes need 16.
                    if (CryptEncrypt(hKey, 0, 1, 0, null, ref buflen, bbufDec.Length + 8))
                    {
                        // The plaintext is copied into the larger buffer because encryption runs
                        // in place and the padding needs the extra bytes.
                        byte[] bbufEnc = new byte[buflen];

                        bbufDec.CopyTo(bbufEnc, 0);

                        // count passes in the plaintext length, which is the amount of data the
                        // call encrypts and then pads.
                        int count = bbufDec.Length;

                        if (CryptEncrypt(hKey, 0, 1, 0, bbufEnc, ref count, buflen))
                            stret = BinToText(bbufEnc);
                    }

                    // The key is destroyed before the hash it came from, and the hash before the
                    // context is released.
                    CryptDestroyKey(hKey);
                }

                CryptDestroyHash(hHash);

                if (hCryptProv != IntPtr.Zero)
                    CryptReleaseContext(hCryptProv, 0);
            }
            catch (Exception)
            {
                
            }

            return stret;
        }

        /// <summary>
        /// Reverses Encrypt: it decodes the text with TextToBin, derives the same key from the
        /// password and decrypts in place, returning null on any failure.
        /// </summary>
        public static string Decrypt(string msg, string pswd)
        {
            IntPtr hKey = IntPtr.Zero;

            string stret = null;

            try
            {
                byte[] bbufEnc = TextToBin(msg);

                IntPtr hCryptProv;

                if (!CryptAcquireContext(out hCryptProv, null, null, PROV_RSA_FULL, CRYPT_VERIFYCONTEXT))
                    return null;

                IntPtr hHash;

                if (!CryptCreateHash(hCryptProv, ALG_ID.CALG_MD5, IntPtr.Zero, 0, out hHash))
                {
                    CryptReleaseContext(hCryptProv, 0);

                    return null;
                }

                byte[] bpswd = Encoding.Default.GetBytes(pswd);

                if (CryptHashData(hHash, bpswd, bpswd.Length, 0) &&
                    CryptDeriveKey(hCryptProv, ALG_ID.CALG_DES, hHash, 0, ref hKey))
                {
                    int buflen = bbufEnc.Length;

                    // After a final decrypt, buflen shrinks to the plaintext length with the
                    // padding removed, so only that prefix is turned back into a string.
                    if (CryptDecrypt(hKey, IntPtr.Zero, true, 0, bbufEnc, ref buflen))
                        stret = Encoding.Default.GetString(bbufEnc, 0, buflen);

                    CryptDestroyKey(hKey);
                }

                CryptDestroyHash(hHash);

                if (hCryptProv != IntPtr.Zero)
                    CryptReleaseContext(hCryptProv, 0);
            }
            catch (Exception)
            {
                
            }

            return stret;
        }

        /// <summary>
        /// Writes each byte as two characters, high nibble first, each nibble added to '0' (0x30);
        /// nibbles above 9 land on the characters after '9', so 0x2F becomes "2?" and 0x05 becomes
        /// "05".
        /// </summary>
        public static string BinToText(byte[] bytes)
        {
            char[] ctest = new char[bytes.Length * 2];

            for (int i = 0, j = 0; i < bytes.Length; i++)
            {
                ctest[j++] = (char)((bytes[i] >> 4) + 0x30);
                ctest[j++] = (char)((bytes[i] & 0x0F) + 0x30);
            }

            return new string(ctest);
        }

        /// <summary>
        /// Inverse of BinToText: empty or odd-length input gives an empty array, and each pair of
        /// characters has 0x30 taken off both and joined as high and low nibble, so "2?" gives
        /// 0x2F.
        /// </summary>
        public static byte[] TextToBin(string str)
        {
            if ((str.Length == 0) || ((str.Length % 2) != 0))
                return new byte[0];

            byte[] bytes = new byte[str.Length / 2];

            for (int i = 0, j = 0; i < bytes.Length; i += 1, j += 2)
                bytes[i] = (byte)(((str[j] - 0x30) << 4) | (str[j + 1] - 0x30));

            return bytes;
        }
    }
}
