/*
 * Maps device file names to numbers and target directories, read once from an ini file next to the
 * assembly when the class is first used, and answers lookups in both directions. The same records
 * decide whether a file is executable and where it is placed on the device. Further helpers give
 * the local paths of service files and the device path of the background script, which depends on
 * the mutable IsOldServiceRuncmd flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using IniParser;
using IniParser.Model;
using Melnoro.Model.Properties;

namespace Melnoro.Model
{
    public static class FileSrv
    {
        class FileSrvRecord
        {
            public int Number;
            public string Name;
            public string DirPath;
            public int Action;
        }
        /// <summary>
        /// This bit is tested in Action: Action 3 gives 3 &amp; 2 = 2, so the file is executable,
        /// while Action 1 gives 0.
        /// </summary>
        public const int ExecutableBitMask = 2; // actio = 2 - это флаг chmodX 

        #region Глобальные параметры ini-файла

        /// <summary>
        /// BackgroundScriptPath reads this flag on each access, so changing it moves the script
        /// location for all later calls.
        /// </summary>
        public static bool IsOldServiceRuncmd = true;

        #endregion


        private static readonly Dictionary<int, FileSrvRecord> _numberToFile = new Dictionary<int, FileSrvRecord>();
        private static readonly Dictionary<string, FileSrvRecord> _fileToNumber = new Dictionary<string, FileSrvRecord>();

        static FileSrv()
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string iniFilePath = Path.Combine(executableLocation, Settings.Default.FileSrvFilePath);
            StreamIniDataParser parser = new FileIniDataParser();
            // This runs in the static constructor, so a missing or malformed file shows up as a
            // TypeInitializationException on the first use of FileSrv.
            IniData res = parser.ReadData(new StreamReader(iniFilePath));
            foreach (SectionData ser in res.Sections)
            {
                int n;
                // Only sections whose names parse as integers become records; all other sections
                // are skipped.
                if (Int32.TryParse(ser.SectionName, out n))
                {
                    // Action must be present and numeric, because Int32.Parse throws otherwise. An
                    // empty DirPath defaults to /TM/.
                    FileSrvRecord rec = new FileSrvRecord() { Number = n, Name = res[ser.SectionName]["Name"], Action = Int32.Parse(res[ser.SectionName]["Action"]), DirPath = string.IsNullOrEmpty(res[ser.SectionName]["DirPath"]) ? "/TM/" : res[ser.SectionName]["DirPath"] };
                    _numberToFile[n] = rec;
                    // A repeated number or name overwrites the earlier record only in that one
                    // map, so the two maps can disagree.
                    _fileToNumber[rec.Name] = rec;
                }
            }
        }

        public static int FileNumber(string fileName)
        {
            FileSrvRecord res;
            if (_fileToNumber.TryGetValue(fileName, out res))
            {
                return res.Number;
            }
            // Lookups are case-sensitive. Call HaveNumber first to avoid this exception.
            throw new InvalidOperationException(string.Format("Неизвестно соотвествие номера файлу с именем '{0}'", fileName));
        }

        public static string FileName(int number)
        {
            FileSrvRecord res;
            if (_numberToFile.TryGetValue(number, out res))
            {
                return res.Name;
            }
            throw new InvalidOperationException(string.Format("Неизвестно соотвествие имени файла номеру {0}", number));
        }

        public static string GetDstFilePath(string fileName)
        {
            if (HaveNumber(fileName))
            {
                FileSrvRecord rec = _fileToNumber[fileName];
                // The parts are joined by plain concatenation, so DirPath must end with a slash:
                // /TM/ plus a.cfg gives /TM/a.cfg.
                return rec.DirPath + rec.Name;
            }
            return fileName;
        }

        public static bool HaveNumber(string fileName)
        {
            return _fileToNumber.ContainsKey(fileName);
        }
        public static bool IsUpdateSoftwarePath(string fileName)
        {
            return (fileName.StartsWith("/tmp_update"));
        }

        public static bool IsExecutable(string fileName)
        {
            if (fileName.EndsWith(".wsh") || fileName.EndsWith(".sh") || fileName.EndsWith(".cmd") || fileName.EndsWith(".run"))// Вот такие файлы всегда выполняемые, даже если не прописаны в filesrv.ini. 
                return true;
            if (!HaveNumber(fileName))
                return false;
            FileSrvRecord rec = _fileToNumber[fileName];
            return (rec.Action & ExecutableBitMask) != 0;
            
        }

        #region Вычисление пути к файлам сервиса для заливки на устройство

        public static string LoacalNiceServicePath()
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(executableLocation, Settings.Default.NiceServiceFilePath);
        }

        public static string LocalMelnoroServicePath()
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(executableLocation, Settings.Default.MelnoroServiceFilePath);
        }

        public static string LocalDiagnosticServicePath()
        {
            string executableLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Path.Combine(executableLocation, Settings.Default.DiagnosticServiceFilePath);
        }
        #endregion
        /// <summary>
        /// True gives /script.run and false gives /tmp/script.run. The temp path adds .tmp to
        /// whichever one is current.
        /// </summary>
        public static string BackgroundScriptPath => IsOldServiceRuncmd ? "/script.run" : "/tmp/script.run";
        public static string BackgroundScriptTempPath => BackgroundScriptPath + ".tmp";
    }
}
