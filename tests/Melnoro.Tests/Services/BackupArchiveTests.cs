using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melnoro.Model.Services.Backup;
using Xunit;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// The local part of backup and restore (Melnoro.Model.Services BackupArchiveReaderWriter): a controller's files
    /// packed with their rules, the detector's answer and a checksum, then read back for restore.
    /// </summary>
    public class BackupArchiveTests
    {
        const string Detect = "DETECT\n\"MP-04.00\"\nBoard:\nCPU=2|RAM=256\n";

        static byte[] Pack(params BackupFileInfo[] files)
        {
            using (var archive = new MemoryStream())
            {
                BackupArchiveReaderWriter.CreateArchive(archive, new BackupFilesDefinitions { BackupFilesInfos = files, BackupLinksInfos = new BackupLinkInfo[0] }, Detect, null);
                return archive.ToArray();
            }
        }

        static BackupFileInfo[] Files()
        {
            return new[]
            {
                new BackupFileInfo("/TM/melnoro.ini", 420, Encoding.ASCII.GetBytes("[main]\nid=7\n")),
                new BackupFileInfo("/etc/rc.local", 493, Encoding.ASCII.GetBytes("#!/bin/sh\n")),
            };
        }

        [Fact]
        public void BackupOfTheSameDeviceRestoresEveryFile()
        {
            var zip = Pack(Files());
            ICollection<string> directories;
            var read = BackupArchiveReaderWriter.ReadBackupArchive(new MemoryStream(zip), "kp.zip", Detect, out directories);
            Assert.Equal(new[] { "/TM/melnoro.ini", "/etc/rc.local" }, read.BackupFilesInfos.Select(f => f.Filename).OrderBy(f => f, System.StringComparer.Ordinal));
            Assert.Equal("[main]\nid=7\n", Encoding.ASCII.GetString(read.BackupFilesInfos.Single(f => f.Filename == "/TM/melnoro.ini").FileContent));
            Assert.Equal(new[] { "/TM", "/etc" }, directories.OrderBy(d => d, System.StringComparer.Ordinal));
        }

        [Fact]
        public void OtherBoardKeepsSystemFilesAndOtherDeviceIsRefused()
        {
            var zip = Pack(Files());
            ICollection<string> directories;
            var otherBoard = BackupArchiveReaderWriter.ReadBackupArchive(new MemoryStream(zip), "kp.zip", "DETECT\n\"MP-04.00\"\nBoard:\nCPU=2|RAM=512\n", out directories);
            Assert.Equal(new[] { "/TM/melnoro.ini" }, otherBoard.BackupFilesInfos.Select(f => f.Filename));

            Assert.Throws<InvalidDataException>(() =>
                BackupArchiveReaderWriter.ReadBackupArchive(new MemoryStream(zip), "kp.zip", "DETECT\n\"KPR-01\"\nBoard:\nCPU=2|RAM=256\n", out directories));
        }
    }
}
