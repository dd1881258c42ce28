using System;
using System.Xml.Linq;
using GalaSoft.MvvmLight.Ioc;
using CommonServiceLocator;
using Melnoro.CfgFiles.Common.HashAlgorithms;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.CfgFiles.Common.Wrappers.Uf;
using Melnoro.CfgFiles.Common.Wrappers.MelnoroProject;
using Melnoro.Function.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Xml.Linq;

    /// <summary>
    /// Helpers shared by the configuration files: project settings, packaging, XML attribute
    /// parsing and coefficient names.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// The records that a reader of a stream gives for a file, read as they are enumerated; the file
        /// is closed when the enumeration ends.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<T> ReadRecordsFromFile<T>(string filename, Func<System.IO.Stream, System.Collections.Generic.IEnumerable<T>> getRecords)
        {
            using (var stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                foreach (var record in getRecords(stream))
                    yield return record;
            }
        }

        /// <summary>
        /// Путь к компьютерной конфигурации комплекса.
        /// </summary>
        public static readonly String PathConfigProject = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), @"Valnevia\Melnoro\Project.config");

        #region MelnoroProject
        /// <summary>
        /// Конфигурация комплекса (static)
        /// </summary>
        /// <returns></returns>
        public static ConfigurationProject Settings()
        {
            // Returns the registered ConfigurationProject; on first use it creates, registers and
            // loads one, so later calls get the same instance.
            ConfigurationProject settings;
            var serviceLocator = ServiceLocator.Current;
            try
            {
                settings = serviceLocator.GetInstance<ConfigurationProject>();
            }
            catch (Exception)
            {
                // GetInstance throws when nothing is registered yet; that failure is what triggers
                // creating and loading the settings here.
                settings = new ConfigurationProject();
                // Registration happens before Load, so a Load that throws still leaves the new
                // instance registered.
                SimpleIoc.Default.Register(() => settings);
                settings.Load(PathConfigProject);
            }

            return settings;
        }
        #endregion MelnoroProject

        #region IPackage
        /// <summary>
        /// Files that do not exist under dir are skipped without error; entries are added under
        /// their bare file name, so two relative paths with the same name collide.
        /// </summary>
        public static void AddFilesToPackage(this IPackage package, String dir, IEnumerable<String> files)
        {
            foreach (var fileRelative in files)
            {
                var fileFull = dir.CombineWin(fileRelative);
                if (File.Exists(fileFull))
                {
                    package.AddFile(Path.GetFileName(fileRelative), File.ReadAllBytes(fileFull));
                }
            }
        }

        /// <summary>
        /// Saving runs as a task that has ended when this returns (the CP2's read takes the subblocks'
        /// CSV files from Extract next); any failure inside it is swallowed, so the caller never
        /// learns whether the files were written.
        /// </summary>
        public static void PackageSaveToView(this IPackage package, String dirOutput)
        {
            var task = new System.Threading.Tasks.Task(() =>
            {
                try
                {
                    package.SaveFilesTo(dirOutput.CombineWin("Extract"), "");
                }

                catch (Exception)
                {
                }
            }
            );
            task.RunSynchronously();
        }
        #endregion IPackage

        #region IUfPart
        /// <summary>
        /// Creates dir if needed and overwrites an existing file of the same name; always returns
        /// true, failures come out as exceptions.
        /// </summary>
        public static bool SaveToDir(this IUfPart uf, string dir)
        {
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllBytes(dir.CombineWin(uf.Filename), uf.FileData);
            return true;
        }
        #endregion IUfPart

        public static void StreamToFile(Stream stream, string fullPath)
        {
            // A null stream writes nothing and creates no file.
            if (stream == null) return;
            var dirPath = Path.GetDirectoryName(fullPath);
            // A path with no directory part gives an empty dirPath, which must not be passed to
            // CreateDirectory.
            if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
            {
                Directory.CreateDirectory(dirPath);
            }
            using (FileStream fs = File.Create(fullPath))
            {
                stream.CopyTo(fs);
                fs.Close();
            }
        }

        #region XElement
        /// <summary>
        /// Returns null for null input or fewer than 10 bytes, too short for a usable document.
        /// </summary>
        public static XDocument XDocumentFromBytes(this byte[] bytesXml)
        {
            if (bytesXml == null || bytesXml.Length < 10)
            {
                return null;
            }
            var strXml = Encoding.UTF8.GetString(bytesXml); //поддержка кирилицы
            // Drops one leading character that is not '<', so a stray first character does not
            // break parsing; only one is removed.
            if (strXml[0] != '<') //была ошибка в кодировке, лишний первый символ
            {
                strXml = strXml.Remove(0, 1);
            }
            var strHeader = @"<?xml version=""1""";
            var strHeaderFix = @"<?xml version=""1.0""";
            // Rewrites a version "1" header to "1.0" so XDocument.Parse accepts it.
            if (strXml.StartsWith(strHeader))
            {
                strXml = strHeaderFix + strXml.Substring(strHeader.Length);
            }
            // Malformed XML still throws here; only the two cases above are repaired.
            return XDocument.Parse(strXml);
        }

        /// <summary>
        /// A missing element or attribute both give defaultValue; an attribute present but empty
        /// gives the empty string.
        /// </summary>
        public static string GetAttributeStringValue(this XElement element, string attributeName, string defaultValue = "")
        {
            if (element == null) return defaultValue;
            var attr = element.Attribute(attributeName);
            if (attr == null) return defaultValue;
            return attr.Value;
        }

        public static int GetAttributeIntValue(this XElement element, string attributeName,
            int defaultValue = default(int))
        {
            // A missing attribute reads as "", which fails TryParse and gives defaultValue.
            string str = element.GetAttributeStringValue(attributeName);
            int v;
            if (int.TryParse(str, out v))
                return v;
            return defaultValue;
        }

        public static bool GetAttributeBoolValue(this XElement element, string attributeName,
            bool defaultValue = default(bool))
        {
            // Upper-casing makes "true", "t", "True" etc. all match; any other text, including
            // empty, gives defaultValue.
            string str = element.GetAttributeStringValue(attributeName).ToUpper();
            switch (str)
            {
                case "T":
                case "TRUE":
                case "1":
                    return true;
                case "F":
                case "FALSE":
                case "0":
                    return false;
                default:
                    return defaultValue;
            }
        }

        /// <summary>
        /// Captures everything before the first '[', the time without its bracketed parameters.
        /// </summary>
        private const string SignInTimeRegExp = @"(.*)\[";
        /// <summary>
        /// The flags are set when the bracketed part holds only flag letters, among them 'u' (UTC)
        /// or 's' (summer time); a time-zone name in the brackets sets neither.
        /// </summary>
        private const string SigntUTCInTimeRegExp = @".*\[[su]*u[su]*\]";
        private const string SigntSummerInTimeRegExp = @".*\[[su]*s[su]*\]";
        public static DateTime GetAttributeDateTimeValue(this XElement element, string attributeName, out bool isUTC, out bool isSummer,
            DateTime? defaultValue = default(DateTime?))
        {
            isUTC = false;
            isSummer = false;
            string str = element.GetAttributeStringValue(attributeName);
            // Starts from defaultValue, which is returned when no parse path below succeeds.
            var dt = defaultValue ?? DateTime.MinValue;
            DateTime parsed;
            //вначале выделяем только реальное время без параметров, пример - "2016-03-16T08:36:33.000+03:00[US/Eastern]"
            var m = Regex.Match(str, SignInTimeRegExp);
            // A match means the string has a '[' suffix; the text before it is parsed on its own.
            if (m.Success && m.Groups.Count >= 2)
            {
                // When the part before '[' does not parse, dt keeps its starting value, the flags stay
                // false and that value is returned below.
                if (DateTime.TryParse(m.Groups[1].Value, out parsed))
                {
                    isUTC = Regex.Match(str, SigntUTCInTimeRegExp).Success;
                    isSummer = Regex.Match(str, SigntSummerInTimeRegExp).Success;
                    return parsed;
                }
            }
            else
            {
                // Without brackets the whole string is parsed; on failure the result is
                // defaultValue, or DateTime.MinValue when none is given.
                if (DateTime.TryParse(str, out parsed))
                    return parsed;
                return dt;
            }
            return dt;
        }
        #endregion XElement

        #region Koefficients

        /// <summary>
        /// True for the fixed list of coefficient names and for any name starting with "novar";
        /// matching is case-sensitive.
        /// </summary>
        public static bool KnownNameKoefficients(this string name)
        {
            switch (name)
            {
                case "dt":
                case "In":
                case "Un":
                case "Fn":
                case "Pn":
                case "K1":
                case "K2":
                case "K3":
                case "K4":
                case "K5":
                case "K6":
                case "K7":
                case "K8":
                case "K9":
                case "Ktu":
                case "Kti":
                case "KI0":
                case "KU0":
                case "K10":
                case "KIa":
                case "KIb":
                case "KIc":
                case "K11":
                case "K12":
                case "K13":
                case "K14":
                case "K15":
                case "KUab":
                case "KUbc":
                case "K":
                    return true;
                default:
                    // A null name throws here.
                    return name.StartsWith("novar");
            }

        }

        #endregion Koefficient

        /// <summary>
        /// Example: 1.5 gives "1.5000000" then "1.5"; 3.0 gives "3"; the comma is trimmed too
        /// because the decimal separator follows the current culture.
        /// </summary>
        public static string ToStringCsv(this double val)
        {
            //trim лишние нули
            return val.ToString("F7").TrimEnd('0').TrimEnd('.', ',');
        }

        #region DataBase
        /// <summary>
        /// Попытка сделать double из строки
        /// </summary>
        /// <param name="property">в него записываем</param>
        /// <param name="doubleString">строка с double</param>
        public static void GetDoubleOrNull(this Grid.IPropertyBase property, string doubleString)
        {
            // A null property is ignored; a null doubleString throws on Replace.
            if (property == null)
            {
                return;
            }
            // ReSharper disable once JoinDeclarationAndInitializer
            object value;
            double d;
            // Dots become commas, so this parse relies on a culture whose decimal separator is a
            // comma; unparseable text sets the value to null.
            value = double.TryParse(doubleString.Replace('.', ','), out d) ? d : (object)null;
            property.Value = value;
        }

        #endregion DataBase
    }
}
