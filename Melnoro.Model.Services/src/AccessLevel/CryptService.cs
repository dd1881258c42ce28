/*
 * Builds one Rijndael encryptor and one matching decryptor in the constructor and reuses them for
 * every call. The raw key bytes are first run through PasswordDeriveBytes to get exactly keySize
 * bytes. The string constructor encodes the key as UTF-8 without a BOM and hands it to the byte
 * constructor. Encrypt and Decrypt each pass a whole byte array through a CryptoStream over a
 * MemoryStream.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Класс для шифрования и дешифрования.
    /// </summary>
    public class CryptService
    {
        /// <summary>
        /// Инициализр ключа для шифрования.
        /// </summary>
        private ICryptoTransform encryptor;
        /// <summary>
        /// Инициализр ключа для дешифрования.
        /// </summary>
        private ICryptoTransform decryptor;

        /// <summary>
        /// Создает класс для шифрования и дешифрования с заданным ключом.
        /// </summary>
        /// <param name="key">Ключ.</param>
        /// <param name="IV">Вектор инициализации, должен иметь длину "keySize".</param>
        public CryptService(byte[] key, byte[] IV, int keySize = 16)
        {
            // The IV length is tied to keySize. With the default of 16, the derived key and the IV
            // are both 16 bytes.
            if (IV.Length != keySize)
                throw new Exception("The length of the IV does not match the length of the key");

            // No salt is given, so the same key input always derives the same realKey of keySize
            // bytes.
            byte[] realKey = new PasswordDeriveBytes(key, null).GetBytes(keySize);
            Rijndael cryptor = Rijndael.Create();
            // Both transforms use the same realKey and IV and are kept for the life of the object.
            encryptor = cryptor.CreateEncryptor(realKey, IV);
            decryptor = cryptor.CreateDecryptor(realKey, IV);
        }

        /// <summary>
        /// Создает класс для шифрования и дешифрования с заданным ключом.
        /// </summary>
        /// <param name="key">Ключ (UTF8 без BOM). !!! Важно сохранять без BOM.</param>
        /// <param name="IV">Вектор инициализации, должен иметь длину "keySize".</param>
        public CryptService(string key, byte[] IV, int keySize = 16) : this(new UTF8Encoding(false).GetBytes(key), IV, keySize) { }

        /// <summary>
        /// Шифрует полученный массив байт.
        /// </summary>
        /// <param name="data">Входные данные.</param>
        /// <returns>Сырые данные.</returns>
        public byte[] Encrypt(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // Disposing the CryptoStream writes the final padded block into ms. That is why
                // ToArray is called only after this inner using ends. A closed MemoryStream still
                // returns its contents.
                using (CryptoStream cs = new CryptoStream(ms, encryptor, CryptoStreamMode.Write))
                {
                    cs.Write(data, 0, data.Length);
                }
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Дешифрует полученный массив байт.
        /// </summary>
        /// <param name="data">Входные данные.</param>
        /// <returns>Сырые данные.</returns>
        public byte[] Decrypt(byte[] data)
        {
            // Null input returns null instead of throwing. Encrypt has no such check.
            if (data == null) return null;

            using (MemoryStream ms = new MemoryStream(data))
            {
                using (CryptoStream cs = new CryptoStream(ms, decryptor, CryptoStreamMode.Read))
                {
                    using (MemoryStream outMs = new MemoryStream())
                    {
                        // Reading through the decryptor removes the padding. Data made with a
                        // different key or IV can make this read throw a CryptographicException.
                        cs.CopyTo(outMs);
                        return outMs.ToArray();
                    }
                }
            }
        }
    }
}
