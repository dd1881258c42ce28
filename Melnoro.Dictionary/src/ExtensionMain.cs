namespace Melnoro.Dictionary
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Grid;
    using Melnoro.IKPBasis;
    using Melnoro.IKPBasis.ASUTP;
    using Melnoro.IKPBasis.CEE;

    /// <summary>
    /// Класс для различных расширений
    /// </summary>
    public static class ExtensionMain
    {
#region Поля

        /// <summary>
        /// Разделитель для сборки/разборки информации об устройстве
        /// </summary>
        private const string DelimiterInfoDevice = "#@#";

        /// <summary>
        /// Список модификаций
        /// </summary>
        private static string[] mods = new[] { "МЭК-", "ModBus", "SpaBus" };

        /// <summary>
        /// Префикс, добавляемый при сохранении пользовательских файлов
        /// </summary>
        public const string PrefixUserFile = "*";

        #endregion

        #region Методы

        /// <summary>
        /// Расчет CEE поля Capabilities на основе текстового представления CEE. Дополняет значения поля IU_Capabilities
        /// </summary>
        /// <param name="capabilities">Битовая комбинация, поле IU_Capabilities</param>
        /// <param name="templateCsv">Значение CEE поля шаблона устройства</param>
        /// <returns>Обновленное поле IU_Capabilities</returns>
        public static IU_Capabilities SetCapabilities(this IU_Capabilities capabilities, string templateCsv)
        {
            // проверяем конкретные типы
            if (IsMeterTaskASUTP(templateCsv))
            {
                // поддержка АСУТП
                capabilities |= IU_Capabilities.Asutp;
            }

            // Both checks are independent, so a device can gain both flags.
            if (IsMeterTaskAccounting(templateCsv))
            {
                // поддержка Коммерческие параметры
                capabilities |= IU_Capabilities.Accounting;
            }

            return capabilities;
        }

        /// <summary>
        /// Проверка, что устройство имеет задачу счетчика ASUTP
        /// </summary>
        internal static bool IsMeterTaskASUTP(string templateCsv)
        {
            // согласно спецификации, только у GP есть задача АСУТП
            return (ExtensionCee.TypeCeeByTemplateCsv(templateCsv) != TypeCEE.DLMS);
        }

        /// <summary>
        /// Проверка, что устройство имеет задачу счетчика Коммерческие параметры
        /// </summary>
        internal static bool IsMeterTaskAccounting(string templateCsv)
        {
            // на сегодняшний день все устройства (кроме нулевых) поддерживают это
            return (ExtensionCee.TypeCeeByTemplateCsv(templateCsv) != TypeCEE.Unknown);
        }

        /// <summary>
        /// Проверить, что объект является конфигурационным узлом
        /// </summary>
        public static bool IsConfigDicObject(int userId)
        {
            switch (userId)
            {
                case 10:
                case 44:
                case 45:
                case 53:
                case 744:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Проверить, что объект - группа измерений
        /// </summary>
        public static bool IsGroupsMeasureDicObject(OPCBase.IObjectDefinition definition)
        {
            switch (definition.UserID)
            {
                // Измерения (гр.)
                case 25:
                // Программируемые переменные
                case 39:
                // Установки из ОА
                case 111:
                // Уставки из ОА таблицей
                case 112:
                // ХОЗНУЖДЫ(gr)
                case 190:
                // Электросчетчик
                case 571:
                // Аналогов Ввод
                case 579:
                    return true;
                default:
                    return false;
            }
        }

        public static bool IsMeasureDicUserID(int userID)
        {
            switch (userID)
            {
                // Измерение телеизмерения
                case 10:
                // Измерение телесигнала
                case 13:
                // Параметр
                case 29:
                // Измерение телерегулирования
                case 47:
                // Измерение текстового значения
                case 49:
                // Измерение числового значения
                case 50:
                // Сложный Параметр
                case 113:
                // Фемп Формула
                case 155:
                // Измерение текстового значения БЗ
                case 159:
                // Сигнал
                case 573:
                // Аналоговый Ввод
                case 580:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Проверить, что объект - непосредственно измерение
        /// </summary>
        public static bool IsMeasureDicObject(OPCBase.IObjectDefinition definition)
        {
            // телеизмерения, параметры и телесигналы объекта
            if (definition.Type == OPCBase.ObjectType.Тег)
            {
                return IsMeasureDicUserID(definition.UserID);
            }

            // аналоговый ввод
            if (definition.Type == OPCBase.ObjectType.Группа && definition.UserID == 45)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Название шаблона (используется в выборнике шаблонов и при их чтении)
        /// </summary>
        public static string TemplateName(this string text)
        {
            // Removes the extensions anywhere in the text, not only at the end.
            return text.Replace(".csv", string.Empty).Replace(".lib.xml", string.Empty);
        }

        /// <summary>
        /// Полный путь к папке пользовательских шаблонов
        /// </summary>
        public static string UserXmlFolder()
        {
            // The user folder is under the common application data folder, shared by all users of
            // the machine.
            return System.IO.Path.Combine(
                                          System.IO.Path.Combine(
                                                                 Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                                 @"Valnevia\Melnoro"),
                                                                 "Xml");
        }
        public static string DicTemplatesDevicesXml()
        {
            return $"{DicXmlFolder()}\\dic_melnoro_templates.lib.xml";
        }
        public static string DicXmlFolder()
        {
            return $"{System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "xmlbase")}";
        }

        /// <summary>
        /// Удалить у имени файла все расширения
        /// </summary>
        public static string CutExtensions(this string filename)
        {
            // Applied twice to strip double extensions such as ".lib.xml"; a name with three
            // extensions keeps one.
            return System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetFileNameWithoutExtension(filename));
        }

        /// <summary>
        /// Проверить, что шаблон соответствует CEE-строчке шаблона
        /// </summary>
        /// <param name="device">Устройство</param>
        /// <param name="templateCsv">CEE-строчка имени шаблона</param>
        public static bool IsFieldTemplateCsvMatch(IObjectBase device, string templateCsv)
        {
            return templateCsv == device.Get(PropertyType.TemplateCsv, string.Empty);
        }

        /// <summary>
        /// Проверить, имеет ли устройство пользовательский шаблон
        /// </summary>
        public static bool IsUserFileName(this IObjectBase device)
        {
            return IsUserFileName(device.Get(PropertyType.FileName, string.Empty));
        }

        /// <summary>
        /// Проверить, что краткое имя файла указывает на пользовательский шаблон
        /// </summary>
        public static bool IsUserFileName(this string shortFilename)
        {
            // Throws on null; an empty name counts as not a user file.
            return shortFilename.StartsWith(PrefixUserFile);
        }

        /// <summary>
        /// Получить имя файла из устройства
        /// </summary>
        public static string GetFileNameWithoutPath(this IObjectBase device)
        {
            return GetFileNameWithoutPath(device.Get(PropertyType.FileName, string.Empty));
        }

        /// <summary>
        /// Очистить краткое имя файла от префикса пользовательского и добавить в конце .xml
        /// </summary>
        /// <param name="shortFilename">краткое имя файла</param>
        /// <returns></returns>
        public static string GetFileNameWithoutPath(string shortFilename)
        {
            // Trims every leading "*", not just one; names already ending in ".xml" are kept as
            // they are, any other gets ".lib.xml", e.g. "*ABC" gives "ABC.lib.xml".
            var filename = shortFilename.TrimStart(PrefixUserFile.ToCharArray());
            if (!filename.EndsWith(".xml"))
            {
                filename = $"{filename}.lib.xml";
            }

            return filename;
        }

        /// <summary>
        /// Проверить, что устройство/объект - это устройство
        /// </summary>
        public static bool IsTemplateDevice(this IObjectBase device)
        {
            return IsTemplateDevice(GetFilename(device));
        }

        /// <summary>
        /// Проверить, что устройство/объект - это устройство
        /// </summary>
        public static bool IsTemplateDevice(this string filename)
        {
            // A "?" anywhere in the name marks a device without a template.
            return !filename.Contains("?");
        }

        /// <summary>
        /// Полное имя файла устройства
        /// </summary>
        public static string GetFilename(this IObjectBase device)
        {
            return GetFilename(device.Get(PropertyType.FileName, string.Empty));
        }

        /// <summary>
        /// Сформировать полное имя файла шаблона по его краткому сокращению
        /// </summary>
        /// <param name="shortFilename">
        ///// Краткое имя файла складывается из 2 частей
        ///// Префикс "*" и само имя файла
        ///// </param>
        public static string GetFilename(this string shortFilename)
        {
            string filename = GetFileNameWithoutPath(shortFilename);
            // The "*" prefix is tested on the original short name, so it decides the folder even
            // though it was trimmed from the file name.
            return System.IO.Path.Combine(IsUserFileName(shortFilename) ? UserXmlFolder() : DicXmlFolder(),
                                          filename);
        }

        /// <summary>
        /// Получить полное имя устройства
        /// </summary>
        /// <param name="nameShort">Короткое имя устройства</param>
        /// <param name="nameLong">Длинное имя устройства</param>
        public static string GetFullNameDevice(this string nameShort, string nameLong)
        {
            return nameShort + ExtensionMain.DelimiterInfoDevice + nameLong;
        }

        /// <summary>
        /// Получить короткое имя
        /// </summary>
        /// <param name="nameFull">Полное имя устройства</param>
        public static string GetShortNameDevice(string nameFull)
        {
            var index = nameFull.IndexOf(ExtensionMain.DelimiterInfoDevice, StringComparison.Ordinal);
            // index > 0 means a name that begins with the delimiter is returned whole rather than
            // as empty.
            return index > 0 ? nameFull.Substring(0, index) : nameFull;
        }

        /// <summary>
        /// Получить полное имя
        /// </summary>
        /// <param name="nameFull">Полное имя устройства</param>
        public static string GetLongNameDevice(this string nameFull)
        {
            var index = nameFull.IndexOf(ExtensionMain.DelimiterInfoDevice, StringComparison.Ordinal);
            // Returns empty when there is no delimiter or it stands at the start, e.g.
            // "Dev1#@#Meter X" gives "Meter X".
            return index > 0 ? nameFull.Substring(index + ExtensionMain.DelimiterInfoDevice.Length) : string.Empty;
        }

        /// <summary>
        /// Очистить имя группы от    _Группа_    
        /// </summary>
        /// <param name="input"></param>
        public static string PerformGroupName(string input)
        {
            // Replace removes every occurrence, not just the prefix; input without the prefix
            // gives an empty string.
            if (input.StartsWith("_Группа_"))
            {
                return input.Replace("_Группа_", string.Empty);
            }

            return string.Empty;
        }

        /// <summary>
        /// Удвоить кавычки для csv-ника 
        /// </summary>
        /// <param name="descr">текст, в котором необходимо проверить кавычки</param>
        public static string MakeQuotesDouble(string descr)
        {
            return descr?.Replace(@"""", @"""""");
        }

        /// <summary>
        /// Проверка строки, что необходимо экранировать спец. символы
        /// Добавляет кавычки в начале и конце строки (а также заменяет текущие кавычки удвоением, если был найден хотя бы один спец. символ)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StringEscape(string str)
        {
            // Quotes only when a comma, quote or line break is present, e.g. a"b gives "a""b";
            // other text is returned unchanged.
            if (str.Contains(",") || str.Contains("\"") || str.Contains("\r") || str.Contains("\n"))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\"");
                foreach (var t in str)
                {
                    sb.Append(t);
                    if (t == '"')
                    {
                        //Двойная кавычка
                        sb.Append('"');
                    }
                }

                sb.Append("\"");

                return sb.ToString();
            }

            return str;
        }

        /// <summary>
        /// Получить текст в скобках, включая сами скобки
        /// </summary>
        /// <param name="text">Текст, в котором ищется текст в скобках</param>
        /// <param name="lastIndex">Брать первое или последнее вхождение скобок?</param>
        public static string _GetTextInBracket(string text, bool lastIndex = false)
        {
            // Throws if no "(" is found, or if ")" comes before "(", because Substring then gets a
            // negative start or length.
            var sI = lastIndex ? text.LastIndexOf("(") : text.IndexOf("(");
            var lI = (lastIndex ? text.LastIndexOf(")") : text.IndexOf(")")) - sI + 1;
            return text.Substring(sI, lI);
        }

        /// <summary>
        /// Перевести имя функции в формат Expert
        /// </summary>
        /// <remarks>
        /// Если в скобках найден модификатор, у устройства будет добавлена модификация и имя функции
        /// </remarks>
        /// <param name="descr">Описание функции</param>
        public static string _GetNameFunction(string descr)
        {
            // Normalised first so "протокол МЭК" is detected as the "МЭК-" modification only when
            // followed by a hyphen.
            descr = descr.Replace("протокол МЭК", "МЭК");
            // 1) предварительно обработаем функции, взятые в скобки
            if (descr.Contains("("))
            {
                // найдем первую открывающую скобку и последнюю закрывающую. выделим их и заменим на пустые строки 
                var scFirst = _GetTextInBracket(descr);
                // если внутри есть модификатор, оставляем всё как есть, иначе - убираем скобки
                if (!string.IsNullOrEmpty(ContainModification(scFirst)))
                {
                    // The bracketed text is checked first; if it holds a modification the
                    // description is returned unchanged.
                    return descr;
                }

                descr = descr.Replace(scFirst, string.Empty);
            }

            // 2) переведём остальные функции к виду: Модификация (Функция)
            if (descr.Contains(","))
            {
                var mod = ContainModification(descr);
                if (!string.IsNullOrEmpty(mod))
                {
                    // возможно модификация находится перед именем функции
                    // ищем позицию модификации и отделяем её.
                    var iMod = descr.ToUpper().IndexOf(mod.ToUpper());
                    // Only a modification after the first comma is moved into brackets, e.g.
                    // "Func, ModBus" gives "Func (ModBus)".
                    if (iMod > descr.IndexOf(","))
                    {
                        // работаем со строкой как с регуляркой, без учета регистра
                        // выделим строку модификации
                        var m = descr.Substring(iMod, mod.Length);
                        // Uses the text as found in the string, so the casing of the match is kept
                        // in the search but the list spelling is written.
                        descr = descr.Replace(", " + m, " (" + mod).Trim() + ")";
                    }
                }
            }

            return descr;
        }

        /// <summary>
        /// Привести группу в читабельный вид
        /// </summary>
        public static string GetOwnerGroup(string ownerName)
        {
            var arr = ownerName.Split('.');
            // The last dot-separated part is used, with one leading underscore dropped.
            string group = arr[arr.Length - 1];
            return group.StartsWith("_") ? group.Substring(1) : group;
        }

        /// <summary>
        /// Выделить модификации (МЭК-, ModBus, SpaBus)
        /// </summary>
        public static string ContainModification(string text)
        {
            // Matching is case-insensitive, and the first entry in list order wins.
            text = text.ToLower();
            foreach (var m in mods)
            {
                if (text.Contains(m.ToLower()))
                {
                    return m;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Получить имя компани
        /// умеет переводить:
        /// "Филиал АО ""Компания"" (код - A0000) непосредственное подключение через оптический порт. Прямые запросы" в
        /// Филиал АО ""Компания""
        /// </summary>
        /// <param name="input">текст, из которого необходимо определить имя компании</param>
        public static string GetCompanyName(string input)
        {
            if (input.Contains("("))
            {
                var scFirst = _GetTextInBracket(input, true);
                // если внутри есть модификатор, оставляем всё как есть, иначе - убираем скобки
                if (!string.IsNullOrEmpty(ContainModification(scFirst)))
                {
                    return string.Empty;
                }

                // Returns the text before the last bracket, without the space before it.
                return input.Substring(0, input.LastIndexOf("(")).Trim();
            }

            return string.Empty;
        }

        public static IEnumerable<IValueRange> GetRangesFrom(this Grid.IDictionary adapter, string valueRangeString)
        {
            // Returns null, not an empty sequence, when the adapter is not a DictionaryAdapter.
            var astutp_adapter = adapter as DictionaryAdapter;
            return astutp_adapter?.GetRangesFrom(valueRangeString);
        }
        #endregion
    }
}
