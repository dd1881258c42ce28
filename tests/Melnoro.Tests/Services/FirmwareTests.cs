using System;
using System.IO;
using System.Linq;
using System.Text;
using Melnoro.Model.Services.Update;
using SharpCompress.Common;
using SharpCompress.Writers;
using Xunit;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The first step of the firmware update (Melnoro.Model.Services FirmwareUpdater.MainStart on a Linux controller): the
    /// package is read by Firmware, which decides the update type, the version and the parts to send,
    /// or stops the update with its first problem.
    /// </summary>
    public class FirmwareTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fw-" + Guid.NewGuid().ToString("N"));

        public FirmwareTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private static byte[] TarGz(params Tuple<string, byte[]>[] entries)
        {
            using (var stream = new MemoryStream())
            {
                using (var writer = WriterFactory.Open(stream, ArchiveType.Tar, new WriterOptions(CompressionType.GZip)))
                    foreach (var entry in entries)
                        writer.Write(entry.Item1, new MemoryStream(entry.Item2), DateTime.Now);
                return stream.ToArray();
            }
        }

        private static Tuple<string, byte[]> Entry(string key, string text)
        {
            return Tuple.Create(key, Encoding.ASCII.GetBytes(text));
        }

        // update.ini lists the parts; part n carries KPR/UPDATE/version{n}.txt (version.txt for part 0);
        // prefix "./" gives every entry's name as tar gives it when the current directory is archived
        private string Package(string partVersion, string prefix = "")
        {
            var ini = "[Main]\nUpdateVersion=2.1.0\nDevice=kpr_armv7\nUpdateFileName0=base.tgz\nUpdateFileName1=apps.tgz\n";
            var part0 = TarGz(Entry(prefix + "KPR/UPDATE/version.txt", "2.1.0\n"), Entry(prefix + "bin/kpr", "elf"));
            var part1 = TarGz(Entry(prefix + "KPR/UPDATE/version1.txt", partVersion + "\r\n"));
            var path = Path.Combine(_dir, "update_" + partVersion + ".tar.gz");
            File.WriteAllBytes(path, TarGz(Entry(prefix + "update.ini", ini), Tuple.Create(prefix + "base.tgz", part0), Tuple.Create(prefix + "apps.tgz", part1)));
            return path;
        }

        [Fact]
        public void LinuxPartsPackageGivesItsVersionDeviceAndPartsInOrder()
        {
            var firmware = new Firmware(Package("2.1.0"));

            Assert.False(firmware.HasFirmwareProblems, string.Join("; ", firmware.Problems));
            Assert.Equal(FirmwareType.PartsLinux, firmware.Type);
            Assert.Equal("2.1.0", firmware.Version);
            Assert.Equal(UpdateDeviceType.KPR_ARMV7, firmware.DeviceType);
            Assert.Equal(2, firmware.CountParts);
            Assert.Equal(new[] { "base.tgz", "apps.tgz" }, firmware.PartsContent.Keys.ToArray());
            // The parts are sent as they stand in the package: each is itself a tar.gz
            Assert.Equal(0x1f, firmware.PartsContent["apps.tgz"][0]);
            Assert.Equal(3, firmware.RecordsCount);
        }

        [Fact]
        public void APackageArchivedFromItsDirectoryGivesItsParts()
        {
            var firmware = new Firmware(Package("2.1.0", "./"));

            Assert.False(firmware.HasFirmwareProblems, string.Join("; ", firmware.Problems));
            Assert.Equal(FirmwareType.PartsLinux, firmware.Type);
            Assert.Equal(new[] { "base.tgz", "apps.tgz" }, firmware.PartsContent.Keys.ToArray());
        }

        [Fact]
        public void APartOfAnotherVersionStopsTheUpdateNamingThatPart()
        {
            var firmware = new Firmware(Package("2.0.9"));

            Assert.True(firmware.HasFirmwareProblems);
            Assert.Equal(FirmwareType.Undefined, firmware.Type);
            Assert.Equal(FirmwareType.PartsLinux, firmware.MaybeType);
            var problem = firmware.Problems.Single();
            Assert.StartsWith(Melnoro.Strings.Properties.Resources.FirmwareStructV15 + ": ", problem);
            Assert.Contains("apps.tgz", problem);
        }
    }
}
