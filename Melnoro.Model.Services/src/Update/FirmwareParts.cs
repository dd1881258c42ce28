/*
 * Splits firmware into size-bounded tar.gz parts and hands them out in order. The directory
 * constructor moves files from the source tree into numbered P{n} folders under the parts path,
 * packs each folder into P{n}.tar.gz and deletes the folder. The file constructor loads one
 * package and splits it in memory. Both set countParts, and GetPartBytes and GetPart advance the
 * shared lastReadedPart cursor, so parts come out as 1 to countParts, each once. CheckFilesInParts
 * and CountFilesInParts look only at in-memory packages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Readers;


// ReSharper disable CheckNamespace
namespace Melnoro.Model.Services.Update
// ReSharper restore CheckNamespace
{
    public class FirmwareParts
    {
        /// <summary>
        /// Result of the constructor's build step; false when it failed or, in memory, produced no
        /// packages.
        /// </summary>
        private bool prepared;
        private int maxArchiveSize;
        private string firmwareFilePath;
        private string firmwareFilesPath;
        private string firmwarePartsPath;
        private int countParts;
        /// <summary>
        /// One-based number of the part most recently handed out, 0 before the first read;
        /// GetCurrentPartName reads it too.
        /// </summary>
        private int lastReadedPart;
        private readonly IDictionary<string, int> chmods;
        private IList<TgzPackage> packages;

        /// <summary>
        /// Source files are moved rather than copied, and the parts path is joined directly with
        /// "P", so "C:\parts\" gives "C:\parts\P1\".
        /// </summary>
        public FirmwareParts(string pathFirmwareFiles, string pathFirmwareParts, int maxArchiveSize, IDictionary<string, int> chmods)
        {
            firmwareFilesPath = pathFirmwareFiles;
            firmwarePartsPath = pathFirmwareParts;
            this.maxArchiveSize = maxArchiveSize;
            countParts = 0;
            lastReadedPart = 0;
            this.chmods = chmods;
            prepared = CreateParts();
        }

        public FirmwareParts(string firmwareFilePath)
        {
            this.firmwareFilePath = firmwareFilePath;
            countParts = 0;
            lastReadedPart = 0;
            prepared = CreatePartsInMemory();
        }

        public bool IsPrepared => prepared;
        public int CountParts => countParts;

        /// <summary>
        /// Gathers file sizes from every package, later packages winning on duplicate names, and
        /// looks each one up in fileSizes under three spellings: "./a/b" is tried as "/a/b",
        /// "./a/b" and "/./a/b". Missing files and size mismatches are both listed. Names found
        /// only in fileSizes are ignored, and a null input returns false.
        /// </summary>
        public bool CheckFilesInParts(IDictionary<string, int> fileSizes, out IList<string> errFiles)
        {
            errFiles = new List<string>();
            var result = false;

            if (fileSizes == null ||
                packages == null)
                return result;
            var filesFromParts = new Dictionary<string, int>();
            foreach (var package in packages)
            {
                var files = package.GetFileSizes();
                foreach (var pair in files)
                {
                    filesFromParts[pair.Key] = pair.Value;
                }
            }

            result = true;
            foreach (var pair in filesFromParts)
            {
                var fileSize = 0;
                if (fileSizes.TryGetValue(pair.Key.TrimStart('.'), out fileSize) == false && fileSizes.TryGetValue(pair.Key, out fileSize) == false && fileSizes.TryGetValue(!pair.Key.StartsWith("/") ? "/" + pair.Key : pair.Key.TrimStart('/'), out fileSize) == false)
                {
                    errFiles.Add("Отсутсвует файл " + pair.Key);
                    result = false;
                    continue;
                }
                if (fileSize != pair.Value)
                {
                    errFiles.Add($"Размеры файлов не совпадают исх. {pair.Value} байт отпр. {fileSize} байт");
                    result = false;
                }
            }
            return result;
        }

        public int CountFilesInParts()
        {
            var result = 0;

            if (packages == null)
                return result;

            foreach (var package in packages)
            {
                result += package.CountFiles();
            }

            return result;
        }

        /// <summary>
        /// The largest file in the loaded package becomes maxArchiveSize and the split limit; a
        /// blank path returns false with an empty list.
        /// </summary>
        public bool CreatePartsInMemory()
        {
            var result = true;
            packages = new List<TgzPackage>();

            if (string.IsNullOrWhiteSpace(firmwareFilePath))
                return false;
            var package = new TgzPackage(firmwareFilePath);
            package.LoadPackage(firmwareFilePath, true, false);


            maxArchiveSize = package.GetMaxFileSize();
            packages = package.SplitIntoPackagesBySize(maxArchiveSize).ToList();

            if (packages.Count() == 0)
                result = false;
            countParts = packages.Count;

            return result;
        }

        /// <summary>
        /// Greedy split in directory-walk order. With a limit of 100 and files of 60, 50 and 120,
        /// the 50 lifts the sum to 110, so P1 is saved with 60; the 120 lifts it to 170, so P2 is
        /// saved with 50 and P3 takes 120. The second condition lets a file larger than the limit
        /// start its own part. Any exception returns false and leaves parts built so far on disk.
        /// </summary>
        public bool CreateParts()
        {
            var result = true;
            var name = Path.GetFileName(firmwareFilesPath);
            try
            {
                var sizePart = 0;
                // Part numbers start at 1, and countParts is the part currently being filled.
                countParts++;

                foreach (var file in Directory.GetFiles(firmwareFilesPath, "*.*", SearchOption.AllDirectories))
                {
                    var fileInfo = new FileInfo(file);
                    sizePart += (int)fileInfo.Length;

                    if (sizePart > maxArchiveSize && sizePart > (int)fileInfo.Length)
                    {
                        SavePartToFolder(countParts);
                        countParts++;
                        sizePart = (int)fileInfo.Length;
                    }
                    var relativePath = GetRelativePath(fileInfo.DirectoryName, firmwareFilesPath);
                    // Keeps the file's subfolder, relative to the source root, inside P{n} using
                    // backslash separators.
                    var pathPartFile = firmwarePartsPath + "P" + countParts + "\\" + (String.IsNullOrEmpty(relativePath) ? String.Empty : relativePath + "\\");
                    if (!Directory.Exists(pathPartFile)) Directory.CreateDirectory(pathPartFile);
                    File.Move(fileInfo.FullName, pathPartFile + fileInfo.Name);
                }

                SavePartToFolder(countParts);
            }
            catch (Exception ex)
            {
                return false;
            }
            return result;
        }

        /// <summary>
        /// Packs every file under P{numPart} into P{numPart}.tar.gz with names relative to that
        /// folder, using forward slashes and the given chmods, then deletes the folder unless
        /// delFolder is false.
        /// </summary>
        private void SavePartToFolder(int numPart, bool delFolder = true)
        {
            var sizePart = string.Empty;
            var namePart = "P" + numPart;
            var files = Directory.GetFiles(firmwarePartsPath + namePart + "\\",
                    "*.*", SearchOption.AllDirectories)
                .Where(f => f != null)
                .ToList();

            var arrFileParts = FileData.ToFileData(files, firmwareFilesPath + "P" + numPart + "\\", out sizePart)
                .ToList();
            var package = new TgzPackage(string.Empty);
            package.SetChmodFiles(chmods);

            foreach (var fileData in arrFileParts)
            {
                var relativePath = GetRelativePath(fileData.Name, firmwarePartsPath + namePart);
                package.AddFile(relativePath.Replace("\\", "/"), fileData.Content);
            }

            package.SavePackage(firmwarePartsPath + namePart + ".tar.gz", true);
            if (delFolder) Directory.Delete(firmwarePartsPath + namePart, true);
        }

        /// <summary>
        /// Compares segments case-insensitively after making the start path absolute and trimming
        /// its outer separators. Start "C:\fw" with "C:\fw\bin\lib" gives "bin\lib", and start
        /// "C:\fw\x" with "C:\fw\y" gives "..\y". Equal strings give "", and a differing first
        /// segment returns the destination unchanged.
        /// </summary>
        public static string GetRelativePath(string p_fullDestinationPath, string p_startPath)
        {
            if (p_fullDestinationPath == p_startPath)
                return string.Empty;

            var p_startPathParts = Path.GetFullPath(p_startPath).Trim(Path.DirectorySeparatorChar).Split(Path.DirectorySeparatorChar);
            var p_fullDestinationPathParts = p_fullDestinationPath.Split(Path.DirectorySeparatorChar);
            int same;
            for (same = 0; same < p_startPathParts.Length; same++)
            {
                if ((same >= p_fullDestinationPathParts.Length) ||
                    (p_startPathParts[same].Equals(p_fullDestinationPathParts[same], StringComparison.InvariantCultureIgnoreCase) == false))
                    break;
            }
            if (same == 0) return p_fullDestinationPath;
            var returnpath = new StringBuilder();
            for (var i = same; i < p_startPathParts.Length; i++)
            {
                returnpath.Append("..").Append(Path.DirectorySeparatorChar);
            }

            for (var i = same; i < p_fullDestinationPathParts.Length; i++)
            {
                returnpath.Append(p_fullDestinationPathParts[i]).Append(Path.DirectorySeparatorChar);
            }

            // Drops the trailing separator added by the loops.
            if (returnpath.Length > 0)
                returnpath.Length--;

            return returnpath.ToString();
        }

        /// <summary>
        /// The cursor advances before the read, so a part that comes back null is still used up;
        /// returns null after the last part or when there are no in-memory packages.
        /// </summary>
        public Byte[] GetPartBytes()
        {
            if (lastReadedPart >= countParts || lastReadedPart < 0)
                return null;

            lastReadedPart++;

            if (packages == null || packages.Count == 0)
                return null;
            try
            {
                var package = packages.ElementAt(lastReadedPart - 1);
                if (package == null)
                    return null;
                return package.GetPackageAsBytes(true);
            }
            catch (ArgumentNullException ex)
            {
                return null;
            }
            catch (ArgumentOutOfRangeException ex)
            {
                return null;
            }
        }

        public string GetCurrentPartName()
        {
            // "P0.tar.gz" before the first read.
            return "P" + lastReadedPart + ".tar.gz";
        }

        /// <summary>
        /// Reads P{n}.tar.gz for the next cursor value from the parts folder on disk, and returns
        /// an empty FileData once every part has been read.
        /// </summary>
        public FileData GetPart()
        {
            if (lastReadedPart >= countParts || lastReadedPart < 0)
                return new FileData();
            lastReadedPart++;
            var part = "P" + lastReadedPart + ".tar.gz";
            var fileName = firmwarePartsPath + "\\" + part;
            return new FileData
            {
                Name = fileName,
                CacheName = fileName,
                Content = File.ReadAllBytes(fileName)
            };
        }

        /// <summary>
        /// numPart is one-based and out-of-range values give -1. In-memory packages report
        /// GetFullSize in KB; otherwise the result is the archive file's KB plus the KB of
        /// non-directory entries in its inner tar, each rounded down, so 3500 bytes holding 10240
        /// gives 3 + 10 = 13.
        /// </summary>
        public long GetPartFullSizeKB(int numPart)
        {
            if (numPart > countParts || numPart <= 0)
                return -1;

            if (packages != null && packages.Count > 0)
            {
                try
                {
                    var package = packages.ElementAt(numPart - 1);
                    if (package == null)
                        return -1;
                    return package.GetFullSize() / 1024;
                }
                catch
                {
                    return -1;
                }
            }

            var part = "P" + numPart + ".tar.gz";
            var fileName = firmwarePartsPath + "\\" + part;

            var archiveSize = new FileInfo(fileName).Length / 1024;
            long archiveInnerSize = 0;
            try
            {
                using (FileStream stream = File.OpenRead(fileName))
                using (IArchive archive = ArchiveFactory.Open(stream, new ReaderOptions { LeaveStreamOpen = true }))
                {
                    if (archive != null 
                        && archive.Entries.IsNullOrEmpty() == false)
                        using (var readStream = archive.Entries.First().OpenEntryStream())
                        using (var readStreamAndClose = ReaderFactory.Open(readStream, new ReaderOptions { LeaveStreamOpen = true }))
                            while (readStreamAndClose.MoveToNextEntry())
                            {
                                var entry = readStreamAndClose.Entry;
                                if (!entry.IsDirectory)
                                    archiveInnerSize += entry.Size;
                            }
                }
                archiveInnerSize /= 1024;
            }
            catch
            {
                return -1;
            }

            return archiveSize + archiveInnerSize;
        }
    }
}
