/*
 * Packs a device backup into a zip archive and later restores it, guarding the restore with a
 * SHA-256 checksum and a device-type check. CreateArchive adds the JSON-serialized file rules, the
 * device detection text and the file contents (sorted by Filename) as entries, and copies each of
 * them into one in-memory stream whose hash becomes the checksum entry. ReadBackupArchive reads
 * the same entries in the same order into its own stream and compares the hashes, so the two
 * methods must keep that order in step. It also parses the detection text of the backup and of the
 * current device to decide whether the restore is allowed and whether device-specific files must
 * be left out.
 */
namespace Melnoro.Model.Services.Backup
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization.Json;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;
    using SharpCompress.Archives.Zip;
    using SharpCompress.Common;
    using SharpCompress.Common.Zip;
    using SharpCompress.Compressors.Deflate;

    /// <summary>
    /// Запись и считывание архива резервной копии.
    /// </summary>
    public class BackupArchiveReaderWriter
    {
        /// <summary>
        /// Имя файла описывающего копируемые файлы.
        /// </summary>
        private const string FilenameFilesRules = "FilesRules.conf";

        /// <summary>
        /// Имя файла контрольной суммы.
        /// </summary>
        private const string ChecksumFileName = "Checksum.sha256";

        /// <summary>
        /// Имя файла-описания устройства.
        /// </summary>
        private const string DetectResultFileName = "DetectControllerResult.txt";

        /// <summary>
        /// Регулярное выражения, определяющее расширенную информацию устройства.
        /// </summary>
        private const string RegExDetectTypeDeviceExt = "([^=]*)=(\\d+)";

        /// <summary>
        /// Регулярное выражения, определяющее имя устройства.
        /// </summary>
        private const string RegExDetectTypeDevice = "\"(.*)\"";

        /// <summary>
        /// Создание архива резервной копии.
        /// </summary>
        /// <param name="backupArchiveStream">Поток архива создаваемого на выходе.</param>
        /// <param name="backupFilesDefinitions">Правила обработка файлов при создании резервной копии.</param>
        /// <param name="detectResultOutput">Детектирование устройства при создании резервной копии.</param>
        /// <param name="progress">Ход создания архива.</param>
        /// <exception cref="ArgumentNullException">Если backupArchiveStream - null.</exception>
        /// <exception cref="ArgumentNullException">Если backupFilesDefinitions - null.</exception>
        /// <exception cref="ArgumentNullException">Если detectResultOutput - null или пустая строка.</exception>
        public static void CreateArchive(Stream backupArchiveStream, BackupFilesDefinitions backupFilesDefinitions, string detectResultOutput, Action<double> progress)
        {
            if (backupArchiveStream == null)
            {
                throw new ArgumentNullException("backupArchiveStream");
            }

            if (backupFilesDefinitions == null)
            {
                throw new ArgumentNullException("backupFilesDefinitions");
            }

            if (detectResultOutput == null || string.IsNullOrWhiteSpace(detectResultOutput))
            {
                throw new ArgumentNullException("detectResultOutput");
            }

            // Every file in the rules reports the same share, and the shares add up to 0.33 in
            // total. For example, 3 files report 0.11 each. An empty BackupFilesInfos array
            // divides by zero, which for doubles gives Infinity, but the loop then makes no calls.
            double sizeProgress = 0.33 / backupFilesDefinitions.BackupFilesInfos.Length;

            // формируем архив в памяти
            using (var archive = ZipArchive.Create())
            {
                // контрольная сумма
                using (var checksumStream = new MemoryStream())
                {
                    // сохраняем описание с правилами копируемых файлов
                    Stream rulesStream = SerializeJSON(backupFilesDefinitions);
                    // The rules entry must be hashed first because ReadBackupArchive feeds the
                    // checksum stream in the same order: rules, detection text, then files sorted
                    // by Filename.
                    SaveEntry(archive, FilenameFilesRules, rulesStream, checksumStream);

                    // сохраняем описание с информацией о текущем устройстве.
                    if (detectResultOutput != null)
                    {
                        var detectStream = new MemoryStream(Encoding.UTF8.GetBytes(detectResultOutput));
                        SaveEntry(archive, DetectResultFileName, detectStream, checksumStream);
                    }

                    // добавление файлов в zip архив
                    foreach (BackupFileInfo infoItem in backupFilesDefinitions.BackupFilesInfos.OrderBy(bfi => bfi.Filename).ToArray())
                    {
                        // Files with null content get no entry and add nothing to the checksum,
                        // although they stay listed in the serialized rules.
                        if (infoItem.FileContent != null)
                        {
                            var fileEntryStream = new MemoryStream(infoItem.FileContent);
                            SaveEntry(archive, infoItem.Filename, fileEntryStream, checksumStream);
                        }

                        // Progress is reported for every rule, including those with no content, so
                        // the 0.33 total is always reached.
                        if (progress != null)
                        {
                            progress(sizeProgress);
                        }
                    }

                    // сохранение контрольной суммы в zip архив
                    checksumStream.Seek(0, SeekOrigin.Begin);
                    // checksumStream was just rewound, so the hash covers every byte fed into it
                    // by the SaveEntry calls above.
                    var checksumEntryStream = new MemoryStream(CalculateChecksum(checksumStream));
                    // A null checksum stream keeps the checksum entry out of its own hash.
                    SaveEntry(archive, ChecksumFileName, checksumEntryStream, null);
                }

                // The entry streams added above are not disposed before this point because the
                // archive only writes their data here.
                archive.SaveTo(backupArchiveStream, new SharpCompress.Writers.Zip.ZipWriterOptions(CompressionType.LZMA) { DeflateCompressionLevel = CompressionLevel.Level9 });
            }
        }

        /// <summary>
        /// Чтение файла резервной копии.
        /// </summary>
        /// <param name="backupFileStream">Поток файла резервной копии.</param>
        /// <param name="backupFileName">Имя файла резервной копии.</param>
        /// <param name="detectDeviceInfo">Текущий результат детектирования устройства.</param>
        /// <param name="directories">Директории присутствующие в файле бэкапа. Не содержит корневую директорию.</param>
        /// <returns>Правила обработки файлов при создании резервной копии.</returns>
        /// <exception cref="ArgumentNullException">Если backupFileStream - null.</exception>
        /// <exception cref="ArgumentNullException">Если backupFileName - null или пустая строка.</exception>
        /// <exception cref="FileNotFoundException">Если бэкап не содержит правил обработки файлов или файлов бэкапа.</exception>
        /// <exception cref="FileLoadException">Если не корректные данные по устройству Детектора.</exception>
        /// <exception cref="InvalidDataException">Если отличаются типы устройств из бэкапа и текущий.</exception>
        public static BackupFilesDefinitions ReadBackupArchive(Stream backupFileStream, string backupFileName, string detectDeviceInfo, out ICollection<string> directories)
        {
            if (backupFileStream == null)
            {
                throw new ArgumentNullException("backupFileStream");
            }

            if (backupFileName == null || string.IsNullOrWhiteSpace(backupFileName))
            {
                throw new ArgumentNullException("backupFileName");
            }

            // The set is handed out through the out parameter at once and then filled in place, so
            // the caller sees the same instance that the loop below adds to.
            var directoriesHash = new HashSet<string>();
            directories = directoriesHash;
            BackupFilesDefinitions backupFilesDefinitions = null;
            using (var archive = ZipArchive.Open(backupFileStream))
            {
                // Collects the bytes of the rules, detection and file entries in the order
                // CreateArchive wrote them, so their hash can be compared with the stored
                // checksum.
                using (var checksumStream = new MemoryStream())
                {
                    // считываем описание с правилами копируемых файлов
                    var rulesEntry = archive.Entries.FirstOrDefault(e => e.Key == FilenameFilesRules);
                    // Lookups compare the entry key exactly and use the first match, so a key that
                    // differs only in case or slashes is not found.
                    if (rulesEntry == null)
                    {
                        throw new FileNotFoundException("Не найден файл=" + FilenameFilesRules + " в архиве=" + backupFileName, FilenameFilesRules);
                    }

                    using (Stream stream = rulesEntry.OpenEntryStream())
                    {
                        using (MemoryStream rulesStream = ReadEntryStream(stream, FilenameFilesRules, checksumStream))
                        {
                            backupFilesDefinitions = DeserializeJSON(rulesStream);
                        }
                    }

                    // считываем описание с информацией о устройства.
                    var detectEntry = archive.Entries.FirstOrDefault(e => e.Key == DetectResultFileName);
                    if (detectEntry == null)
                    {
                        throw new FileNotFoundException("Не найден файл=" + DetectResultFileName + " в архиве=" + backupFileName, FilenameFilesRules);
                    }

                    // These defaults stay if the detection entry has no DETECT line or no Board:
                    // line, and the check below then rejects the archive.
                    var deviceName = string.Empty;
                    var extendedDeviceInfo = new Dictionary<string, int>();
                    var detectArchiveInfo = string.Empty;
                    using (Stream stream = detectEntry.OpenEntryStream())
                    {
                        byte[] data = ReadEntry(stream, DetectResultFileName, checksumStream);
                        detectArchiveInfo = Encoding.UTF8.GetString(data);
                        deviceName = GetDeviceNameFromDetectInfo(detectArchiveInfo);
                        extendedDeviceInfo = GetExtendedDeviceInfoFromDetectInfo(detectArchiveInfo);
                    }

                    // An empty rules list, or a detection text without a device name or without
                    // Board: attributes, counts as a broken archive rather than a device mismatch.
                    if (backupFilesDefinitions == null || backupFilesDefinitions.BackupFilesInfos.Length == 0 ||
                        string.IsNullOrEmpty(deviceName) || extendedDeviceInfo.Count == 0)
                    {
                        throw new FileLoadException("Сбой при загрузке атрибутов файлов", FilenameFilesRules);
                    }

                    // проверяем что устройство бэкапа соответствует устройству на котором работает ТМ
                    var detectName = GetDeviceNameFromDetectInfo(detectDeviceInfo);
                    // The current device's info is parsed by the same helpers as the archived one,
                    // so both sides follow the same line format.
                    var detectExtendedInfo = GetExtendedDeviceInfoFromDetectInfo(detectDeviceInfo);

                    // Only checks that each current attribute exists in the archive with the same
                    // value. Extra archived attributes are caught by the count comparison further
                    // down. For example, current {cpu=2} against archived {cpu=2, ram=512} passes
                    // here but differs in count.
                    var atributesEquals = true;
                    foreach (var pair in detectExtendedInfo)
                    {
                        int value;
                        if ((!extendedDeviceInfo.TryGetValue(pair.Key, out value)) || pair.Value != value)
                        {
                            atributesEquals = false;
                            break;
                        }
                    }

                    // Compatibility works in one direction only: a backup from MP-04.00 may be
                    // restored onto MP-04.02, but not the other way round.
                    var compatibilityDevice = DeviceCompatibility(deviceName, detectName);
                    // Names that are equal, or that are compatible, pass. An empty current name
                    // always fails, because no current device could be identified.
                    if (string.IsNullOrEmpty(detectName) || string.IsNullOrEmpty(deviceName) || !((detectName == deviceName) || compatibilityDevice))
                    {
                        throw new InvalidDataException(
                            "Не соответствие типа устройства:\n" +
                            " 1) Идентификация текущего устройства: \n" + detectDeviceInfo +
                            " 2) Идентификация устройства из архива: \n" + detectArchiveInfo);
                    }

                    // Sorting by Filename gives the same order CreateArchive used, so the checksum
                    // bytes line up.
                    BackupFileInfo[] backupFileInfos = backupFilesDefinitions.BackupFilesInfos.OrderBy(bfi => bfi.Filename).ToArray();
                    for (var i = 0; i < backupFileInfos.Length; i++)
                    {
                        BackupFileInfo fileinfo = backupFileInfos[i];
                        // GetDirectoryName may return backslashes, so they are turned into
                        // slashes. For example, "/TM/app.ini" gives "/TM", and a top-level file
                        // gives "/", which is removed at the end.
                        directoriesHash.Add(Path.GetDirectoryName(fileinfo.Filename).Replace('\\', '/'));
                        // The entry key is compared with the filename trimmed of slashes at both
                        // ends. For example, "/TM/app.ini" is looked up as "TM/app.ini".
                        var entry = archive.Entries.FirstOrDefault(e => e.Key == fileinfo.Filename.Trim(new[] { '/' }));
                        if (entry == null)
                        {
                            throw new FileNotFoundException(
                                "Не найден файл=" + fileinfo.Filename + " в архиве=" + backupFileName,
                                fileinfo.Filename);
                        }

                        // считываем бинарные данные файла из архива во внутреннее описание правил резервного копирования
                        using (Stream stream = entry.OpenEntryStream())
                        {
                            // The content is written into the BackupFileInfo objects shared with
                            // backupFilesDefinitions, so the returned rules carry the file data.
                            fileinfo.FileContent = ReadEntry(stream, fileinfo.Filename, checksumStream);
                        }
                    }

                    // проверка контрольной суммы
                    var checksumEntry = archive.Entries.FirstOrDefault(e => e.Key == ChecksumFileName);
                    // The checksum is checked only after every entry has been read, so a mismatch
                    // is reported even when all the files were found.
                    if (checksumEntry != null)
                    {
                        checksumStream.Seek(0, SeekOrigin.Begin);
                        var checksum = CalculateChecksum(checksumStream);

                        using (Stream stream = checksumEntry.OpenEntryStream())
                        {
                            // The stored hash is read whole in one call and compared byte for byte
                            // with the recomputed 32-byte SHA-256 value.
                            var readChecksum = new byte[stream.Length];
                            stream.Read(readChecksum, 0, (int)stream.Length);

                            if (!readChecksum.SequenceEqual(checksum))
                            {
                                throw new InvalidDataException("Не совпадает контрольная сумма файла бэкапа");
                            }
                        }
                    }
                    else
                    {
                        throw new FileNotFoundException("Не найдена контрольная сумма файла бэкапа", ChecksumFileName);
                    }

                    // When the attributes differ or only compatibility let the device pass, system
                    // files under /etc/ and /TM/hardware.ini are dropped from the result, so the
                    // restore does not copy hardware-specific settings. Their content was still
                    // read and checksummed above. Both backslash and slash paths are matched.
                    if ((extendedDeviceInfo.Count != detectExtendedInfo.Count || !atributesEquals) || compatibilityDevice)
                    {
                        backupFilesDefinitions.BackupFilesInfos = backupFilesDefinitions.BackupFilesInfos
                            .Where(fi => !fi.Filename.Replace('\\', '/').StartsWith("/etc/") && fi.Filename.Replace('\\', '/') != "/TM/hardware.ini")
                            .ToArray();
                    }
                }
            }

            // The root directory is removed here because the directories contract excludes it.
            directoriesHash.Remove("/");
            return backupFilesDefinitions;
        }

        /// <summary>
        /// Returns true only for the exact pair of backup device MP-04.00 and current device
        /// MP-04.02. Any other pair, including equal names, returns false, and equal names are
        /// handled by the caller.
        /// </summary>
        private static bool DeviceCompatibility(string fromDeviceName, string toDeviceName)
        {
            if (fromDeviceName == "MP-04.00")
            {
                if (toDeviceName == "MP-04.02")
                {
                    return true;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Сохранение файла в архив.
        /// </summary>
        /// <param name="archive">Архив в который сохраняем файл.</param>
        /// <param name="entryName">Имя файла который сохраняем в архив.</param>
        /// <param name="entryStream">Бинарные данные файла.</param>
        /// <param name="checksumStream">Поток для расчета контрольной суммы.</param>
        private static void SaveEntry(ZipArchive archive, string entryName, Stream entryStream, Stream checksumStream)
        {
            // Rewinding first makes the copy independent of where the caller left the stream. For
            // example, SerializeJSON returns its stream positioned at the end.
            if (checksumStream != null)
            {
                entryStream.Seek(0, SeekOrigin.Begin);
                entryStream.CopyTo(checksumStream);
                entryStream.Seek(0, SeekOrigin.Begin);
            }

            // Rewinding after the copy lets the archive read the data from the start again.
            archive.AddEntry(entryName, entryStream);
        }

        /// <summary>
        /// Чтение данных из потока и контрольная сумма файла.
        /// </summary>
        /// <param name="entryStream">Поток с данными файла.</param>
        /// <param name="fileEntryName">Имя файла.</param>
        /// <param name="checksumStream">Поток для расчета контрольной суммы.</param>
        /// <returns>Поток с данными файла.</returns>
        private static MemoryStream ReadEntryStream(Stream entryStream, string fileEntryName, Stream checksumStream)
        {
            try
            {
                var rulesStream = new MemoryStream();
                // An empty entry leaves the checksum untouched, which matches CreateArchive, where
                // empty content adds no bytes either.
                if (entryStream.Length > 0)
                {
                    entryStream.CopyTo(rulesStream);
                    rulesStream.Seek(0, SeekOrigin.Begin);
                    rulesStream.CopyTo(checksumStream);
                    rulesStream.Seek(0, SeekOrigin.Begin);
                }

                return rulesStream;
            }
            catch (Exception e)
            {
                // Any read or copy failure is wrapped in FileLoadException with the entry name, so
                // callers see which entry failed. The caller disposes the returned stream.
                throw new FileLoadException("Сбой при обработке файла='" + fileEntryName + "'", e);
            }
        }

        /// <summary>
        /// Чтение данных из потока и контрольная сумма файла.
        /// </summary>
        /// <param name="entryStream">Поток с данными файла.</param>
        /// <param name="fileEntryName">Имя файла.</param>
        /// <param name="checksumStream">Поток для расчета контрольной суммы.</param>
        /// <returns>Бинарное представление файла.</returns>
        private static byte[] ReadEntry(Stream entryStream, string fileEntryName, Stream checksumStream)
        {
            // The buffer size comes from the entry's reported Length and is filled from the
            // buffered copy, which also feeds the checksum.
            var entryData = new byte[entryStream.Length];
            using (var fileStream = ReadEntryStream(entryStream, fileEntryName, checksumStream))
            {
                fileStream.Read(entryData, 0, (int)fileStream.Length);
            }

            return entryData;
        }

        /// <summary>
        /// Расчет контрольной суммы по SHA-256.
        /// </summary>
        /// <param name="stream">Поток по которому считаем контрольную сумму.</param>
        /// <returns>Бинарное представление контрольной суммы.</returns>
        private static byte[] CalculateChecksum(Stream stream)
        {
            // Hashes from the stream's current position to its end, so callers rewind before
            // calling.
            using (SHA256 shaHasher = SHA256.Create())
            {
                return shaHasher.ComputeHash(stream);
            }
        }

        /// <summary>
        /// Сериализация информации о файлах в JSON формат.
        /// </summary>
        /// <param name="backupFileInfo">Информация о файлах.</param>
        /// <returns>Бинарное представление данных в формате JSON.</returns>
        private static Stream SerializeJSON(BackupFilesDefinitions backupFileInfo)
        {
            DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(typeof(BackupFilesDefinitions));
            // The stream is returned unrewound and not disposed. SaveEntry rewinds it, and the
            // archive keeps it until it is saved.
            var ms = new MemoryStream();
            jsonSer.WriteObject(ms, backupFileInfo);
            return ms;
        }

        /// <summary>
        /// Десериализация информации о файлах из JSON.
        /// </summary>
        /// <param name="jsonData">Информация о файлах в формате JSON.</param>
        /// <returns>Информация о файлах.</returns>
        private static BackupFilesDefinitions DeserializeJSON(Stream jsonData)
        {
            var deserializer = new DataContractJsonSerializer(typeof(BackupFilesDefinitions));
            var backupFilesDefinitions = (BackupFilesDefinitions)deserializer.ReadObject(jsonData);
            return backupFilesDefinitions;
        }

        /// <summary>
        /// Получение расширенной информации устройства для строки.
        /// </summary>
        /// <param name="lineInfo">Расширенная информация.</param>
        /// <returns>Список атрибутов устройства.</returns>
        private static Dictionary<string, int> GetExtendedDeviceInfoFromLineDetectInfo(string lineInfo)
        {
            // Builds a name-to-number map from one option group. A name that appears twice makes
            // Dictionary.Add throw ArgumentException.
            var extendedDeviceCollection = new Dictionary<string, int>();
            var extendedRegex = new Regex(RegExDetectTypeDeviceExt);
            // Splits on single spaces. Tokens with no "name=digits" form, and empty tokens from
            // repeated spaces, are skipped.
            string[] splitStr = lineInfo.Trim().Split(' ');
            foreach (var str in splitStr)
            {
                var match = extendedRegex.Match(str);
                // The pattern is not anchored, so "ram=512MB" still gives ram=512.
                if (match.Success && match.Groups.Count >= 3)
                {
                    string name = match.Groups[1].ToString();
                    int value;
                    // Values that do not fit in an int fail TryParse and are dropped without
                    // error.
                    if (int.TryParse(match.Groups[2].ToString(), out value))
                    {
                        extendedDeviceCollection.Add(name, value);
                    }
                }
            }

            return extendedDeviceCollection;
        }

        /// <summary>
        /// Получение расширенной информации о устройства из информации о детектирования.
        /// </summary>
        /// <param name="info">Информация от подпрограммы детектирования устройства</param>
        /// <returns>Коллекция описывающая расширенную информацию устройства</returns>
        private static Dictionary<string, int> GetExtendedDeviceInfoFromDetectInfo(string info)
        {
            var extendedDeviceSet = new Dictionary<string, int>();
            // Lines are split on '\n' only. A trailing '\r' is removed later by Trim.
            var splitLines = info.Split('\n');

            bool findboard = false;
            foreach (var line in splitLines)
            {
                // Only the first line after the first "Board:" line is parsed, and its
                // '|'-separated groups are merged. For example, "cpu=2 ram=512|eth=1" gives
                // {cpu:2, ram:512, eth:1}. A name repeated across groups makes Add throw.
                if (findboard)
                {
                    var splitOption = line.Trim().Split('|');
                    foreach (string option in splitOption)
                    {
                        var collectOption = GetExtendedDeviceInfoFromLineDetectInfo(option);
                        foreach (var optionPair in collectOption)
                        {
                            extendedDeviceSet.Add(optionPair.Key, optionPair.Value);
                        }
                    }

                    // Parsing stops after that one line, so later lines never add attributes.
                    break;
                }

                // The check comes after the findboard branch, so the "Board:" line itself is not
                // parsed for attributes.
                if (line.Contains("Board:"))
                {
                    findboard = true;
                }
            }

            return extendedDeviceSet;
        }

        /// <summary>
        /// Получение имени устройства из информации о детектирования.
        /// </summary>
        /// <param name="info">Информация от подпрограммы детектирования устройства</param>
        /// <returns>Имя устройства.</returns>
        private static string GetDeviceNameFromDetectInfo(string info)
        {
            var deviceName = string.Empty;
            // Only the line right after the first line containing "DETECT" is examined for the
            // name.
            var splitLines = info.Split('\n');
            var regexName = new Regex(RegExDetectTypeDevice);
            bool findDetect = false;
            foreach (var line in splitLines)
            {
                if (findDetect)
                {
                    // The quantifier is greedy, so the name runs from the first to the last double
                    // quote on the line. For example, "\"MP-04.02\"" gives MP-04.02.
                    var matchName = regexName.Match(line);
                    if (!matchName.Success)
                    {
                        break;
                    }

                    // Whether or not a name is found, the search ends at the first line after
                    // DETECT. An unquoted line leaves the name empty.
                    deviceName = matchName.Groups[1].Value;
                    break;
                }

                // The match is case-sensitive, and the first matching line wins.
                if (line.Contains("DETECT"))
                {
                    findDetect = true;
                }
            }

            return deviceName;
        }
    }
}
