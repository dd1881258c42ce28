using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Grid;

namespace Melnoro.CfgFiles.Common.Wrappers.Ini
{
    /// <summary>
    ///  „итатель/писатель конфигурационных ini-файлов
    /// </summary>
    public class IniWrapper
    {
        /// <summary>
        /// ƒублирующиес€ появл€ютс€ строки
        /// </summary>
        private readonly List<Tuple<string, string, string, string>> _recordsDublicate;
        /// <summary>
        /// —екции, значени€ и коментарии
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, Tuple<string, string>>> _records;

        /// <summary>
        /// »м€ ini-файла
        /// </summary>
        private string _fileName;
        /// <summary>
        /// “ип сортировки при записи
        /// </summary>
        private readonly TypeSort _typeSort;

        /// <summary>
        /// „тение ini-файла.
        /// </summary>
        /// <param name="fileName">»м€ ini-файла</param>
        /// <param name="typeSort">“ип сортировки при записи</param>
        public IniWrapper(string fileName, TypeSort typeSort = TypeSort.None)
        {
            // Reads nothing yet: _fileName is only stored here, and LoadFile must be called to
            // fill the records.
            _records = new Dictionary<string, Dictionary<string, Tuple<string, string>>>();
            _recordsDublicate = new List<Tuple<string, string, string, string>>();
            _fileName = fileName;
            _typeSort = typeSort;
        }

        /// <summary>
        /// —оздание ini-файла.
        /// </summary>
        /// <param name="typeSort">“ип сортировки при записи</param>
        public IniWrapper(TypeSort typeSort = TypeSort.None)
        {
            _records = new Dictionary<string, Dictionary<string, Tuple<string, string>>>();
            _recordsDublicate = new List<Tuple<string, string, string, string>>();
            _typeSort = typeSort;
        }

        /// <summary>
        /// „тение ini-файла.
        /// </summary>
        /// <param name="iniFileData">Ёлементы ini-файла</param>
        /// <param name="typeSort">“ип сортировки при записи</param>
        public IniWrapper(byte[] iniFileData, TypeSort typeSort = TypeSort.None)
        {
            _records = new Dictionary<string, Dictionary<string, Tuple<string, string>>>();
            _recordsDublicate = new List<Tuple<string, string, string, string>>();
            _typeSort = typeSort;
            // Bytes are decoded as Windows-1251. A null or empty array leaves the wrapper empty
            // and does not throw.
            ReadIniFileFrom(iniFileData);
        }

        /// <summary>
        /// „тение ini-файла.
        /// </summary>
        /// <param name="typeSort">“ип сортировки при записи</param>
        /// <param name="iniFileContent"> онтент ini-файла</param>
        public IniWrapper(TypeSort typeSort, string iniFileContent)
        {
            _records = new Dictionary<string, Dictionary<string, Tuple<string, string>>>();
            _recordsDublicate = new List<Tuple<string, string, string, string>>();
            _typeSort = typeSort;
            // A null or blank string leaves the wrapper empty.
            ReadIniFrom(iniFileContent);
        }

        #region ‘айловые операции

        /// <summary>
        /// ”становить им€ файла ini.
        /// </summary>
        /// <param name="fileName">»м€ ini- ФфайлаФ</param>
        public void SetFileName(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>
        /// ѕрочитать данные из файла ini.
        /// </summary>
        /// <returns>¬озвращает true или false</returns>
        public bool LoadFile()
        {
            // Any read failure, including a bad path or an encoding error, is reported as false,
            // the same as a file with no parameters.
            try
            {
                // Returns false both when the file does not exist and when it holds no parsable
                // key=value lines.
                return ReadIniFile();
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// —охранить модемную команду.
        /// </summary>
        /// <param name="list">—писок записей файла</param>
        public void SaveModemCommandFile(IEnumerable<string> list)
        {
            TextWriter tw;
            try
            {
                if (!File.Exists(_fileName))
                {
                    var dir = Path.GetDirectoryName(_fileName);
                    if (!string.IsNullOrWhiteSpace(dir))
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                }
                // Overwrites any existing file and writes Windows-1251. Lines are written verbatim
                // under a single [Main] header, so the caller supplies them already formatted.
                tw = new StreamWriter(_fileName, false, Encoding.GetEncoding(1251));
                tw.WriteLine("[Main]");
                foreach (var line in list)
                    tw.WriteLine(line);
                tw.Close();
            }
            catch (Exception)
            {
                throw;
            }

        }



        /// <summary>
        /// ѕолучить данные файла ini.
        /// </summary>
        /// <returns></returns>
        public byte[] GetFileData()
        {
            // Any sort mode other than None orders sections by name. Only the sort inside a
            // section depends on the chosen mode.
            IEnumerable<KeyValuePair<string, Dictionary<string, Tuple<string, string>>>> records;
            switch (_typeSort)
            {
                case TypeSort.None:
                    records = _records;
                    break;
                default:
                    records = _records.OrderBy(r => r.Key);
                    break;
            }

            var stream = new MemoryStream();
            using (var tw = new StreamWriter(stream, Encoding.GetEncoding(1251)))
            {
                foreach (var rec in records)
                {
                    var nameSection = string.Empty;
                    if (!string.IsNullOrEmpty(rec.Key))
                    {
                        nameSection = rec.Key.Trim();
                        if (!string.IsNullOrEmpty(nameSection))
                            tw.WriteLine(@"[" + nameSection + @"]");
                    }

                    IEnumerable<KeyValuePair<string, Tuple<string, string>>> recordsk;
                    // TypeSort values are None=0, ByParamString=1, ByParamNumber=2,
                    // ByValueString=-1 and ByValueNumber=-2. The relational tests below depend on
                    // these numbers, so reordering or renumbering the enum changes which branch
                    // runs.
                    if (_typeSort >= TypeSort.ByParamNumber)
                        recordsk = rec.Value.OrderBy(r =>
                        {
                            int i;
                            // A key that is not an integer sorts as 0. For example, keys "10", "x"
                            // and "2" come out as x, 2, 10.
                            return int.TryParse(r.Key, out i) ? i : 0;
                        });
                    else if (_typeSort == TypeSort.ByParamString)
                        recordsk = rec.Value.OrderBy(r => r.Key);
                    else if (_typeSort <= TypeSort.ByValueNumber)
                    {
                        recordsk = rec.Value.OrderBy(r =>
                        {
                            int i;
                            // A value that is not an integer sorts as 0, in the same way as keys
                            // in the branch above.
                            return int.TryParse(r.Value.Item1, out i) ? i : 0;
                        });
                    }
                    else if (_typeSort == TypeSort.ByValueString)
                    {
                        recordsk = rec.Value.OrderBy(r => r.Value.Item1);
                    }
                    else recordsk = rec.Value;

                    foreach (var key in recordsk)
                    {
                        if (key.Key != null && key.Value != null)
                        {
                            // A key containing '#' is treated as a stored comment line: only its
                            // value is written, with no "key=" prefix.
                            if (key.Key.Contains("#"))
                                tw.WriteLine(key.Value.Item1);
                            else if (!string.IsNullOrEmpty(key.Value.Item2))
                                tw.WriteLine(key.Key + "=" + key.Value.Item1 + " # " + key.Value.Item2);
                            else
                                tw.WriteLine(key.Key + "=" + key.Value.Item1);
                        }
                    }
                    // Repeated keys are written after the section's regular keys, matched to the
                    // section by its trimmed name, ignoring case. Their comment is never written.
                    // Repeats under the unnamed section are never written.
                    if (!string.IsNullOrEmpty(nameSection))
                    {
                        foreach (var dub in _recordsDublicate.Where(dub => string.Equals(dub.Item1, nameSection, StringComparison.CurrentCultureIgnoreCase)))
                            tw.WriteLine(dub.Item2 + "=" + dub.Item3);
                    }
                }
            }

            // ToArray still works after the writer has closed the MemoryStream. The 1251 encoding
            // adds no byte-order mark.
            return stream.ToArray();
        }

        /// <summary>
        /// —охранить файл ini.
        /// </summary>
        public void SaveFile()
        {
            try
            {
                // The directory is created only when the target file does not already exist. A
                // bare file name has no directory part and is written relative to the current
                // directory.
                if (!File.Exists(_fileName))
                {
                    var dir = Path.GetDirectoryName(_fileName);
                    if (!string.IsNullOrWhiteSpace(dir))
                        if (!Directory.Exists(dir))
                            Directory.CreateDirectory(dir);
                }
                var data = GetFileData();
                // Replaces the whole file. Any lines the parser dropped when the file was loaded,
                // such as blank values and comment-only lines, are gone after this.
                File.WriteAllBytes(_fileName, data);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// „тени€ из строки.
        /// </summary>
        /// <param name="memory">-</param>
        public void LoadFromMemory(string memory)
        {
            // Replaces all current contents, including repeated keys collected earlier.
            _records.Clear();
            _recordsDublicate.Clear();
            // Splits on '\n' only. A trailing '\r' from CRLF files is removed later by the
            // trimming in ParseSection and TryParseParametr.
            string[] strings = memory.Split('\n');
            string nameParam = string.Empty;
            string valueParam = string.Empty;
            var nameSection = string.Empty;
            // Never assigned while parsing, so every comment loaded from text is empty.
            var valueComment = string.Empty;
            foreach (string s in strings)
            {
                // Returns null for anything that is not "[name]". A line like "[abc" with no
                // closing bracket falls through to key=value parsing.
                var line = ParseSection(s);
                if (!string.IsNullOrWhiteSpace(line))
                {
                    nameSection = line;
                }
                else if (TryParseParametr(s, ref nameParam, ref valueParam))
                {
                    // Keys that appear before any section header are stored under the empty
                    // section name "".
                    if (!_records.ContainsKey(nameSection))
                        _records.Add(nameSection, new Dictionary<string, Tuple<string, string>>());
                    Dictionary<string, Tuple<string, string>> sec = GetSection(nameSection);
                    // Lookup is exact-case. The first occurrence of a key wins, and later ones
                    // with the same spelling go to the repeated-key list in file order.
                    if (sec.ContainsKey(nameParam))
                        _recordsDublicate.Add(new Tuple<string, string, string, string>(nameSection, nameParam, valueParam, valueComment));
                    else
                        sec[nameParam] = new Tuple<string, string>(valueParam, valueComment);
                }
            }
        }
        #endregion

        #region ќбщие

        /// <summary>
        /// ≈сли им€ найдено, возвращаетс€, в противном случае возвращаетс€ им€ по умолчанию.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldValue">»м€ пол€ в секции</param>
        /// <param name="defaultName">»м€ по умолчанию</param>
        /// <returns>¬озвращает значение константы из указанного поиском пол€ секции name</returns>
        public string ReadName(string sectionName, string fieldValue, string defaultName)
        {
            try
            {
                // This is a reverse lookup: it returns the key whose value equals fieldValue,
                // ignoring case, or defaultName when no key has that value.
                string sNameReturn = defaultName;
                var section = GetSection(sectionName);
                if (section != null)
                {
                    // If several keys hold the same value, the first one in dictionary order is
                    // returned.
                    var nameReturn = GetValueName(section, fieldValue);
                    if (nameReturn != null)
                        sNameReturn = nameReturn;
                }
                return sNameReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// ≈сли им€ найдено, возвращаетс€, в противном случае возвращаетс€ им€ по умолчанию.
        /// </summary>
        /// <typeparam name="T">“ип данных</typeparam>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldValue">»м€ пол€ в секции</param>
        /// <param name="defValue">»м€ по умолчанию</param>
        /// <returns>¬озвращает значение константы из указанного поиском пол€ секции name</returns>
        public T ReadName<T>(string sectionName, string fieldValue, T defValue)
        {
            // Same conversion rules as ReadValue<T>, applied to the key name found by value.
            var findValue = ReadName(sectionName, fieldValue, string.Empty);
            if (string.IsNullOrEmpty(findValue)) return defValue;
            var typeT = typeof(T);
            if (typeT.IsEnum)
            {
                return (T)Enum.ToObject(typeT, Convert.ToInt64(findValue));
            }
            if (typeT == typeof(bool))
            {
                bool result;
                if (bool.TryParse(findValue, out result))
                {
                    return (T)Convert.ChangeType(result, typeT);
                }
                return (T)Convert.ChangeType(Convert.ToInt64(findValue) != 0, typeT);
            }
            return (T)Convert.ChangeType(findValue, typeof(T));
        }

        #endregion

        #region „тение

        /// <summary>
        /// ≈сли им€ найдено, возвращаетс€, в противном случае возвращаетс€ им€ по умолчанию.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="defaultValue">ѕеременна €,  用го значение возвратит функци€ в случае отсутстви€ нужного пол€</param>
        /// <returns>¬озвращает значение пол€ из указанной секции по имени пол€.</returns>
        public string ReadValue(string sectionName, string fieldName, string defaultValue)
        {
            try
            {
                // Both the section and the field are matched ignoring case.
                string sNameReturn = defaultValue;
                var section = GetSection(sectionName);
                if (section != null)
                {
                    var nameReturn = GetField(section, fieldName);
                    if (nameReturn != null)
                        sNameReturn = nameReturn;
                }
                return sNameReturn;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Reads keys that appeared before any section header, which are stored under the empty
        /// section name.
        /// </summary>
        public T ReadValueWithoutSection<T>(string fieldName, T defValue)
        {
            return ReadValue(string.Empty, fieldName, defValue);
        }
        /// <summary>
        /// ≈сли им€ найдено, возвращаетс€, в противном случае возвращаетс€ им€ по умолчанию.
        /// </summary>
        /// <typeparam name="T">“ип данных</typeparam>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="defValue">ѕеременна €,  用го значение возвратит функци€ в случае отсутстви€ нужного пол€</param>
        /// <returns>¬озвращает значение константы из указанного поиском пол€ секции name</returns>
        public T ReadValue<T>(string sectionName, string fieldName, T defValue)
        {
            var findValue = ReadValue(sectionName, fieldName, string.Empty);
            // A missing key and a key with an empty value both give defValue. Parsing never stores
            // an empty value.
            if (string.IsNullOrEmpty(findValue)) return defValue;
            var typeT = typeof(T);
            if (typeT.IsEnum)
            {
                // Enum values are stored as integers, so "3" becomes the member with value 3. Text
                // such as a member name makes Convert.ToInt64 throw FormatException.
                return (T)Enum.ToObject(typeT, Convert.ToInt64(findValue));
            }
            if (typeT == typeof(bool))
            {
                bool result;
                // Accepts "true" or "false" in any case, or an integer where any non-zero value
                // means true. So "1" gives true and "0" gives false, while "yes" throws.
                if (bool.TryParse(findValue, out result))
                {
                    return (T)Convert.ChangeType(result, typeT);
                }
                return (T)Convert.ChangeType(Convert.ToInt64(findValue) != 0, typeT);
            }
            // Conversion uses the current culture, so a decimal separator such as in "1.5" depends
            // on the machine settings.
            return (T)Convert.ChangeType(findValue, typeof(T));
        }

        #endregion

        #region «апись

        /// <summary>
        /// Ѕуфер дл€ данных модема
        /// </summary>
        /// <param name="sectionName">»м€ секции</param>
        /// <param name="fieldName">»м€ пол€</param>
        /// <param name="value">  записи значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        public void WriteMoreValue(string sectionName, string fieldName, string value, string defValue)
        {
            // Adds one more line for the same key; it never replaces the main entry. GetFileData
            // writes these after the section's regular keys.
            if (value != defValue)
                _recordsDublicate.Add(new Tuple<string, string, string, string>(sectionName, fieldName, value, string.Empty));
        }

        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€, за исключением значени€ по умолчанию.
        /// </summary>
        /// <typeparam name="T">“ип данных.</typeparam>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        public void WriteValue<T>(string sectionName, string fieldName, T value, T defValue) where T : struct
        {
            // Compares the text forms, so the value is skipped when it prints the same as the
            // default. Skipping does not remove an entry that is already stored.
            if (value.ToString() != defValue.ToString())
                WriteValue(sectionName, fieldName, value);
        }
        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€.
        /// </summary>
        /// <typeparam name="T">“ип данных.</typeparam>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        public void WriteValue<T>(string sectionName, string fieldName, T value) where T : struct
        {
            WriteValueAndComment(sectionName, fieldName, value, string.Empty);
        }

        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€.
        /// </summary>
        /// <typeparam name="T">“ип данных.</typeparam>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="comment">ѕримечание</param>
        public void WriteValueAndComment<T>(string sectionName, string fieldName, T value, string comment)
        {
            // Stores ToString() of the value. bool arguments bind to the non-generic overload
            // instead, which stores "1" or "0" rather than "True" or "False".
            WriteValueAndComment(sectionName, fieldName, value.ToString(), comment);
        }

        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€, за исключением значени€ по умолчанию.
        /// </summary>
        /// <typeparam name="T">“ип данных.</typeparam>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        /// <param name="comment">ѕримечание</param>
        public void WriteValueAndComment<T>(string sectionName, string fieldName, T value, T defValue, string comment)  where T : struct
        {
            if (value.ToString() != defValue.ToString())
                WriteValueAndComment(sectionName, fieldName, value, comment);
        }

        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        public void WriteValue(string sectionName, string fieldName, bool value)
        {
            WriteValueAndComment(sectionName, fieldName, value, string.Empty);
        }
        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        public void WriteValue(string sectionName, string fieldName, string value)
        {
            WriteValueAndComment(sectionName, fieldName, value, string.Empty);
        }
        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€, за исключением значени€ по умолчанию.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        public void WriteValue(string sectionName, string fieldName, bool value, bool defValue)
        {
            if (value != defValue)
                WriteValue(sectionName, fieldName, value);
        }
        
        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€, за исключением значени€ по умолчанию.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        public void WriteValue(string sectionName, string fieldName, string value, string defValue)
        {
            if (value != defValue)
                WriteValue(sectionName, fieldName, value);
        }

        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="comment">ѕримечание</param>
        public void WriteValueAndComment(string sectionName, string fieldName, bool value, string comment)
        {
            // Booleans are stored as "1" or "0", which ReadValue<bool> reads back through its
            // integer branch.
            WriteValueAndComment(sectionName, fieldName, value ? "1" : "0", comment);
        }
        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€, за исключением значени€ по умолчанию.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        /// <param name="comment">ѕримечание</param>
        public void WriteValueAndComment(string sectionName, string fieldName, bool value, bool defValue, string comment)
        {
            if (value != defValue)
                WriteValueAndComment(sectionName, fieldName, value, comment);
        }
        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€, за исключением значени€ по умолчанию.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="defValue">«начение по умолчанию</param>
        /// <param name="comment">ѕримечание</param>
        public void WriteValueAndComment(string sectionName, string fieldName, string value, string defValue, string comment)
        {
            if (value != defValue)
                WriteValueAndComment(sectionName, fieldName, value, comment);
        }

        /// <summary>
        /// «аписывает значение в указанную секцию по имени пол€.
        /// </summary>
        /// <param name="sectionName">»м€ секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <param name="value">«аписываемое значение</param>
        /// <param name="comment">ѕримечание</param>
        public void WriteValueAndComment(string sectionName, string fieldName, string value, string comment)
        {
            try
            {
                // The section is found ignoring case, so writing to "main" updates an existing
                // "[Main]" rather than creating a second section.
                var section = GetSection(sectionName);
                if (section == null)
                {
                    if (_records.ContainsKey(sectionName))
                        _records[sectionName][fieldName] = new Tuple<string, string>(value, comment);                    
                    else
                        _records.Add(sectionName, new Dictionary<string, Tuple<string, string>>() { { fieldName, new Tuple<string, string>(value, comment) } });
                }
                else
                    section[fieldName] = new Tuple<string, string>(value, comment);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region ƒополнительный методы

        /// <summary>
        /// ¬озвращает список секций по имени пол€.
        /// </summary>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <returns>¬озвращает список секций по имени пол€</returns>
        public IEnumerable<string> SectionsByField(string fieldName)
        {
            // Field names are matched exact-case here, unlike ReadValue, which ignores case.
            return from section in _records
                   where section.Value.ContainsKey(fieldName)
                   select section.Key;
        }

        /// <summary>
        /// ѕуст ли файл
        /// </summary>
        /// <returns>¬озвращает true или false</returns>
        public bool IsEmpty()
        {
            return _records.IsNullOrEmpty();
        }

        /// <summary>
        /// ѕолучить список секций.
        /// </summary>
        /// <returns>¬озвращает список секций.</returns>
        public string[] Sections()
        {
            return _records.Keys.ToArray();
        }

        /// <summary>
        /// ѕолучить данные секции.
        /// </summary>
        /// <param name="sectionName">»м€ секции</param>
        /// <returns>¬озвращает данные секции</returns>
        public Dictionary<string, Tuple<string, string>> GetSection(string sectionName)
        {
            foreach (var section in _records)
            {
                // Returns the first section whose name matches ignoring case. A null sectionName
                // throws NullReferenceException.
                if (section.Key.ToUpper() == sectionName.ToUpper())
                {
                    return section.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// ѕолучить значени€ секции.
        /// </summary>
        /// <param name="sectionName">»м€ секции</param>
        /// <returns>¬озвращает значени€ секции.</returns>
        public Dictionary<string, string> GetSectionValues(string sectionName)
        {
            var section = GetSection(sectionName);
            var result = new Dictionary<string, string>();
            if (section != null && !section.Keys.IsNullOrEmpty())
            {
                foreach (var key in section.Keys)
                {
                    // Keys keep their stored case, and comments are left out.
                    result.Add(key, section[key].Item1);
                }
            }
            return result;
        }

        /// <summary>
        /// ”далить секции.
        /// </summary>
        /// <param name="sectionName">»м€ секции</param>
        public void RemoveSection(string sectionName)
        {
            // Matches the name exact-case, unlike GetSection, and leaves any repeated keys for
            // that section in place, so GetFileData still writes them.
            _records.Remove(sectionName);
        }

        /// <summary>
        /// Ќаходит дублирующиес€ пол€
        /// </summary>
        /// <param name="sectionName">»м€ секции</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <returns></returns>
        public IEnumerable<string> DublicateFields(string sectionName, string fieldName)
        {
            // Returns only the values collected for repeated occurrences, not the first one stored
            // in the section.
            return _recordsDublicate.Where(dub =>
                string.Equals(dub.Item1, sectionName, StringComparison.CurrentCultureIgnoreCase) &&
                string.Equals(dub.Item2, fieldName, StringComparison.CurrentCultureIgnoreCase)).Select(dub => dub.Item3);
        }

        /// <summary>
        /// ѕолучить им€ пол€
        /// </summary>
        /// <param name="fields">ƒанные секции.</param>
        /// <param name="fieldName">»м€ пол€ в секции</param>
        /// <returns>¬озвращает им€ пол€</returns>
        private string GetField(Dictionary<string, Tuple<string, string>> fields, string fieldName)
        {
            foreach (var field in fields)
            {
                if (string.Equals(field.Key, fieldName, StringComparison.CurrentCultureIgnoreCase))
                {
                    return field.Value.Item1;
                }
            }
            return null;
        }

        /// <summary>
        /// ѕолучить им€ значени€.
        /// </summary>
        /// <param name="fields">—екции</param>
        /// <param name="value">«начение</param>
        /// <returns>¬озвращает им€ значени€</returns>
        private string GetValueName(Dictionary<string, Tuple<string, string>> fields, string value)
        {
            foreach (var field in fields)
            {
                if (string.Equals(field.Value.Item1.ToString(), value, StringComparison.CurrentCultureIgnoreCase))
                {
                    return field.Key;
                }
            }
            return null;
        }

        #endregion

        #region ѕриватные

        /// <summary>
        /// „тение ini-файла.
        /// </summary>
        /// <param name="data"> ини-файл в виде строки</param>
        /// <returns></returns>
        private bool ReadIniFrom(string data)
        {
            try
            {
                _records.Clear();
                _recordsDublicate.Clear();
                if (!string.IsNullOrWhiteSpace(data))
                {
                    LoadFromMemory(data);
                }
            }
            catch (Exception)
            {
                throw;
            }
            // True only when at least one key=value line was parsed. A file with only section
            // headers gives false, because headers alone add no section.
            return _records.Count > 0;
        }

        /// <summary>
        /// „тение ini-файла.
        /// </summary>
        /// <param name="data"> ини-файл в виде строки</param>
        /// <returns></returns>
        private bool ReadIniFileFrom(byte[] data)
        {
            try
            {
                _records.Clear();
                _recordsDublicate.Clear();
                if (!data.IsNullOrEmpty())
                {
                    var file = Encoding.GetEncoding(1251).GetString(data);
                    LoadFromMemory(file);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return _records.Count > 0;
        }

        /// <summary>
        /// „тение ini-файла.
        /// </summary>
        private bool ReadIniFile()
        {
            try
            {
                _records.Clear();
                _recordsDublicate.Clear();
                // A missing file is not an error. The wrapper is just left empty.
                if (File.Exists(_fileName))
                {
                    var file = File.ReadAllText(_fileName, Encoding.GetEncoding(1251));
                    LoadFromMemory(file);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return _records.Count > 0;
        }

        /// <summary>
        /// —писать секцию из строки.
        /// </summary>
        /// <param name="line">—трока файла</param>
        /// <returns>¬озвращает имя секции из строки файла</returns>
        private string ParseSection(string line)
        {
            line = TrimLine(line);
            if (!string.IsNullOrWhiteSpace(line))
            {
                if (line[0] == '[')
                {
                    int iPos = line.IndexOf(']');
                    if (iPos != -1)
                    {
                        // The name between the brackets is not trimmed here, and text after ']' is
                        // ignored. For example, "[Main] x" gives "Main".
                        return line.Substring(1, iPos - 1);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// —писать параметр из строки.
        /// </summary>
        /// <param name="line">»сходна€ строка файла</param>
        /// <param name="parName">»м€ параметра секции</param>
        /// <param name="parValue">«начение параметра секции</param>
        /// <param name="setCommentMarkers"></param>
        /// <returns></returns>
        private bool TryParseParametr(string line, ref string parName, ref string parValue, string setCommentMarkers = "#;")
        {
            // Function returns TRUE if the line is in the format : 
            // identifier = value [#; comment] 
            // ie returns TRUE if the first non-whitespace character of the value is not 
            // a comment marker. 
            // Returns False otherwise 
            bool retval = false;
            string localParname = string.Empty;
            string localValue = string.Empty;

            while (line != null)
            {
                // Trim all leading and trailing whitespace characters from the line 
                line = line.Trim();
                if (string.IsNullOrEmpty(line)) break; // Get out of the while loop
                // A line starting with a comment marker is not a parameter.
                if (setCommentMarkers != null && setCommentMarkers.IndexOf(line[0]) >= 0) break;
                // Find the location of the first equals sign 
                int equals = line.IndexOf('=');
                // A line starting with '=' (equals == 0) or with no '=' at all is not a parameter.
                if (equals <= 0) break; // Get out of the while loop
                // Get the parameter name : 
                localParname = line.Substring(0, equals).TrimEnd();
                // It is an error if we do not have a parameter name 
                if (string.IsNullOrEmpty(localParname)) break;
                // Get the value : 
                line = line.Substring(equals + 1).TrimStart();

                // "key=" with nothing after it is dropped, so empty values never reach the
                // records.
                if (string.IsNullOrEmpty(line)) break;
                // If setCommentMarkers is not null that means that the caller wants us to 
                // strip away any comments. Find the first comment marker 
                int Comment = -1;
                if (setCommentMarkers != null)
                {
                    foreach (char x in setCommentMarkers)
                    {
                        int Hash = line.IndexOf(x);
                        if (Hash >= 0)
                        {
                            // Keeps the earliest position of any marker. In "a=1;2#3" the ';' at
                            // position 1 of "1;2#3" wins, so the value is "1".
                            if ((Hash < Comment) || (Comment < 0)) Comment = Hash;
                        }
                    }
                }

                // If the first character is a comment marker then don't parse. 
                if (Comment == 0) break;
                // Cut off the comment 
                if (Comment > 0) line = line.Substring(0, Comment);

                // If the string both starts and ends with " then grab just what is in between as the value 
                if (line.StartsWith("\"") & line.EndsWith("\""))
                {
                    // Strips surrounding spaces and quotes together, so "a = \"x\"" gives x. A
                    // value that is just "\"\"" becomes empty and the line is rejected below.
                    localValue = line.Trim(' ', '"');
                }
                else
                {
                    localValue = line.TrimEnd();
                }
                // It is an error if we do not have a value 
                if (string.IsNullOrEmpty(localValue)) break;
                // Set the return value to TRUE as we have found a valid line 
                retval = true;
                break;
            }
            if (retval)
            {
                // The ref arguments are left untouched when the line is rejected, so the caller's
                // previous name and value stay in place.
                parName = localParname;
                parValue = localValue;
            }
            return retval;
        }

        /// <summary>
        /// ”далить из начала и конца строки символы разрыва строки
        /// </summary>
        /// <param name="line">—трока дл€ обработки</param>
        /// <returns>¬озвращает строку без разрывов строки</returns>
        private string TrimLine(string line)
        {
            // Also removes '\r', so CRLF lines parse the same as LF lines.
            line = line.TrimStart("\t\n\r ".ToCharArray());
            return line.TrimEnd("\t\n\r ".ToCharArray());
        }

        #endregion

        public enum TypeSort
        {
            None,

            ByParamString,
            ByParamNumber,

            /// <summary>
            /// Value-based sort modes are negative so GetFileData can tell them apart with &lt;=
            /// and &gt;= tests. See the note there.
            /// </summary>
            ByValueString = -1,
            ByValueNumber = -2,
        }
    }
}
