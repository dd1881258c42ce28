using System;
using System.IO;
using System.Linq;
using System.Text;
using Melnoro.CfgFiles.Common.AsutpCsv;
using Melnoro.CfgFiles.Common.CryptoAlgorithms;
using Melnoro.CfgFiles.Common.Lorap;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.CfgFiles.InfoCsv;
using Xunit;

namespace Melnoro.Tests.CfgFiles
{
    public class ContainersTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "melnoro-cfg-" + Guid.NewGuid().ToString("N"));

        public ContainersTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            try { Directory.Delete(_dir, true); } catch (IOException) { }
        }

        [Fact]
        public void TgzPackageKeepsFilesAndTheirModesThroughTarGz()
        {
            var package = new TgzPackage("/tmp/cfg.tar.gz");
            package.AddFile("./TM/link.ini", Encoding.ASCII.GetBytes("[LINK]\nA=1\n"), Convert.ToInt32("600", 8));
            package.AddFile("./etc/netstart", Encoding.ASCII.GetBytes("#!/bin/sh\n"));
            var file = Path.Combine(_dir, "pkg", "cfg.tar.gz");
            Assert.True(package.SavePackage(file, true));

            var loaded = new TgzPackage("/tmp/cfg.tar.gz");
            Assert.True(loaded.LoadPackage(file, true));
            Assert.Equal(2, loaded.CountFiles());
            Assert.Equal("[LINK]\nA=1\n", Encoding.ASCII.GetString(loaded.GetFile("./TM/link.ini")));
            Assert.Equal(Convert.ToInt32("600", 8), loaded.GetChmod("TM/link.ini"));
            Assert.Equal("#!/bin/sh\n", Encoding.ASCII.GetString(loaded.GetFile("./etc/netstart")));
        }

        [Fact]
        public void LorapAccountsReadBackAsWritten()
        {
            var accounts = new[]
            {
                new Account { Username = "admin", Password = "12345678", Level = AccessLevel.High },
                new Account { Username = "engineer", Password = "87654321", Level = AccessLevel.Low }
            };
            var stream = new MemoryStream();
            Assert.True(new Lorap().SaveAccounts(stream, accounts));
            Assert.Equal(2 * 64, stream.Length);

            stream.Position = 0;
            var read = new Lorap().GetAccounts(stream).ToList();
            Assert.Equal("admin", read[0].Username);
            Assert.Equal(AccessLevel.High, read[0].Level);
            Assert.Equal("engineer", read[1].Username);
            Assert.Equal(AccessLevel.Low, read[1].Level);
            // The stored password is the 32-byte expansion of the written one.
            Assert.StartsWith("87654321", read[1].Password);
            Assert.Equal("User2", read[2].Username);
        }

        /// <summary> An old lorap holds the first account's password alone (the 32 bytes SaveAccounts writes first): that account gets it. </summary>
        [Fact]
        public void LorapOfThePasswordAloneGivesItToTheFirstAccount()
        {
            var stream = new MemoryStream();
            Assert.True(new Lorap().SaveAccounts(stream, new[] { new Account { Username = "User0", Password = "4321", Level = AccessLevel.High } }));

            var read = new Lorap().GetAccounts(new MemoryStream(stream.ToArray(), 0, 32)).ToList();
            Assert.Equal(GOSTCrypto.ExpandKey("4321"), read[0].Password);
        }

        /// <summary> A text through the cipher's string overloads (the cipher text carried in Base64) comes back as it was. </summary>
        [Fact]
        public void GostStringOverloadsGiveTheTextBack()
        {
            // 16 characters: the cipher's 32-byte key in UTF-16; the text a whole number of 8-byte blocks
            const string key = "ключ хранилища 1", text = "Пароль диспетчера подстанции №7!";
            IEncryptable encoder = new GOSTCryptoEncoder();
            IDecryptable decoder = new GOSTCryptoDecoder();
            Assert.Equal(text, decoder.Decode(encoder.Encode(text, key), key));
        }

        [Fact]
        public void ProjectSettingsSurviveSaveAndLoad()
        {
            var file = Path.Combine(_dir, "Project.config");
            var config = new ConfigurationProject();
            config.AppConfig_OPCChannelV5_Host = "127.0.0.1";
            config.AppConfig_OPCChannelV5_PortNumber = 7090;
            config.AppConfig_TM = false;
            Assert.True(config.Save(file));

            // The parameter table is static (shared by every instance): the defaults go back before the load, so
            // the saved values must come from the file, and after it, so no later test writes without TM files.
            Action defaults = () =>
            {
                config.AppConfig_OPCChannelV5_Host = "localhost";
                config.AppConfig_OPCChannelV5_PortNumber = 7081;
                config.AppConfig_TM = true;
            };
            defaults();
            var loaded = new ConfigurationProject();
            try
            {
                Assert.True(loaded.Load(file));
                Assert.Equal("127.0.0.1", loaded.AppConfig_OPCChannelV5_Host);
                Assert.Equal(7090, loaded.AppConfig_OPCChannelV5_PortNumber);
                Assert.False(loaded.AppConfig_TM);
                Assert.False(new ConfigurationProject().Load(Path.Combine(_dir, "missing.config")));
            }
            finally
            {
                defaults();
            }
        }

        [Fact]
        public void UfPackageCarriesCsvFilesWithTheirTypeExtension()
        {
            var devs = Encoding.GetEncoding(1251).GetBytes("Id;Name\r\n1;Счётчик\r\n");
            var pars = Encoding.ASCII.GetBytes("Id;Pin\r\n1;7\r\n");
            var package = new UfAsutp("/TM/udiu.uf");
            package.AddFile("devs.1.csv", devs);
            package.AddFile("chans.1.csv", pars);
            var file = Path.Combine(_dir, "TM", "udiu.uf");
            Assert.True(package.SavePackage(file));

            var loaded = new UfAsutp("/TM/udiu.uf");
            Assert.True(loaded.LoadPackage(file));
            Assert.Equal(2, loaded.CountFiles());
            Assert.Equal(devs, loaded.GetFile("devs.1.csv"));
            Assert.Equal(pars, loaded.GetFile("chans.1.csv"));
            Assert.False(new UfAsutp("/TM/none.uf").LoadPackage(Path.Combine(_dir, "none.uf")));
        }

        /// <summary>
        /// A software list written as SaveListPO writes it (SetCellValue by name, SaveFile) and loaded with its
        /// header's column order (LoadFile1): a cell set by name moves no row read by index, and the file saved again
        /// has its header once.
        /// </summary>
        [Fact]
        public void SoftwareListRowsKeepTheirIndicesWhenACellIsSet()
        {
            var file = Path.Combine(_dir, "info.csv");
            var written = new InfoCsvParser();
            written.SetCellValue("mp04", InfoCsvParser.ColumnFilename, "mp04");
            written.SetCellValue("mp04", InfoCsvParser.ColumnVersion, "14.2");
            written.SetCellValue("link", InfoCsvParser.ColumnFilename, "link");
            written.SetCellValue("link", InfoCsvParser.ColumnVersion, "3.1");
            written.SaveFile(file);

            var info = new InfoCsvParser();
            Assert.True(info.LoadFile1(file));
            Func<string[]> names = () => Enumerable.Range(0, info.CountRows()).Select(r => info.GetCellValue(r, InfoCsvParser.ColumnFilename)).ToArray();
            var loaded = names();
            Assert.True(info.SetCellValue("link", InfoCsvParser.ColumnVersion, "3.2"));
            Assert.Equal(loaded, names());
            Assert.Equal(new[] { "mp04", "link" }, loaded.Skip(1));
            Assert.Equal("3.2", info.GetCellValue("link", InfoCsvParser.ColumnVersion));
            info.SaveFile(file);
            Assert.Single(File.ReadAllLines(file), l => l.StartsWith("#"));
        }
    }
}
