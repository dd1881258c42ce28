using System.Security.Cryptography;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Пара ключей RSA для восстановления доступа. Ключи хранятся как CSP-блобы, поэтому пару
    /// можно сохранить в XML и загрузить обратно.
    /// </summary>
    public class RsaKeys
    {
        /// <summary> Для сериализации </summary>
        public RsaKeys()
        {
        }

        /// <summary>
        /// Новая пара ключей.
        /// </summary>
        /// <param name="keySize">Размер ключа в битах</param>
        public RsaKeys(int keySize)
        {
            using (var provider = new RSACryptoServiceProvider(keySize))
            {
                PublicKey = new RsaKey { Key = provider.ExportCspBlob(false) };
                PrivateKey = new RsaKey { Key = provider.ExportCspBlob(true) };
            }
        }

        /// <summary> Открытый ключ </summary>
        public RsaKey PublicKey { get; set; }

        /// <summary> Закрытый ключ </summary>
        public RsaKey PrivateKey { get; set; }
    }

    /// <summary>
    /// Ключ RSA в виде CSP-блоба.
    /// </summary>
    public class RsaKey
    {
        /// <summary> CSP-блоб ключа </summary>
        public byte[] Key { get; set; }

        /// <summary> Шифрование (PKCS#1 v1.5) </summary>
        public byte[] Encrypt(byte[] data)
        {
            using (var provider = new RSACryptoServiceProvider())
            {
                provider.ImportCspBlob(Key);
                return provider.Encrypt(data, false);
            }
        }

        /// <summary> Расшифровка (PKCS#1 v1.5); нужен закрытый ключ </summary>
        public byte[] Decrypt(byte[] data)
        {
            using (var provider = new RSACryptoServiceProvider())
            {
                provider.ImportCspBlob(Key);
                return provider.Decrypt(data, false);
            }
        }
    }
}
