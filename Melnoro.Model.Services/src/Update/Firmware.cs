/*
 * Loads a firmware update archive from disk, works out which layout it uses, measures its unpacked
 * size and, for multi-part Linux updates, checks that every listed part carries the expected
 * version. The constructor reads the whole file into Content. CheckFirmwareType then walks the tar
 * stream inside the archive's first entry to set the type, device and version. Only when a type is
 * found do the size pass and the version check run, in that order. The size pass copies into
 * _partsContent the part bytes named by update.ini, and CheckVersions then opens those copies.
 * Parsing problems are collected as text, prefixed according to _maybeFirmwareType.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Grid;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Strings.Properties;

// ReSharper disable CheckNamespace
namespace Melnoro.Model.Services.Update
// ReSharper restore CheckNamespace
{
    public class Firmware
    {
        /// <summary>
        /// Matched against the whole file path rather than the archive contents; a path such as
        /// "beta_1.2.12345.123456.tar.gz" is classed as New without being opened.
        /// </summary>
        private const string _alphaArchivePattern = @"(alpha|beta)_\d.\d.\d{5,}.\d{6,}.tar.gz";

        /// <summary>
        /// Entry name inside the tar whose presence, with UpdateFileName0 set in Main, marks a
        /// PartsLinux update.
        /// </summary>
        private const string _linuxUpdateInfoFilepath = "update.ini";

        private readonly string _firmwarePath;
        private readonly long   _firmwareSize;

        private Regex _alphaArchive;

        /// <summary>
        /// Both totals are summed over every tar entry by the size pass and reset to zero at its
        /// start.
        /// </summary>
        private long _unpackedSize;
        private int  _recordsCount;

        private readonly byte[] _content;
        private          string _version;

        /// <summary>
        /// Maps each part file name from update.ini to its n in UpdateFileName{n}; n picks which
        /// version file inside that part is checked, and a repeated name keeps the last n.
        /// </summary>
        private Dictionary<string, int>    _partsFileName;
        /// <summary>
        /// Bytes of each listed part, copied out of the tar during the size pass; created only for
        /// PartsLinux, so other types leave it null.
        /// </summary>
        private Dictionary<string, byte[]> _partsContent;

        private const string SectionMain = "Main";

        private const string FieldUpdateVersion           = "UpdateVersion";
        private const string FieldDevice                  = "Device";
        private const string FieldUpdateFileNameTemplate  = "UpdateFileName{0}";

        private const string ProblemFormat                = "{0}: {1}";

        /// <summary>
        /// _firmwareType is the final verdict and drops back to Undefined when validation fails,
        /// while _maybeFirmwareType keeps the layout the file appeared to have so MaybeType and
        /// problem prefixes can still name it.
        /// </summary>
        private FirmwareType _firmwareType;
        private FirmwareType _maybeFirmwareType;

        private UpdateDeviceType _updateDeviceType;

        private List<string> _firmwareProblems;
        
        /// <summary>
        /// Exceptions from FileInfo or File.ReadAllBytes reach the caller; later archive errors are
        /// turned into problems instead.
        /// </summary>
        public Firmware(string firmwarePath)
        {
            _firmwarePath = firmwarePath;
            _firmwareSize = new FileInfo(firmwarePath).Length;
            _content      = File.ReadAllBytes(firmwarePath);

            _firmwareType      = FirmwareType.Undefined;
            _maybeFirmwareType = FirmwareType.Undefined;
            _updateDeviceType  = UpdateDeviceType.Undefined;

            _alphaArchive      = new Regex(_alphaArchivePattern);
            _firmwareProblems  = new List<string>();

            // The order matters because type detection fills _version and _partsFileName, which
            // the size pass and the version check both read.
            CheckFirmwareType();
            if (_firmwareType != FirmwareType.Undefined)
            {
                CalcRequiredFreeSpaceAndCheckData();
                CheckVersions();
            }
        }

        public byte[] Content { get { return _content; } }
        public long UnpackedSize { get { return _unpackedSize; } }
        public int RecordsCount { get { return _recordsCount; } }
        public int CountParts
        {
            // Returns 0 unless both dictionaries are non-empty with equal counts; three names
            // listed but only two found in the tar gives 0.
            get { return _partsFileName.IsNullOrEmpty() || _partsContent.IsNullOrEmpty() || _partsFileName.Count != _partsContent.Count ? 0 : _partsFileName.Count; }
        }

        public IDictionary<string, byte[]> PartsContent { get { return _partsContent; } }
        public string Version { get { return _version; } }
        public FirmwareType Type { get { return _firmwareType; } }
        public FirmwareType MaybeType { get { return _maybeFirmwareType; } }
        /// <summary>
        /// True only when the file ended up unusable and at least one problem was recorded; a
        /// usable file with recorded problems reports false.
        /// </summary>
        public bool HasFirmwareProblems { get { return _firmwareType == FirmwareType.Undefined && _firmwareProblems.IsNullOrEmpty() == false; } }

        public UpdateDeviceType DeviceType { get { return _updateDeviceType; } }

        /// <summary>
        /// Unpacked entries plus the archive itself, plus a tenth: 900000 unpacked and 100000
        /// archive bytes give 1100000.
        /// </summary>
        public long RequiredFreeSpace{ get { return (long)((UnpackedSize + _firmwareSize) * 1.1); } } // +10%

        public IEnumerable<string> Problems { get { return _firmwareProblems; } }

        /// <summary>
        /// Runs only for PartsLinux. It copies the type into _maybeFirmwareType so later problems
        /// get the matching prefix, then marks the firmware Undefined when no parts were captured
        /// or at the first part whose version file disagrees, stopping there.
        /// </summary>
        void CheckVersions()
        {
            if (_firmwareType != FirmwareType.PartsLinux)
                return;

            _maybeFirmwareType = _firmwareType;
            
            if (_partsContent.IsNullOrEmpty() || _partsFileName.IsNullOrEmpty())
            {
                _firmwareType = FirmwareType.Undefined;
                AddProblem("Не обнаружены компоненты для обновления");
            }

            foreach (var item in _partsFileName)
            {
                if (ValidVersionFile(item.Key, item.Value) == false)
                {
                    _firmwareType = FirmwareType.Undefined;
                    AddProblem(string.Format("Обнаружено несовпадение версии прошивки {0} c файлом {1}", _version, item.Key));
                    break;
                }
            }
        }

        /// <summary>
        /// Part index 0 maps to version.txt and index n to version{n}.txt, e.g. index 2 gives
        /// /KPR/UPDATE/version2.txt; a leading "./" or slashes are ignored on both sides of the match.
        /// </summary>
        bool ValidVersionFile(string updateFileName, int idxUpdateFile)
        {
            var suffixFileName = idxUpdateFile == 0 ? string.Empty : idxUpdateFile.ToString();

            var requiredPath   = string.Format("/KPR/UPDATE/version{0}.txt", suffixFileName);

            var result = false;
            byte[] updateContent;
            // A listed part that was never captured during the size pass fails here without adding
            // a problem.
            if (_partsContent.TryGetValue(updateFileName, out updateContent) == false)
                return result;

            try
            {
                // Each part is itself an archive whose first entry is a tar stream, the same
                // two-level layout as the outer file; the search stops at the first entry whose
                // path matches and whose first line equals _version.
                if (updateContent != null)
                    using (var firstMemory = new MemoryStream(updateContent))
                    using (var firstArchive = SharpCompress.Archives.ArchiveFactory.Open(firstMemory, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
                        if ((firstArchive != null) && firstArchive.Entries.IsNullOrEmpty() == false)
                            using (var firstStream = firstArchive.Entries.First().OpenEntryStream())
                                using (var firstUpdater = SharpCompress.Readers.ReaderFactory.Open(firstStream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
                                    while (firstUpdater.MoveToNextEntry())
                                        if (firstUpdater.Entry.Key.Trim().TrimStart('.').TrimStart('/') == requiredPath.TrimStart('/') && ValidVersion(firstUpdater))
                                        {
                                            result = true;
                                            break;
                                        }
            }
            catch (Exception ex)
            {
                // A part that cannot be opened is recorded as a problem and counts as a mismatch.
                AddProblem(ex.Message);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Copies the reader's current entry into memory and compares its first line, stripped of
        /// CR and LF, with _version exactly; if reading fails, the problem is recorded and the
        /// empty string is compared instead.
        /// </summary>
        bool ValidVersion(SharpCompress.Readers.IReader readerItem)
        {
            var memStream = new MemoryStream();
            readerItem.WriteEntryTo(memStream);
            var firmVersion = string.Empty;

            try
            {
                memStream.Seek(0, SeekOrigin.Begin);
                firmVersion = new StreamReader(memStream).ReadLine().Trim(new [] { '\n', '\r' });
            }
            catch (Exception ex)
            {
                AddProblem(ex.Message);
            }

            return _version == firmVersion;
        }

        /// <summary>
        /// Per-entry step of the size pass: counts the entry and adds its declared size, and for
        /// PartsLinux also keeps the bytes of an entry whose normalised key is a listed part. A
        /// PartsLinux file with no part list skips every entry, so both totals stay 0.
        /// </summary>
        void CalcRequiredFreeSpaceAndCheckData(SharpCompress.Readers.IReader readerItem)
        {
            if ((readerItem == null) || (readerItem.Entry == null) || (this._firmwareType == FirmwareType.PartsLinux && this._partsFileName.IsNullOrEmpty())) 
                return;

            var entryItem = readerItem.Entry;

            _recordsCount++;
            _unpackedSize += entryItem.Size;

            if (_firmwareType == FirmwareType.PartsLinux)
            {
                // Leading dots, then slashes, are removed so tar keys match update.ini names, e.g.
                // "./a.tgz" becomes "a.tgz".
                var key = entryItem.Key?.Trim().TrimStart('.').TrimStart('/');
                if (!string.IsNullOrWhiteSpace(key) && _partsFileName.ContainsKey(key))
                {
                    var memStream = new MemoryStream();
                    readerItem.WriteEntryTo(memStream);

                    this._partsContent[key] = memStream.ToArray();
                }
            }
        }

        /// <summary>
        /// Opens the outer archive, treats its first entry as a tar stream and hands each inner
        /// entry to the overload above; on an exception the problem is recorded and the totals keep
        /// whatever was summed before it.
        /// </summary>
        void CalcRequiredFreeSpaceAndCheckData()
        {
            _unpackedSize = 0;
            _recordsCount = 0;
            
            if (_firmwareType == FirmwareType.PartsLinux)
            {
                // A new dictionary on each pass, so no bytes from an earlier pass remain.
                _partsContent = new Dictionary<string, byte[]>();
            }

            try
            {
                using (var firstArchive = SharpCompress.Archives.ArchiveFactory.Open(_firmwarePath))
                    if ((firstArchive != null) && firstArchive.Entries.IsNullOrEmpty() == false)
                        using (var firstStream = firstArchive.Entries.First().OpenEntryStream())
                            using (var firstUpdater = SharpCompress.Readers.ReaderFactory.Open(firstStream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
                                while (firstUpdater.MoveToNextEntry())
                                    CalcRequiredFreeSpaceAndCheckData(firstUpdater);
            }
            catch (Exception ex)
            {
                AddProblem(ex.Message);
            }

        }

        /// <summary>
        /// Classifies one tar entry by its normalised path: "NS" means New and sets the shared
        /// startsWithNS flag, "ver" supplies a version, update.ini supplies device and version, and
        /// paths containing TM/auth or TM/msgdt mean Old or New only while no NS entry has been
        /// seen. Returns true when the entry told something; "ver" returns true even if its line is
        /// blank.
        /// </summary>
        bool SomeMetricLoadedFrom(SharpCompress.Readers.IReader readerItem, out FirmwareType firmwareType, out UpdateDeviceType updateDeviceType, out string firmwareVersion, ref bool startsWithNS)
        {
            firmwareType      = FirmwareType.Undefined;
            updateDeviceType  = UpdateDeviceType.Undefined;
            firmwareVersion   = string.Empty;

            var entryItem = readerItem.Entry;
            // Dots are trimmed before slashes, so "./ver" becomes "ver" while "/./ver" becomes
            // "./ver".
            var fileName = !string.IsNullOrWhiteSpace(entryItem?.Key) ? entryItem.Key.TrimStart('.').TrimStart('/') : string.Empty;

            if (fileName == "NS")
            {
                startsWithNS = true;
                firmwareType = FirmwareType.New;
                return true;
            }

            if (fileName == "ver")
            {
                ReadVerFile(readerItem, ref firmwareVersion);
                return true;
            }

            if (fileName == _linuxUpdateInfoFilepath && ReadVerLinuxFile(readerItem, ref updateDeviceType, ref firmwareVersion))
            {
                firmwareType = FirmwareType.PartsLinux;
                return true;
            }

            // The flag only blocks entries after NS; a TM/auth seen earlier has already set Old,
            // and the later NS overrides it because the caller keeps the last type it is given.
            if (fileName.Contains("TM/auth") && !startsWithNS)
            {
                firmwareType = FirmwareType.Old;
                return true;
            }

            if (fileName.Contains("TM/msgdt") && !startsWithNS)
            {
                firmwareType = FirmwareType.New;
                return true;
            }

            // Reached only when no rule matched; the outs still hold their defaults, so this
            // yields false.
            return firmwareType != FirmwareType.Undefined || updateDeviceType != UpdateDeviceType.Undefined || !string.IsNullOrWhiteSpace(firmwareVersion);
        }

        /// <summary>
        /// Later matches overwrite earlier ones, so the last recognised type, device and version in
        /// the stream win. An exception resets both types to Undefined and adds a generic problem,
        /// but keeps any _version or _updateDeviceType already set.
        /// </summary>
        void CheckFirmwareType()
        {
            if (_alphaArchive.IsMatch(_firmwarePath))
            {
                _firmwareType = FirmwareType.New;
                return;
            }

            var startsWithNS = false;

            try
            {
                using (var firstArchive = SharpCompress.Archives.ArchiveFactory.Open(_firmwarePath))
                    if ((firstArchive != null) && firstArchive.Entries.IsNullOrEmpty() == false)
                        using (var firstStream = firstArchive.Entries.First()?.OpenEntryStream())
                            using (var firstUpdater = SharpCompress.Readers.ReaderFactory.Open(firstStream, new SharpCompress.Readers.ReaderOptions { LeaveStreamOpen = true }))
                                while (firstUpdater.MoveToNextEntry())
                                {
                                    FirmwareType firmWareType;
                                    UpdateDeviceType updateDeviceType;
                                    string firmwareVersion;

                                    if (SomeMetricLoadedFrom(firstUpdater, out firmWareType, out updateDeviceType, out firmwareVersion, ref startsWithNS))
                                    {
                                        if (firmWareType != FirmwareType.Undefined)
                                            _firmwareType = firmWareType;

                                        if (updateDeviceType != UpdateDeviceType.Undefined)
                                            _updateDeviceType = updateDeviceType;

                                        if (string.IsNullOrWhiteSpace(firmwareVersion) == false)
                                            _version = firmwareVersion;
                                    }
                                }
            }
            catch (Exception)
            {
                _firmwareType = FirmwareType.Undefined;
                _maybeFirmwareType = FirmwareType.Undefined;
                AddProblem("Не удалось распознать тип файла обновления");
            }
        }

        /// <summary>
        /// The first line with CR and LF stripped; an empty entry makes ReadLine return null, so
        /// Trim throws, and CheckFirmwareType records that as an unrecognised file.
        /// </summary>
        void ReadVerFile(SharpCompress.Readers.IReader tarArchive, ref string firmwareVersion)
        {
            var memStream = new MemoryStream();
            tarArchive.WriteEntryTo(memStream);
            memStream.Seek(0, SeekOrigin.Begin);
            firmwareVersion = new StreamReader(memStream).ReadLine().Trim(new[] { '\n', '\r' });
        }

        /// <summary>
        /// Parses update.ini from memory and needs UpdateFileName0, UpdateVersion and a recognised
        /// Device in Main. Names are then read as UpdateFileName0, 1, 2 and so on up to the first
        /// blank, so keys 0, 1 and 3 keep only 0 and 1. The ref values are written only on success.
        /// </summary>
        bool ReadVerLinuxFile(SharpCompress.Readers.IReader tarArchive, ref UpdateDeviceType updateDeviceType, ref string firmwareVersion)
        {
            var memStream = new MemoryStream();
            tarArchive.WriteEntryTo(memStream);
            memStream.Seek(0, SeekOrigin.Begin);

            var updaterInfo = new StreamReader(memStream).ReadToEnd();
            var updateIni   = new IniWrapper(IniWrapper.TypeSort.None);
            updateIni.LoadFromMemory(updaterInfo);

            var countUpdateItem = 0;
            var nextUpdateItem = updateIni.ReadValue(SectionMain, string.Format(FieldUpdateFileNameTemplate, countUpdateItem), String.Empty);
            if (String.IsNullOrWhiteSpace(nextUpdateItem))
                return false;
            
            // Set before the remaining checks so that their problems already carry the
            // Linux-format prefix.
            _maybeFirmwareType = FirmwareType.PartsLinux;
            var firmVersion = updateIni.ReadValue(SectionMain, FieldUpdateVersion, String.Empty);
            if (String.IsNullOrEmpty(firmVersion))
            {
                AddProblem("Не удалось идентифицировать версию прошивки");
                return false;
            }

            var updDeviceType = UpdateDeviceTypeExtension.GetType(updateIni.ReadValue(SectionMain, FieldDevice, String.Empty));
            if (updDeviceType == UpdateDeviceType.Undefined)
            {
                AddProblem("Не удалось идентифицировать тип устройства, для которого предназначена прошивка");
                return false;
            }

            _partsFileName = new Dictionary<string, int>();
            while (String.IsNullOrWhiteSpace(nextUpdateItem) == false)
            {
                _partsFileName[nextUpdateItem] = countUpdateItem;
                
                countUpdateItem++;
                nextUpdateItem = updateIni.ReadValue(SectionMain, string.Format(FieldUpdateFileNameTemplate, countUpdateItem), String.Empty);

                if (String.IsNullOrWhiteSpace(nextUpdateItem))
                    break;
            }

            if (String.IsNullOrWhiteSpace(firmVersion) || _partsFileName.IsNullOrEmpty())
                return false;

            firmwareVersion   = firmVersion;
            updateDeviceType  = updDeviceType;

            return true;
        }


        /// <summary>
        /// Produces "prefix: message" using the resource that matches _maybeFirmwareType; while
        /// that is Undefined the message is stored unprefixed.
        /// </summary>
        void AddProblem(string problem)
        {
            var formatField = string.Empty;
            switch (_maybeFirmwareType)
            {
                case FirmwareType.Old      : { formatField = Resources.FirmwareStructV0 ; break; }
                case FirmwareType.New      : { formatField = Resources.FirmwareStructV14; break; }
                case FirmwareType.PartsLinux: { formatField = Resources.FirmwareStructV15; break; }
            }

            var resultProblem = string.IsNullOrWhiteSpace(formatField) ? problem : string.Format(ProblemFormat, formatField, problem);
            _firmwareProblems.Add(resultProblem);
        }
    }
}
