/*
 * Reads and writes a binary account file made of 64-byte records, each holding a GOST-encoded
 * password, an access-level byte, fourteen unused bytes and a 17-byte ASCII user name. Reading
 * from a stream starts with eight default accounts and overwrites them in order with the records
 * found, so the result has eight entries. A stream of exactly 32 bytes is read as an older layout
 * holding only the first password. SaveAccounts writes the same record layout that GetAccounts
 * parses.
 */
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Melnoro.CfgFiles.Common.CryptoAlgorithms;

namespace Melnoro.CfgFiles.Common.Lorap
{
    public class Lorap
    {
        private const Int32 SizePassword = 32;
        /// <summary>
        /// Record layout: 32 password bytes, 1 level byte, 14 skipped bytes (1 + 4 + 4 + 5) and 17
        /// name bytes.
        /// </summary>
        private const Int32 SizeAccount = 64;
        private const Int32 MaxAccounts = 8;
        private const String StorageKey = "gm2kk*";

        // Прочитать
        public IEnumerable<Account> GetAccounts(string filename)
        {
            // A missing file yields an empty sequence, not the eight defaults that the stream
            // overload returns.
            if (!File.Exists(filename))
                return Enumerable.Empty<Account>();
            // The stream overload returns a fully built list, so closing the file afterwards loses
            // nothing.
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                return GetAccounts(stream);
        }

        // Прочитать
        public IEnumerable<Account> GetAccounts(Stream stream)
        {
            var accounts = new List<Account>();
            // Defaults fill any slot the stream does not cover; a stream of 33 to 63 bytes leaves
            // all eight slots unchanged.
            for (Int32 i = 0; i < MaxAccounts; i++)
                accounts.Add(new Account { Username = "User" + i, Password = "000000", Level = AccessLevel.High });

            var binReader = new BinaryReader(stream);
            IDecryptable crypto = new GOSTCryptoDecoder();

            // Старый lorap
            if (stream.Length == SizePassword)
            {
                Account acc = accounts.First();
                acc.Password = TrimString(crypto.Decode(binReader.ReadBytes(SizePassword), GetStorageKey(), true));
                accounts[0] = acc;
            }
            else if (stream.Length >= SizeAccount)
            {
                Int32 j = 0;
                // Stops before a partial record and reads at most 512 bytes (8 × 64); for example,
                // a 200-byte stream gives three records and its last 8 bytes are ignored.
                while (j < MaxAccounts && stream.Position + SizeAccount <= Math.Min(stream.Length, 512))
                {
                    Account acc = accounts[j];
                    acc.Password =
                        TrimString(crypto.Decode(binReader.ReadBytes(SizePassword), GetStorageKey(), true));
                    acc.Level = (AccessLevel)binReader.ReadByte();
                    binReader.ReadByte();       //берсия ИКП
                    binReader.ReadUInt32();     //сер.номер устройства
                    binReader.ReadUInt32();     //дата регистрации устройства
                    binReader.ReadBytes(5);
                    acc.Username = TrimString(binReader.ReadBytes(17));
                    accounts[j] = acc;
                    if (j++ >= MaxAccounts)
                        break;
                }
            }
            return accounts;
        }

        // Сохранить
        public Boolean SaveAccounts(Stream stream, IEnumerable<Account> accounts)
        {
            if (stream == null)
                return false;

            IEncryptable crypto = new GOSTCryptoEncoder();
            var binWriter = new BinaryWriter(stream);

            foreach (Account acc in accounts)
            {
                // Пароль(32байта) в зашифрованом виде
                var bytesEnc = crypto.Encode(Encoding.ASCII.GetBytes(GOSTCrypto.ExpandKey(acc.Password)),
                    GetStorageKey(), true);
                binWriter.Write(bytesEnc);

                // Уровень доступа
                binWriter.Write((Byte)acc.Level);

                // Seven 0xFFFF words fill the 14 bytes the reader skips, which keeps each record
                // at 64 bytes.
                for (int i = 0; i < 7; i++)
                    binWriter.Write((UInt16) 0xFFFF);

                // Имя
                var bytes = Encoding.ASCII.GetBytes(acc.Username);
                // Names longer than 17 bytes are cut off, and shorter ones are zero-padded; on
                // reading, TrimString stops at the first NUL.
                var size = Math.Min(17, bytes.Length);
                binWriter.Write(bytes, 0, size);
                size = 17 - size;
                for (Int32 i = 0; i < size; i++)
                    binWriter.Write((Byte)0);
            }
            return true;
        }

        private String TrimString(Byte[] bytesStr)
        {
            String s = Encoding.ASCII.GetString(bytesStr);
            Int32 p = s.IndexOf('\0');
            return p < 0 ? s : s.Substring(0, p);
        }

        private Byte[] GetStorageKey()
        {
            // Reading and writing both derive the key this way, so they stay compatible.
            return Encoding.ASCII.GetBytes(GOSTCrypto.ExpandKey(StorageKey));
        }
    }
}
