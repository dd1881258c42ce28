using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using NLog;
using System.Text;
using System.Text.RegularExpressions;
using Grid;
using OPCBase;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Быстрая загрузка больших xml-файлов
    /// </summary>
    public static class OpcXMLLargeFileLoader
    {
        /// <summary>
        /// кеширование шаблонов для скорости выполнения
        /// </summary> 
        private static HashSet<string> _cacheFilename;
        /// <summary>
        /// кеширование шаблонов для скорости выполнения. Сохранение xml - кеша item
        /// </summary> 
        private static Dictionary<string, string> _cache;

        /// <summary>
        /// Кэширование позиции в файле по имени шаблона для скорости выполнения. Сохранение позиции в файле
        /// </summary> 
        private static Dictionary<string, Dictionary<long, int>> _cacheObjectPositions;

        /// <summary>
        /// Файл, для которого построен индекс позиций шаблонов
        /// </summary>
        private static string _cacheObjectPositionsFilename;

        /// <summary>
        /// Название тега для xml - файлов .opcp
        /// </summary>
        private const string PropertyTagName = "Property";

        /// <summary>
        /// Стартовый тэг Property
        /// </summary>
        private const string PropertyStartTag = "<Property ";

        /// <summary>
        /// Название тега для xml - файлов .opcp
        /// </summary>
        private const string ObjectTagName = "Object";

        /// <summary>
        /// Название тега для xml - файлов .object
        /// </summary>
        private const string ObjectStartTag = "<Object ";

        /// <summary>
        /// Название тега для xml - файлов .object
        /// </summary>
        private const string ObjectEndTag = "</Object";

        /// <summary>
        /// Окончание тэга Object
        /// </summary>
        private const string EndNode = "/>";

        /// <summary>
        /// Добавление в долгосрочный кэш, содержимого файла xml
        /// </summary>
        /// <param name="filename">Имя файла</param>
        private static void AddToCache(string filename)
        {
            // Caches are created lazily and never cleared, so they grow for the process lifetime
            // and are shared by all callers without locking.
            if (_cacheFilename == null)
            {
                _cacheFilename = new HashSet<string>();
            }

            if (_cache == null)
            {
                _cache = new Dictionary<string, string>();
            }

            // Each file is parsed once; later calls for the same path skip disk access, even if
            // the file changed.
            if (!_cacheFilename.Contains(filename))
            {
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var document = XDocument.Load(stream);

                    // все xml-элементы объекты iutemplates или object - в зависимости от версии
                    XElement rootElement = document.Root;
                    // Newer files wrap templates in IUTemplates, older ones put Object directly
                    // under the root; the fallback covers the older layout.
                    var objectsLoadedInFile = rootElement.Elements("IUTemplates");                  
                    if (objectsLoadedInFile == null || objectsLoadedInFile.Count() == 0)
                    {
                        objectsLoadedInFile = rootElement.Elements(ObjectTagName);                    
                    }                
                    
                    // все xml-элементы объекты property Dic_ID 6010
                    var objectPropertiestInFile = objectsLoadedInFile
                        .Elements(ObjectTagName)
                        .Elements(ObjectTagName)
                        .Elements(PropertyTagName)
                        .Where(p => p.Attribute("DicID").Value == "6010" && !string.IsNullOrWhiteSpace(p.Attribute("Value").Value));

                    // A Property missing DicID or Value throws here, and the file is then not
                    // marked cached, so the next call parses it again.
                    foreach (XElement objectElemInFile in objectPropertiestInFile)
                    {
                        // сохраняем xml шаблона по его имени в верхнем регистре
                        _cache[ExtensionMain.TemplateName(objectElemInFile.Attribute("Value").Value).ToUpper()] =
                             objectElemInFile.Parent.ToString();                        
                    }

                    // Added only after all entries are stored, so a failed parse leaves the file
                    // retryable.
                    _cacheFilename.Add(filename);
                }
            }
        }

        /// <summary>
        /// Индексация позиций шаблонов в xml-файле
        /// </summary>
        /// <param name="filename">Полный путь к файлу</param>
        /// <param name="levelTemplates">Уровень, на котором находятся шаблоны, начальный уровень = 0</param>
        public static Dictionary<string, Dictionary<long, int>> GetTemplatePositionsFromXMLFile(string filename, int levelTemplates = 2)
        {
            // Builds a name to (start offset, length) index by scanning lines, without parsing the
            // XML.
            var templatePositions = new Dictionary<string, Dictionary<long, int>>();
            uint numTags = 0;
            long offset = 0;
            long offsetTemplateBegin = 0;
            int templateLength = 0;
            // Offsets count bytes via UTF-8 only when the declaration says utf-8; otherwise one
            // byte per char is assumed.
            bool windows1251CodingUsed = false;
            Regex findCodingInXmlReg = new Regex(@"<?xml\s+.*encoding=""utf-8""", RegexOptions.IgnoreCase);
            Regex findTemplateNameRg = new Regex("<Object\\s+.*Name=\"([\\S^\"]+)\"", RegexOptions.None);
            string currentTemplate = string.Empty;
            bool first = true;
            // A missing file gives an empty index rather than an error.
            if (!File.Exists(filename))
            {
                return templatePositions;
            }

            // проходим по всему файлу построчно и находим тег объектов(шаблонов). Если запоминаем его атрибут name, позицию файла и переходим к следующему
            ParallelQuery<string> lines = null;

            try
            {
                // The whole file is held in memory; the loop below depends on lines arriving in
                // file order, which offsets and nesting counts need.
                lines = File.ReadAllLines(filename).AsParallel();
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error($"Не удалось прочитать файл {filename}: {ex.Message}");
                return templatePositions;
            }

            foreach (string line in lines)
            {
                // первая строка файла может быть в кодировании windows-1251, но без изменения информации о кодировании
                if (first)
                {
                    first = false;
                    windows1251CodingUsed = findCodingInXmlReg.IsMatch(line);
                    // Extra first-line bytes are added up front, e.g. 3 when the utf-8 declaration
                    // is found, 2 otherwise.
                    int countLinesFromOffset = windows1251CodingUsed ? 3 : 2; // новая строка '\n' может не каунтиться простым счетом       
                    // в последующих строках способ определения смещения изменяется. Для этого metka windows1251CodingUsed
                    offset += countLinesFromOffset;
                }


                // обнаруженный тэг на определенном уровне
                if (line.Contains(ObjectStartTag) && !line.Contains(EndNode))
                {
                    // Depth counts only opening Object tags without "/>" on the same line, so one
                    // tag per line is assumed.
                    numTags++;
                    // Объект на уровне шаблонов
                    if (numTags == levelTemplates)
                    {
                        // получаем имя шаблона из строки
                        Match templMatches = findTemplateNameRg.Match(line);
                        // The pattern has one capture group, so two groups means the name was
                        // captured.
                        if (templMatches.Success &&
                            templMatches.Groups.Count == 2 /*1 группа в которой будет имя объекта*/)
                        {
                            currentTemplate = templMatches.Groups[1].Value;
                        }
                        else
                        {
                            // A nameless template is still measured but never indexed.
                            currentTemplate = string.Empty;
                        }

                        offsetTemplateBegin = offset;
                        templateLength = 0;
                    }
                }

                // Each line adds its bytes plus 2 for a CRLF ending; LF-only files make all later
                // offsets drift.
                offset += (windows1251CodingUsed ? Encoding.UTF8.GetByteCount(line) : line.Length) + 2;
                // Length is counted in chars, not bytes, to match ReadChars in the fast reader.
                templateLength += line.Length + 2;

                if (line.Contains(ObjectEndTag))
                {
                    // Only the first template with a given upper-case name is kept; later
                    // duplicates are ignored.
                    if (numTags == levelTemplates && !string.IsNullOrWhiteSpace(currentTemplate) &&
                        !templatePositions.TryGetValue(currentTemplate.ToUpper(), out _))
                    {
                        var newTemplateOffsetSize = new Dictionary<long, int>(1);
                        newTemplateOffsetSize.Add(offsetTemplateBegin, templateLength);
                        templatePositions.Add(currentTemplate.ToUpper(), newTemplateOffsetSize);
                    }

                    // Any line with a closing Object tag lowers the depth, so a depth-2 template
                    // ends on its own closing line.
                    numTags--;
                }
            }

            return templatePositions;
        }

        /// <summary>
        /// Получение шаблона из файла по индексированным позициям
        /// </summary>
        /// <param name="filename">Полный путь к файлу</param>
        /// <param name="templateCsv">Название шаблона из csv файла</param>
        public static string GetTemplateItemInFileFast(string filename, string templateCsv)
        {
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            var resultXmlTemplate = string.Empty;

            // The index is built for the requested file and rebuilt when a different file name
            // is requested.
            if (_cacheObjectPositions.IsNullOrEmpty() || _cacheObjectPositionsFilename != filename)
            {
                _cacheObjectPositions = GetTemplatePositionsFromXMLFile(filename);
                _cacheObjectPositionsFilename = filename;
            }

            // Lookup is case-insensitive because keys were stored upper-case.
            if (_cacheObjectPositions.TryGetValue(templateCsv.ToUpper(), out var offsetSizeBitesForTemplate) &&
                !offsetSizeBitesForTemplate.IsNullOrEmpty())
            {
                try
                {
                    using (BinaryReader reader = new BinaryReader(new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read)))
                    {
                        reader.BaseStream.Seek(offsetSizeBitesForTemplate.First().Key, SeekOrigin.Begin);
                        // Reading chars from a byte offset depends on the offset math above; a
                        // wrong offset yields text that fails the check below.
                        var chars = reader.ReadChars(offsetSizeBitesForTemplate.First().Value);
                        if (!chars.IsNullOrEmpty())
                        {
                            resultXmlTemplate = new string(chars).Trim();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.GetCurrentClassLogger().Error($"Не удалось найти шаблон '{templateCsv}' и проиндексировать его местонахождение в файле {filename}: {ex.Message}");
                }
            }

            Regex findEndTemplateRg = new Regex(".*</Object\\s*>$");
            // Text that does not start with an Object tag and end with its closing tag is treated
            // as not found, so a stale or shifted index degrades to an empty result.
            if (!resultXmlTemplate.StartsWith(ObjectStartTag) || !findEndTemplateRg.IsMatch(resultXmlTemplate))
            {
                //если считанный из файла шаблон не совпадает с нужным xml элементом <Object  ><Object></Object>, значит этот шаблон не найден в данном файле
                resultXmlTemplate = string.Empty;
            }

            stopWatch.Stop();
            return resultXmlTemplate;
        }

        /// <summary>
        /// Получение xml-элемента для определенного шаблона из самого xml-файла
        /// </summary>
        /// <param name="filename">Полный путь к файлу</param>
        /// <param name="templateCsv">Название шаблона из csv файла</param>
        public static string GetTemplateItemInFile(string filename, string templateCsv)
        {
            // Tries the position index first and only falls back to a full XML load when that
            // yields nothing.
            var resultXmlTemplate = string.Empty;

            //сначала попробуем получить шаблон по индексированным позициям
            resultXmlTemplate = GetTemplateItemInFileFast(filename, templateCsv);
            if (!string.IsNullOrWhiteSpace(resultXmlTemplate))
            {
                return resultXmlTemplate;
            }

            // отметка для проверки 
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();
            try
            {
                using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var document = XDocument.Load(stream);
                    stopWatch.Stop();
                    TimeSpan ts = stopWatch.Elapsed;
                    double time = ts.TotalSeconds;

                    // все xml-элементы объекты с iu_templates
                    ParallelQuery<XElement> objectsLoadedInFile;
                    XElement rootElement = document.Root;
                    objectsLoadedInFile = rootElement.Elements("IUTemplates").AsParallel();

                    // Counting forces the parallel query to run once just to choose between
                    // layouts.
                    if (objectsLoadedInFile == null || objectsLoadedInFile.Count() == 0)
                    {
                        objectsLoadedInFile = rootElement.Elements(ObjectTagName).AsParallel();
                    }

                    // шаблон
                    XElement templateInFile = objectsLoadedInFile
                        .Elements(ObjectTagName).AsParallel()
                        .Elements(ObjectTagName).AsParallel()
                        .Elements(PropertyTagName).AsParallel()
                        .Where(p => p.Attribute("DicID").Value == "6010")

                        .Where(p => ExtensionMain.TemplateName(p.Attribute("Value").Value).ToUpper() == templateCsv.ToUpper()).FirstOrDefault();

                    if (templateInFile != null)
                    {
                        resultXmlTemplate = templateInFile.Parent.ToString();
                    }
                    document = null;
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error($"Не удалось найти шаблон '{templateCsv}' в файле {filename}: {ex.Message}");
            }
            stopWatch.Stop();
            if (string.IsNullOrWhiteSpace(resultXmlTemplate))
            {
                LogManager.GetCurrentClassLogger().Debug($"Не удалось загрузить шаблон '{templateCsv}' из файла {filename}");
            }
            else
            {
                LogManager.GetCurrentClassLogger().Debug($"Удалось загрузить шаблон '{templateCsv}' из файла {filename}, за {stopWatch.Elapsed.TotalSeconds} сек");
            }


            // Гарбедж Коллектор
            System.GC.Collect();

            return resultXmlTemplate;
        }

        /// <summary>
        /// Получает XElement шаблона
        /// </summary>
        /// <param name="xDocumentReader">XmlReader загруженного файла .opcp</param>
        /// <param name="templateCsv">имя шаблона</param>
        /// <returns></returns>
        public static XElement LoadTemplateElementInDocument(XmlReader xDocumentReader, string templateCsv)
        {
            // Reads forward only; once a template is found the reader stays past it, so a later
            // name that appears earlier in the file cannot be found on the same reader.
            XElement template = null;
            while (xDocumentReader.Read())
            {
                if ((xDocumentReader.NodeType == XmlNodeType.Element) && xDocumentReader.Name == "IUTemplates")
                {
                    using (XmlReader childSubTreeIUTemplates = xDocumentReader.ReadSubtree())
                    {
                        while (childSubTreeIUTemplates.Read())
                        {
                            if ((childSubTreeIUTemplates.NodeType == XmlNodeType.Element) && childSubTreeIUTemplates.Name == ObjectTagName)
                            {
                                using (XmlReader childSubTreeIUTemplate = childSubTreeIUTemplates.ReadSubtree())
                                {
                                    while (childSubTreeIUTemplate.Read())
                                    {
                                        if ((childSubTreeIUTemplate.NodeType == XmlNodeType.Element) && childSubTreeIUTemplate.Name == ObjectTagName)
                                        {
                                            using (XmlReader childSubTreeIUTemplateChild = childSubTreeIUTemplate.ReadSubtree())
                                            {
                                                // загружаем дочерний объект, содержащий проперти
                                                var templatesInFile = XDocument.Load(childSubTreeIUTemplateChild).Root
                                                    .Elements(ObjectTagName)
                                                    .Elements(PropertyTagName)
                                                    .Where(p => p.Attribute("DicID").Value == "6010" && p.Attribute("Value").Value.ToUpper() == templateCsv.ToUpper());
                                                if (templatesInFile != null && templatesInFile.Count() > 0)
                                                {
                                                    // The Property's parent is the template Object.
                                                    template = templatesInFile.FirstOrDefault().Parent;
                                                    return template;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return template;
        }

        /// <summary>
        ///  Получение XElement шаблона
        /// </summary>
        /// <param name="xDocument">загруженный файл .opcp</param>
        /// <param name="templateCsv">имя шаблона</param>
        /// <returns></returns>
        public static XElement LoadTemplateElementInDocument(XDocument xDocument, string templateCsv)
        {
            XElement template = null;

            // находим xml-элементы объекты с iu-шаблонами
            var objectsLoadedInFile = xDocument.Root.Elements("IUTemplates");
            // Same layout fallback as in the cache loader.
            if (objectsLoadedInFile == null || objectsLoadedInFile.Count() == 0)
            {
                objectsLoadedInFile = xDocument.Root.Elements(ObjectTagName);
            }

            // проходим по всему файлу
            var templatesInFile = objectsLoadedInFile
                .Elements(ObjectTagName)
                .Elements(ObjectTagName)
                .Elements(PropertyTagName)
                .Where(p => p.Attribute("DicID").Value == "6010" && p.Attribute("Value").Value.ToUpper() == templateCsv.ToUpper());

            //если свойство с таким именем нашлось
            if (templatesInFile != null && templatesInFile.Count() > 0)
            {
                // то забираем нужный шаблон
                template = templatesInFile.FirstOrDefault().Parent;
            }

            return template;
        }

        /// <summary>
        /// Загрузка шаблона из файла в список шаблонов для OPCTemplates
        /// </summary>
        /// <param name="xDocument"></param>
        /// <param name="dictionary"></param>
        /// <param name="templateCsv"></param>
        /// <param name="opcTemplates"></param>
        public static void LoadTemplateItemInDocument(XDocument xDocument, OPCBase.IDictionary dictionary, string templateCsv, ref Dictionary<string, OPCBase.IObject> opcTemplates)
        {
            if (opcTemplates == null)
            {
                opcTemplates = new Dictionary<string, OPCBase.IObject>();
            }

            XElement template = LoadTemplateElementInDocument(xDocument, templateCsv);

            var resultXmlTemplate = template == null ? string.Empty : template.ToString();
            if (string.IsNullOrWhiteSpace(resultXmlTemplate))
            {
                return;
            }

            //загружаем сам шаблон, приведенный к виду .opcp
            OpcXml opcXml = new OpcXml();
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    // The element is wrapped in OPCBranchData so the reader sees an .opcp-style
                    // document.
                    writer.Write("<OPCBranchData>");
                    writer.Write(resultXmlTemplate);
                    writer.Write("</OPCBranchData>");
                    writer.Flush();
                    stream.Position = 0;
                    opcTemplates[templateCsv] = opcXml.Read(stream, dictionary);
                }
            }
        }

        /// <summary>
        /// Returns null values for missing templates, so callers must check each entry.
        /// </summary>
        public static IDictionary<string, XElement> ReadByCSVTemplates(string filename, IEnumerable<string> templateCsv)
        {
            Dictionary<string, XElement> opcTemplates = new Dictionary<string, XElement>();
            //уникальные добавляемые шаблоны
            IEnumerable<string> templatesCsv = templateCsv != null ? templateCsv.Distinct() : null;

            try
            {
                //находим xml-элементы объекты с iu-шаблонами
                //проходим по всему файлу
                foreach (string templCsv in templatesCsv)
                {
                    int count = opcTemplates.Count;

                    // Each name is searched with its own forward reader from the file start.
                    XElement elem;
                    using (XmlReader templReader = XmlReader.Create(filename))
                    {
                        elem = LoadTemplateElementInDocument(templReader, templCsv);
                    }
                    // если шаблон не найден, пишем об этом в журнал
                    if (elem == null)
                    {
                        LogManager.GetCurrentClassLogger().Trace("Не найден шаблон для устройства " + templCsv + " в файле " + filename);
                    }

                    opcTemplates[templCsv] = elem;
                }
            }
            catch (ArgumentNullException) { }
            catch (System.Security.SecurityException) { }
            catch (FileNotFoundException) { }
            catch (UriFormatException) { }

            // Гарбедж Коллектор             
            System.GC.Collect();

            return opcTemplates;
        }

        /// <summary>
        /// Loads the file once and parses each distinct template; names not found are absent from
        /// the result.
        /// </summary>
        public static IDictionary<string, OPCBase.IObject> ReadByCSVTemplates(string filename, OPCBase.IDictionary dictionary, IEnumerable<string> templateCsv)
        {
            Dictionary<string, OPCBase.IObject> opcTemplates = new Dictionary<string, OPCBase.IObject>();
            //уникальные добавляемые шаблоны
            IEnumerable<string> templatesCsv = templateCsv != null ? templateCsv.Distinct() : null;
            // загружаем файл .opcp           
            using (Stream stream = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var document = XDocument.Load(stream);
                //проходим по всему файлу
                foreach (string templCsv in templatesCsv)
                {
                    int count = opcTemplates.Count;

                    LoadTemplateItemInDocument(document, dictionary, templCsv, ref opcTemplates);
                    // если шаблон не добавлен, пишем об этом в журнал
                    if (opcTemplates.Count <= count)
                    {
                        LogManager.GetCurrentClassLogger().Trace("Не найден шаблон для устройства " + templCsv + " в файле " + filename);
                    }
                }
                
                document = null;
            }

            // Гарбедж Коллектор             
            System.GC.Collect();

            return opcTemplates;
        }

        /// <summary>
        /// Получение объекта из xml-файла только для параметра csv
        /// </summary>
        /// <param name="opcXml"></param>
        /// <param name="filename">Полный путь к файлу</param>
        /// <param name="dictionary">Полный словарь ПО Феникс</param>
        /// <param name="templateCsv">Название шаблона из csv файла</param>
        /// <param name="fileInCache">Предварительная загрузка всех шаблонов файла в долгосрочный кэш</param>
        /// <returns></returns>
        public static OPCBase.IObject ReadByCSVTemplate(
            this OpcXml opcXml,
            string filename,
            OPCBase.IDictionary dictionary,
            string templateCsv, bool fileInCache = false)
        {
            // проверяем: если в кэше - берем его оттуда, иначе проверяем в файле
            string resultXmlTemplate = string.Empty;

            //если нужно сначала добавить проиндексированные данные в кэш, добавляем
            if (fileInCache)
            {
                // In cache mode only the cache is consulted, so templates must carry the 6010
                // property to be found.
                AddToCache(filename);

                // Если результат загрузить из кеша - значит уже считывали этот устройства
                if (!_cache.TryGetValue(templateCsv.ToUpper(), out resultXmlTemplate))
                {
                    LogManager.GetCurrentClassLogger()
                        .Trace("Не найден шаблон для устройства " + templateCsv + " в файле " + filename);
                    return null;
                }
            }
            else
            {
                resultXmlTemplate = GetTemplateItemInFile(filename, templateCsv);
                if (string.IsNullOrWhiteSpace(resultXmlTemplate))
                {
                    LogManager.GetCurrentClassLogger()
                        .Trace("Не найден шаблон для устройства " + templateCsv + " в файле " + filename);
                    return null;
                }
            }                       
            
            //загружаем сам шаблон, приведенный к виду .opcp
            using (MemoryStream stream = new MemoryStream())
            {
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write("<OPCBranchData>");
                    writer.Write(resultXmlTemplate);
                    writer.Write("</OPCBranchData>");
                    writer.Flush();
                    stream.Position = 0;
                    // Returns the reader's object; the caller owns it.
                    return opcXml.Read(stream, dictionary);
                }
            }        
        }
    }
}
