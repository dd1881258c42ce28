/*
 * Rewrites an address-space XML file so that older object types and reference devices fit the
 * template-device model. The file has a Root element holding Objects, Properties and Links lists;
 * properties point to their object through ownerId, and links join objects through fromId and
 * toId. Each public Convert method loads the file into the passed XDocument only when the caller
 * passes null, edits that document in memory, and writes it back to the same path once it has work
 * to save, so a caller can pass one document through several calls. ConvertDevices picks devices
 * with NeedDictionaryDevicesConvertedToTemplate, zips a backup into an Archive folder, then runs
 * DicToTemplDevice on each device; that method builds id caches once and shares them and the
 * next-id counters across calls. SetPropertyXml and SetPropertyXmlAttr either change a matching
 * property in place or return a new element that the caller must append.
 */
using SharpCompress.Archives.Zip;
using SharpCompress.Common;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.Converter;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Grid;
using NLog;
using SharpCompress.Common.Zip;
using SharpCompress.Readers.Zip;
using SharpCompress.Writers;
using SharpCompress.Writers.Tar;
using SharpCompress.Writers.Zip;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// конвертер объектов искусственного адресного пространства
    /// </summary>
    internal class ConverterAddressSpaceXml
    {
        #region private fileds

        /// <summary>
        /// имя файла адресного пространства
        /// </summary>
        private readonly string _filename;

        /// <summary>
        /// кэш шаблонных конфигураций 
        /// </summary>
        private readonly CacheDeviceXml _cacheXml;

        /// <summary>
        /// NLog logger obtained in the constructor. The three public Convert methods log each
        /// failure's message here and then rethrow it. NeedDictionaryDevicesConvertedToTemplate and
        /// SelectFileTemplateXml log their failures here and return a fallback result instead of
        /// throwing.
        /// </summary>
        private NLog.Logger _log;
        #endregion

        #region xml-tegs

        /// <summary>
        /// корневой элемент
        /// </summary>
        private const string elXmlRoot = "Root";

        /// <summary>
        /// перечень объектов
        /// </summary>
        private const string elObjects = "Objects";

        /// <summary>
        /// элемент определяемый принадлежность к составу сервера
        /// </summary>
        private const string elObject = "Object";

        /// <summary>
        /// список свойств
        /// </summary>
        private const string elProperties = "Properties";

        /// <summary>
        /// элемент определяющий свойств
        /// </summary>
        private const string elProperty = "Property";

        /// <summary>
        /// список связей
        /// </summary>
        private const string elRelations = "Links";

        /// <summary>
        /// элемент определяемый связь
        /// </summary>
        private const string elRelation = "Link";

        #endregion

        #region проверка наименований объектов

        /// <summary>
        /// имя объекта учета
        /// </summary>
        private const string AccountingIU_Name = "Учет ИУ";

        #endregion проверка наименований объектов

        #region values

        /// <summary>
        /// значение периода опроса/архива, если не задано настройками
        /// </summary>
        private const int DefaultValueForPeriods = -1;

        #endregion

        #region valid value for online configuration polling period

        /// <summary>
        /// обработчик события отображения прогресса работы функции "UpdateProperties", с целью проведения конвертирования устройств в шаблонные устройства
        /// </summary>
        private ConvertDeviceProgressHandler convertDeviceProgressHandler;

        #endregion

        #region кэши конвертирования справочных устройств

        /// <summary>
        /// кэш полной информации шаблонных устройств
        /// </summary>
        private IDictionary<string, DeviceFullInfo> _cacheFullInfoDevices;

        /// <summary>
        /// кэш объектов АП по идентификатору
        /// </summary>
        private IDictionary<int, XElement> _cacheObjects;

        /// <summary>
        /// кэш свойств АП по идентификатору
        /// </summary>
        private IDictionary<int, XElement> _cacheProperties;

        /// <summary>
        /// кэш связей АП по идентификатору источника
        /// </summary>
        private IDictionary<int, IList<XElement>> _cacheLinks;

        /// <summary>
        /// свойства, сгруппированные по владельцу и типу свойства
        /// </summary>
        private IDictionary<int, Dictionary<int, XElement>> _cacheGroupedProperties;

        /// <summary>
        /// следующий свободный идентификатор объекта
        /// </summary>
        private int _nextIdObject;

        /// <summary>
        /// следующий свободный идентификатор свойства
        /// </summary>
        private int _nextIdProperty;

        /// <summary>
        /// следующий свободный идентификатор связи
        /// </summary>
        private int _nextIdLink;

        #endregion

        #region конструктор и инициализация

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="filename">чистое имя файла адресного пространства</param>
        /// <param name="cacheXml">загруженные из файла, и закэшированные в памяти шаблонные устройства</param>
        public ConverterAddressSpaceXml(string filename, CacheDeviceXml cacheXml)
        {
            // The constructor only stores the path and the template cache and opens no file. Every
            // later load, save, backup and restore uses this one path, so an instance stays bound
            // to one address-space file for its whole life.
            _filename = filename;
            _cacheXml = cacheXml;

            _log = LogManager.GetCurrentClassLogger();
        }

        /// <summary>
        /// определение обработчика события отображения прогресса работы функции "UpdateProperties", с целью проведения конвертирования устройств в шаблонные устройства
        /// </summary>
        /// <param name="handler">определяемый обработчик события отображения прогресса работы функции "UpdateProperties"</param>
        public void SetConvertDeviceProgressHandler(ConvertDeviceProgressHandler handler)
        {
            // A null handler is allowed. ConvertDevices checks for null before each call, so
            // progress reporting is optional and the handler can be swapped between runs.
            convertDeviceProgressHandler = handler;
        }

        /// <summary>
        /// загрузить архивный файл последнего сохраненного адрессного пространства
        /// </summary>
        public void LoadLastArchiveFile()
        {
            // Backups are kept in an Archive folder next to the address-space file, the same
            // folder ConvertDevices writes its zip copies to. Directory.EnumerateFiles throws
            // DirectoryNotFoundException when that folder does not exist, which happens if no
            // backup was ever made.
            string path = Path.Combine(Path.GetDirectoryName(_filename), "Archive");
            string fileLastSaved = string.Empty;
            IEnumerable<string> filesInDirectory = Directory.EnumerateFiles(path);
            _log.Info($"Всего сохраненных адрессных пространств: {filesInDirectory.Count()} шт");

            // The enumeration is lazy, so each Count() and the loop below scan the directory
            // again. An empty folder stops here with FileNotFoundException, before the
            // address-space file is touched.
            if (filesInDirectory.Count() == 0)
            {
                throw new FileNotFoundException("Не найден архивный файл адрессного пространства");
            }

            // Keeps the file with the latest last-write time. The first file seeds the choice, and
            // a later file replaces it only when strictly newer, so on equal times the file listed
            // first wins. Example: files written at 10:00, 12:00 and 11:00 select the 12:00 file.
            // Every file in the folder counts here, not only zip archives.
            foreach (var file in filesInDirectory)
            {
                if (string.IsNullOrWhiteSpace(fileLastSaved))
                {
                    fileLastSaved = file;
                }
                else
                {
                    DateTime fileLastWriteTime = File.GetLastWriteTime(file);
                    DateTime fileLastSavedLastWriteTime = File.GetLastWriteTime(fileLastSaved);

                    if (fileLastWriteTime > fileLastSavedLastWriteTime)
                    {
                        fileLastSaved = file;
                    }
                }
            }

            // Only the first entry of the chosen archive is extracted, whatever its name, and
            // File.Create truncates or creates _filename before the copy. The backups written by
            // ConvertDevices hold a single entry with the whole file, so this restores it
            // completely.
            using (var zipFile = File.OpenRead(fileLastSaved))
            {
                using (var reader = ZipReader.Open(zipFile))
                {
                    // The forward-only ZipReader must be positioned on an entry before
                    // OpenEntryStream can be called; this moves it to the first one.
                    reader.MoveToNextEntry();
                     
                    using (EntryStream entryStream = reader.OpenEntryStream())
                    {
                        using (FileStream ms = File.Create(_filename))
                        {
                            entryStream.CopyTo(ms);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// преобразовывает устаревшие свойства устройств с минут в секунды
        /// </summary>
        /// <param name="element">объект адресного пространства</param>
        /// <param name="properties">свойства адресного пространства</param>
        /// <param name="conversion">устаревший объект конвертации</param>
        /// <param name="countConvertedProperties">кол-во преобразованных свойств</param>
        public void ConvertObjectWithMinutesToSeconds(XElement element, IEnumerable<XElement> properties, TypeConversionConstsObject conversion,
            out int countConvertedProperties)
        {
            // Set to zero first, so every early return below reports that nothing was converted.
            countConvertedProperties = 0;

            // Идентификатор
            var xIdObjectAttr = element.Attribute("id");
            // An object without an id or a definitionId is left completely unchanged; both checks
            // run before anything is written.
            if (xIdObjectAttr == null)
                return;

            var xDefIdObjectAttr = element.Attribute("definitionId");
            if (xDefIdObjectAttr == null)
                return;

            // The object's type is switched to the conversion target before its properties are
            // looked at. It therefore changes even when none of its properties hold integer
            // values.
            xDefIdObjectAttr.SetValue((int) conversion.Id);

            int _idObject = (int) xIdObjectAttr;

            if (properties.Any())
            {
                foreach (var el in properties)
                {
                    int minutes;
                    // properties holds every Property of the document, so each one is filtered by
                    // ownerId. Any property owned by this object whose value parses as an int is
                    // treated as minutes, whatever its definitionId is.
                    if (GetOwnerId(el) == _idObject && TryGetIntValue(el, out minutes))
                    {
                        // Positive minutes become seconds, capped at one day (86400). Example: 5
                        // becomes 300 and 2000 becomes 86400 instead of 120000. Zero or negative
                        // values become DefaultValueForPeriods, which is -1.
                        int seconds = minutes > 0 ? Math.Min(minutes * 60, 24 * 3600) : DefaultValueForPeriods;
                        SetIntValue(el, seconds);
                        countConvertedProperties += 1;
                    }
                }
            }
        }

        /// <summary>
        /// конвертировать устаревшие объекты в новые аналоги
        /// новый элемент аналогичен прежнему, но имеет доп. свойества 3ей версии конфигурации
        /// </summary>
        /// <param name="xDoc">относящийся к АП объект XDocument</param>
        public void ConvertObjects(ref XDocument xDoc)
        {
            try
            {
                // Becomes true once any object matches a MinToSeconds conversion; only then is the
                // document written back.
                bool objectsHasConverted = false;

                // The reader opens _filename even when the caller already supplies a document, so
                // the file must exist either way. With a supplied document the reader is closed at
                // once and only the in-memory tree is edited.
                using (var xmlReader = XmlReader.Create(_filename))
                {
                    if (xDoc == null)
                    {
                        xDoc = XDocument.Load(xmlReader);
                    }
                    else
                    {
                        xmlReader.Close();
                    }

                    // A document without an Objects element ends the method without saving.
                    // Returning inside the using block still disposes the reader.
                    var objectsRoot = xDoc?.Root?.Element(elObjects);
                    if (objectsRoot == null)
                        return;

                    // The property sequence is built once and passed to each conversion. It is
                    // lazy, so each object's scan walks the Properties children as they are at
                    // that moment.
                    var properties = xDoc?.Root?.Element(elProperties).Elements(elProperty);

                    var objects = objectsRoot.Elements(elObject);

                    if (objects.Any())
                    {
                        foreach (var obj in objects)
                        {
                            var xDefIdObjectAttr = obj.Attribute("definitionId");
                            if (xDefIdObjectAttr == null)
                                continue;

                            int definitionId = (int) xDefIdObjectAttr;

                            var nameAttr = obj.Attribute("name");
                            var name = nameAttr != null ? nameAttr.Value : String.Empty;

                            TypeConversionConstsObject conversion;

                            // Only definitionIds that ObsoleteObjectExtensions maps to a
                            // conversion of type MinToSeconds are rewritten. All other objects are
                            // skipped without logging.
                            if (
                                ObsoleteObjectExtensions.TryToGetConversionObject(definitionId, out conversion) &&
                                conversion.Type == DictionaryTypeConversionObjects.MinToSeconds)
                            {
                                objectsHasConverted = true;

                                // -- конвертация время опроса устройства с минут в секунды
                                int countConvertedProperties;

                                ConvertObjectWithMinutesToSeconds(obj, properties, conversion,
                                    out countConvertedProperties);

                                _log.Info("Преобразование объекта \"{0}\" [{1}]->[{2}]: преобразованных свойств {3} шт (Тип: мин -> c)",
                                    name, definitionId, conversion.Id, countConvertedProperties);
                            }
                        }
                    }
                }

                // The save runs after the reader's using block has ended, because XmlWriter.Create
                // overwrites the same path the reader opened.
                if (objectsHasConverted)
                {
                    _log.Info(
                        "Преобразование объектов: Обнаружены изменения. Сохранение Адресного пространства");

                    using (var xmlWriter = XmlWriter.Create(_filename))
                    {
                        xDoc.Save(xmlWriter);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a failed load or save, is logged with its message only
                // and then rethrown, so the caller still sees the exception.
                _log.Error("Ошибка конвертирования устаревших объектов: {0}", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// Конвертировать устройства справочной группы в шаблонную групу
        /// </summary>
        /// <param name="xDoc">относящийся к АП объект XDocument</param>
        public void ConvertDevices(ref XDocument xDoc)
        {
            try
            {
                // Set only when at least one device is queued. It controls the final save; the
                // backup below is made whenever the queue is not empty.
                bool converted = false;
                using (var xmlReader = XmlReader.Create(_filename))
                {
                    if (xDoc == null)
                        xDoc = XDocument.Load(xmlReader);
                    else
                        xmlReader.Close();
                    //-- считываем объекты УСПД
                    var xObjects = xDoc?.Root?.Element(elObjects);
                    // Without an Objects element nothing is checked, backed up or saved.
                    if (xObjects == null)
                        return;

                    // Device ids are collected first and converted afterwards. DicToTemplDevice
                    // adds objects, properties and links, and this way it never runs while the
                    // object list is being walked.
                    List<int> deviceIds = new List<int>();

                    // ToArray takes a snapshot of the objects. The same snapshot is passed to
                    // every NeedDictionaryDevicesConvertedToTemplate call, so all candidates are
                    // checked against one fixed list.
                    var xObjectList = xObjects.Elements(elObject).ToArray();

                    foreach (var obj in xObjectList)
                    {
                        var xDefIdObjectAttr = obj.Attribute("definitionId");
                        if (xDefIdObjectAttr == null)
                            continue;

                        int definitionId = (int)xDefIdObjectAttr;

                        // Objects with definitionId 200000 get the fixed name that
                        // ConvertVersion1_0 searches the file for. This rename reaches disk only
                        // when some device is also converted, because the save below depends on
                        // converted.
                        if (definitionId == 200000)
                        {
                            obj.SetAttributeValue("name", "Феникс V2.1 птица красивая и прекрасная");
                            continue;
                        }

                        var idObject = obj.Attribute("id");
                        var nameAttr = obj.Attribute("name");
                        string name = nameAttr != null ? nameAttr.Value : String.Empty;

                        // идентификатор устройства нужен в любом случае
                        if (idObject == null)
                            continue;

                        // The discarded cast makes a non-integer id throw FormatException here,
                        // before any device check. That exception reaches the outer catch and
                        // stops the whole method.
                        _ = (int)idObject;

                        // The document root is passed so that the check can read the Links list. A
                        // device is queued only when the check returns true; the check logs its
                        // own errors and returns false.
                        if (NeedDictionaryDevicesConvertedToTemplate(definitionId, idObject, name, xDoc?.Root, xObjectList))
                        {
                            deviceIds.Add((int)idObject);
                        }
                    }

                    GC.Collect();
                    
                    if (deviceIds.Any())
                    {
                        converted = true;

                        _log.Info($"Всего справочных устройств, требующих преобразования: {deviceIds.Count} шт");
                        // резервная копия адресного пространства
                        var folderPath = Path.GetDirectoryName(_filename);
                        // The backup name is the file's base name, an underscore, the local time
                        // down to milliseconds, and .zip. Backups made at different milliseconds
                        // therefore never share a name.
                        string fileName = Path.GetFileNameWithoutExtension(_filename) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmssfff") + ".zip";
                        string path = Path.Combine(folderPath, "Archive");
                        string pathfinal1 = Path.Combine(path, fileName);
                        // CreateDirectory does nothing when Archive already exists. It must run
                        // before the pruning loop, which enumerates the folder.
                        Directory.CreateDirectory(path);
                        DateTime dateTimeNow = DateTime.Now;
                        // Old backups are removed before the new one is written. A file is deleted
                        // when its last write is 30 or more whole days old; TimeSpan.Days
                        // truncates, so a file 29 days and 23 hours old stays. Every file in
                        // Archive is considered, not only zip files.
                        foreach (var file in Directory.EnumerateFiles(path))
                        {
                            DateTime lastSaved = File.GetLastWriteTime(file);
                            TimeSpan interval = dateTimeNow - lastSaved;
                            if (interval.Days >= 30)
                            {
                                File.Delete(file);
                            }
                        }
                        
                        // The backup zips the file as it is on disk at this point, before any
                        // device edit is saved. Its one entry is named after the file, and
                        // LoadLastArchiveFile later extracts the first entry of the newest
                        // archive.
                        using (var fs = File.Create(pathfinal1))
                        {
                            using (var writer = WriterFactory.Open(fs, ArchiveType.Zip, CompressionType.Deflate))
                            {
                                using (Stream streamToReadFrom = File.OpenRead(_filename))
                                {
                                    writer.Write(Path.GetFileName(_filename), streamToReadFrom); 
                                }
                            }
                        }
                    }

                    // Progress is counted from 1 and reported before each device is converted.
                    // Example: with three devices the handler receives (3,1), (3,2) and (3,3).
                    int counterProgress = 1;
                
                    foreach (int deviceId in deviceIds)
                    {
                        if (convertDeviceProgressHandler != null)
                        convertDeviceProgressHandler.Invoke(deviceIds.Count, counterProgress++);

                        string err;
                        // A failed device is logged and skipped. Edits it had already made to xDoc
                        // stay in place, and later devices still run with the shared caches and id
                        // counters.
                        if (!DicToTemplDevice(xDoc, deviceId, out err))
                        {
                            _log.Error("Ошибка конвертирования справочных устройств АП в шаблонные: Не удалось конвертировать справочное ИУ с ID={0}, {1}", deviceId, err);
                        }
                    }
                }

                if (converted)
                {
                    _log.Info(
                        "Преобразование справочных устройств АП в шаблонные: Обнаружены изменения. Сохранение Адресного пространства");

                    // The whole document, with every converted device, is written back once after
                    // the loop.
                    using (var xmlWriter = XmlWriter.Create(_filename))
                    {
                        xDoc.Save(xmlWriter);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged by message and rethrown. A backup already created stays in
                // Archive.
                _log.Error("Ошибка конвертирования справочных устройств АП в шаблонные: {0}", ex.Message);
                throw ex;
            }
        }

        /// <summary>
        /// преобразовать АП в новый формат
        /// </summary>
        /// <param name="xDoc">Адресное пространство</param>
        public void ConvertVersion1_0(ref XDocument xDoc)
        {
            try
            {
                // The file must exist because the first pass reads it as plain text before any
                // document is loaded.
                if (!File.Exists(_filename))
                {
                    _log.Error("Отсутствует файл адресного пространства .xml");
                    throw new FileNotFoundException("Отсутствует файл адресного пространства .xml");
                }

                bool convert = false;

                // A quick text scan decides whether conversion is needed. The first line
                // containing definitionid="200000", compared case-insensitively, settles it. If
                // that line already carries the Феникс V2.1 name written further down in this
                // method, the file counts as converted and the method returns. If no line matches
                // at all, there is nothing to do either.
                using (StreamReader sr = File.OpenText(_filename))
                {
                    string s;
                    while ((s = sr.ReadLine()) != null)
                    {
                        if (s.ToLower().Contains("definitionid=\"200000\""))
                        {
                            // This test relies on the name and definitionId attributes of one
                            // element being on the same text line. That holds for elements written
                            // by XDocument.Save with default writer settings.
                            if (s.Contains("Феникс V2.1"))
                                return;
                            convert = true;
                            break;
                        }
                    }
                }

                if (!convert)
                    return;

                // Each convertNode entry is a tuple. Its first item picks the new definitionId in
                // the switch below, and its second and third items become properties 797 and 650
                // of the recoded device.
                Dictionary<int, Tuple<IU_UserId, IU_TData, string>> convertNode = new Dictionary<int, Tuple<IU_UserId, IU_TData, string>>();

                // Each convertDevice entry is keyed by a definitionId. Item1 is a template file
                // name, used as the default in SelectFileTemplateXml, and Item2 is a fallback
                // title.
                Dictionary<int, Tuple<string, string>> convertDevice = new Dictionary<int, Tuple<string, string>>();

                using (var xmlReader = XmlReader.Create(_filename))
                {
                    if (xDoc == null)
                        xDoc = XDocument.Load(xmlReader);
                    else
                        xmlReader.Close();

                    // Unlike ConvertObjects and ConvertDevices, a missing Objects element is an
                    // error here, because the text scan already found an object to convert.
                    var xObjects = xDoc.Root?.Element(elObjects);
                    if (xObjects == null)
                    {
                        _log.Error("В файле АП отсутствует объект Objectds");
                        throw new Exception("В файле АП отсутствует объект Objectds");
                    }

                    // Шаблоны, которые не удалось загрузить
                    var dupTemplateNames = new List<string>();

                    // Имена файлов шаблонов для конвертируемых устройств (по идентификатору устройства)
                    var cacheUnlucretyTempalte = new Dictionary<int, string>();

                    // Устройства, перекодированные из устаревших объектов
                    Dictionary<int, Tuple<IU_UserId, IU_TData, string>> legacyObjects = new Dictionary<int, Tuple<IU_UserId, IU_TData, string>>();
                    
                    // считываем объекты составляющие объект ИК
                    var xObjectList = xObjects.Elements(elObject).ToArray();
                    // Each object with a definitionId goes into one branch. The 200000 object is
                    // renamed. A type listed in convertDevice gets a template file chosen and
                    // becomes 200400. A type listed in convertNode is recoded through the switch.
                    // Objects matching none of these are left as they are.
                    foreach (var device in xObjectList)
                    {
                        var xDefIdObjectAttr = device.Attribute("definitionId");
                        if (xDefIdObjectAttr == null)
                            continue;

                        int definitionId = (int) xDefIdObjectAttr;

                        if (definitionId == 200000)
                        {
                            device.SetAttributeValue("name", "Феникс V2.1 птица красивая и прекрасная");
                        }
                        else if (convertDevice.ContainsKey(definitionId))
                        {
                            // Записываем наименование файла шаблона
                            var idAttr = device.Attribute("id");
                            // The template file is chosen per device id, because
                            // SelectFileTemplateXml can pick a different file depending on the
                            // device's channel. The type is set to 200400 even when the id
                            // attribute is missing, but no template file is then recorded.
                            if (idAttr != null)
                                cacheUnlucretyTempalte[(int) idAttr] = SelectFileTemplateXml(definitionId, idAttr,
                                    convertDevice[definitionId].Item1, xDoc.Root, xObjectList);

                            // Метка, что устройство преобразовано в шаблонное
                            device.SetAttributeValue("definitionId", 200400);
                        }
                        else
                        {
                            Tuple<IU_UserId, IU_TData, string> legacyObject;
                            if (convertNode.TryGetValue(definitionId, out legacyObject))
                            {
                                // The legacy user id picks the new definitionId. Example: an entry
                                // whose first item is ID_USPD_II turns the object into 200259 and
                                // records it by id for the property pass. Any user id not listed
                                // hits default, whose continue leaves the object unchanged and
                                // unrecorded.
                                switch (legacyObject.Item1)
                                {
                                    case IU_UserId.ID_USPD:
                                        definitionId = 200256;
                                        break;
                                    case IU_UserId.ID_USPD_II:
                                        definitionId = 200259;
                                        break;
                                    case IU_UserId.ID_AIS_USPD:
                                        definitionId = 200277;
                                        break;
                                    case IU_UserId.ID_USPD_II_8S:
                                        definitionId = 200402;
                                        break;
                                    case IU_UserId.ID_BMZFLASH_USPD_M:
                                        definitionId = 200401;
                                        break;
                                    case IU_UserId.ID_KP_AK_IP:
                                        definitionId = 200403;
                                        break;
                                    default:
                                        continue;
                                }
                                // Запоминаем перекодированные устройства
                                var idAttr = device.Attribute("id");
                                if (idAttr != null)
                                    legacyObjects[(int)idAttr] = legacyObject;

                                // Перекодируем тип устройства 
                                device.SetAttributeValue("definitionId", definitionId);
                            }
                        }
                    }

                    var legacyObjectsAny = legacyObjects.Any();

                    // The property pass runs only when some device was templated or recoded.
                    // Otherwise the document is still saved below, carrying just the rename.
                    if (cacheUnlucretyTempalte.Any() || legacyObjectsAny)
                    {
                        var xProperties = xDoc.Root?.Element(elProperties);
                        if (xProperties == null)
                        {
                            _log.Error("В файле АП отсутствует объект Properties");
                            throw new Exception("В файле АП отсутствует объект Properties");
                        }

                        // New property ids start one above the largest existing id. An empty
                        // property list makes Max throw InvalidOperationException, and a property
                        // without an id makes the cast throw.
                        var xPropertyList = xProperties.Elements(elProperty).ToArray();

                        // Максимальный ID свойства
                        int nextIdProperty = xPropertyList.Max(el => (int)el.Attribute("id")) + 1;

                        // Properties are grouped by their ownerId attribute, and each group key is
                        // cast to the owner's object id. Only groups whose owner was recorded
                        // above receive new properties.
                        foreach (var el in xPropertyList.GroupBy(e => e.Attribute("ownerId")))
                        {
                            int deviceId = (int)el.Key;

                            // Устанавливает свойства, как если бы сконвертированное устройство было шаблоном
                            string templateName;
                            // For a templated device, properties 1834, 702 and 348 come from the
                            // template's DeviceInfo. After that, 1787, 1058 and 246 receive the
                            // template name, the title and the template file name. Each
                            // SetPropertyXmlAttr call either updates the matching property in the
                            // group or returns a new one, which is appended to Properties.
                            if (cacheUnlucretyTempalte.TryGetValue(deviceId, out templateName))
                            {
                                //TemplateTitle
                                string nameTitle = null;

                                //TemplateName
                                string nameTemplate = null;

                                try
                                {
                                    // A template whose load has already failed is not retried for
                                    // later devices. The catch below records its name in
                                    // dupTemplateNames, and for those devices info stays null, so
                                    // only the fallbacks apply.
                                    DeviceInfo info = dupTemplateNames.Contains(templateName)
                                        ? null
                                        : _cacheXml.DeviceInfo(templateName);
                                    if (info != null)
                                    {
                                        var fType1834 = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 1834, (int)info.TypeBmrz);
                                        if (fType1834 != null) xProperties.Add(fType1834);
                                        var fType702 = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 702, (int)info.Protocol);
                                        if (fType702 != null) xProperties.Add(fType702);

                                        var fType348 = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 348, info.Modification);
                                        if (fType348 != null) xProperties.Add(fType348);

                                        nameTitle = info.Name;
                                        nameTemplate = info.TemplateCsv;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    dupTemplateNames.Add(templateName);
                                    _log.Error("Ошибка при загрузке файла {0}: {1}", templateName, ex.Message);
                                }

                                // Without template information, the name falls back to the file
                                // name with two extensions stripped. Example:
                                // КПР_01_МЭК104.lib.xml gives КПР_01_МЭК104.
                                if (nameTemplate == null)
                                {
                                    nameTemplate = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(templateName));
                                }

                                var fTemplateName = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 1787, nameTemplate);
                                if (fTemplateName != null) xProperties.Add(fTemplateName);

                                // Without template information, the title is taken from the
                                // convertDevice entry whose file name equals the chosen template
                                // file.
                                if (nameTitle == null)
                                {
                                    nameTitle = convertDevice.FirstOrDefault(o => o.Value.Item1 == templateName).Value.Item2;
                                }

                                var fTemplateTitle = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 1058, nameTitle);
                                if (fTemplateTitle != null) xProperties.Add(fTemplateTitle);

                                var fTemplatePath = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 246, templateName);
                                if (fTemplatePath != null) xProperties.Add(fTemplatePath);

                            }

                            // Устанавливает новые свойства перекодированного устройства
                            else if (legacyObjects.TryGetValue(deviceId, out var legacyObject))
                            {
                                // A recoded legacy device gets its tuple's second item, cast to
                                // int, as property 797, and its third item as property 650.
                                var fMDM = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 797, (int)legacyObject.Item2);
                                if (fMDM != null)
                                    xProperties.Add(fMDM);

                                var fMDM2 = SetPropertyXmlAttr(deviceId, el, ref nextIdProperty, 650, legacyObject.Item3);
                                if (fMDM2 != null)
                                    xProperties.Add(fMDM2);
                            }
                        }
                    }
                }

                // Reaching this point means the text scan found an unconverted file, so the
                // document is saved even when only the rename changed it.
                _log.Info("Преобразование объектов: Обнаружены изменения. Сохранение Адресного пространства");

                using (var xmlWriter = XmlWriter.Create(_filename))
                {
                    xDoc.Save(xmlWriter);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the missing-file and missing-section errors thrown above,
                // is logged by message and rethrown.
                _log.Error("Ошибка конвертирования АП в новый формат: {0}", ex.Message);
                throw ex;
            }
        }

        #region структура адресного пространства

        /// <summary>
        /// загрузка полного комплекта XML элементов (искусственное АП) - последовательная обработка файла для недопущения переполнения памяти, 
        /// поэтому будет считан потом добавлены все необходимые поля по ISTO, и только потом, вернется XDocument
        /// </summary>
        /// <param name="filename">имя файла искусственного адресного пространства</param>
        /// <param name="access">допуск доступа к файлу</param>
        /// <returns>собранное дерево объектов</returns>
        private XDocument LoadAddressSpaceXml(string filename, FileAccess access = FileAccess.Read)
        {
            XDocument res = null;
            if (!File.Exists(filename))
            {
                return res;
            }

            XElement objects = null;
            XElement properties = null;
            XElement relations = null;

            using (var xmlReader = XmlReader.Create(new FileStream(filename, FileMode.Open, access)))
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        //------- корневой узел
                        if (xmlReader.Name != elXmlRoot)
                            continue;
                        using (var subReader = xmlReader.ReadSubtree())
                        {
                            while (subReader.Read())
                            {
                                if (subReader.NodeType != XmlNodeType.Element)
                                    continue;
                                switch (subReader.Name)
                                {
                                    //--- список узлов или ссылок AP
                                    case elObjects:
                                        using (var readerObjSub = subReader.ReadSubtree())
                                        {
                                            objects = XElement.Load(readerObjSub);
                                        }

                                        break;
                                    //------- список конфигурационных параметров на устройствах или каналах АП
                                    case elProperties:
                                        using (var readerPropSub = subReader.ReadSubtree())
                                        {
                                            properties = new XElement(elProperties);
                                            var elements = ReadElements(readerPropSub, elProperty);
                                            properties.Add(elements);
                                        }

                                        break;
                                    //------- список связей объектов
                                    case elRelations:
                                        using (var readerRelSub = subReader.ReadSubtree())
                                        {
                                            relations = XElement.Load(readerRelSub);
                                        }

                                        break;
                                }
                            }
                        }
                    }
                }
            }

            if (objects == null || properties == null || relations == null)
                return res;

            res = new XDocument();
            var xml = new XElement(elXmlRoot);
            xml.Add(objects);
            xml.Add(properties);
            xml.Add(relations);
            res.Add(xml);
            return res;
        }

        #region Вспомогательные функции

        /// <summary>
        /// Элементы из читателя XmlReader
        /// </summary>
        /// <param name="reader">читатель XML</param>
        /// <param name="elementName">имя считываемых элементов</param>
        /// <returns>последовательность считанных элементов</returns>
        public static IEnumerable<XElement> ReadElements(XmlReader reader, string elementName)
        {
            // ReadToFollowing moves to the next element with this name at any depth, so nested
            // elements with the same name are found too. Loading the subtree and then disposing it
            // leaves the outer reader at the end of that element, ready for the next search.
            // Elements are produced lazily, so the reader must stay open until the sequence has
            // been consumed.
            while (reader.ReadToFollowing(elementName))
            {
                XmlReader subtree = null;
                try
                {
                    subtree = reader.ReadSubtree();
                    yield return XElement.Load(subtree);
                }
                finally
                {
                    // The finally block also runs when the consumer stops early and the iterator
                    // is disposed, so no subtree reader is left open.
                    subtree?.Dispose();
                }
            }
        }
        #endregion

        /// <summary>
        /// по содержимому идентификатора объекта и имени объекта проверяется необходимость преобразования объекта 
        /// специальным образом
        /// </summary>
        /// <param name="definitionId">идентификатор объекта</param>
        /// <param name="objectId">атрибут объекта</param>
        /// <param name="objectName">имя объекта</param>
        /// <param name="root">Xml-струиктура</param>
        /// <param name="xObjects">массив значений всех объектов АП</param>
        /// <returns>необходимость преобразования справочного устройства в шаблонное</returns>
        private bool NeedDictionaryDevicesConvertedToTemplate(int definitionId, XAttribute objectId, string objectName, 
            XElement root, XElement[] xObjects)
        {
            string templateCsv;
            // Only device types that ConstsDictionary maps to a template name are candidates. The
            // name is not used here; DicToTemplDevice looks it up again from the definitionId.
            if (!ConstsDictionary.TryGetTemplateDevice((Old_DefinitionIDs)definitionId, out templateCsv))
            {
                return false;
            }

            try
            {
                // Every failure below is thrown into the local catch, which logs it and returns
                // false. A malformed device is therefore skipped instead of stopping
                // ConvertDevices.
                var relations = root?.Element(elRelations);
                if (relations == null)
                    throw new Exception("Отсутствие ссылочных объектов");

                var xIdObject = (int) objectId;
                var arrRel = relations.Elements(elRelation).ToArray();
                // Parent links are the links whose toId equals the device id; both are compared as
                // strings.
                var parents = arrRel.Where(l => l.Attribute("toId")?.Value == objectId.Value).ToArray();
                if (!parents.Any())
                    throw new Exception("Отсутствие родительских объектов для устройства " + objectName);
                bool isTopLevel = false;
                foreach (var parent in parents)
                {
                    // isTopLevel is true only for the last parent link, compared by reference.
                    // Only for that last link is a missing channel link treated as an error.
                    isTopLevel = parents.Last() == parent;

                    var parentId = parent.Attribute("fromId");
                    if (parentId == null)
                        throw new Exception("Отсутствие ID родителя для устройства " + objectName);

                    // получаем родителя устройства, и проверяем, что это агент
                    var xParent = xObjects.FirstOrDefault(o => o.Attribute("id")?.Value == parentId.Value && IsParentAgentObjectMeter(o));
                    // The parent must be an object with that id whose definitionId
                    // IsParentAgentObjectMeter accepts as an agent.
                    if (xParent == null)
                    {
                        // When IsNullOrEmpty reports no object with the parent's id, the link is
                        // ignored and the next parent is tried. When such an object exists but is
                        // not an agent, the device is not converted.
                        var hasClidlren = xObjects.Where(o => o.Attribute("id")?.Value == parentId.Value);
                        if (hasClidlren.IsNullOrEmpty())
                            continue;

                        return false;
                    }

                    // ***************************************** условие остановки (верхнего уровня)

                    var xOtherParent = arrRel.FirstOrDefault(l => l != parent && l.Attribute("fromId")?.Value == parentId.Value);
                    // The channel is any other link that leaves the agent. Example: links 5→10 and
                    // 5→7, with device 10 and agent 5, make object 7 the channel. If 7 exists and
                    // has a definitionId, the device is converted.
                    if (xOtherParent == null)
                    {
                        // Without another link, a parent that is not the last one simply moves on
                        // to the next parent.
                        if (isTopLevel)
                            throw new Exception("Отсутствие ссылки для канала устройства " + objectName);
                    }
                    else
                    {
                        var chanId = xOtherParent.Attribute("toId");
                        if (chanId == null)
                            throw new Exception("Отсутствие ID ссылки для канала устройства " + objectName);

                        var xChannel = xObjects.FirstOrDefault(o => o.Attribute("id")?.Value == chanId.Value);
                        if (xChannel == null)
                            throw new Exception("Отсутствие канала устройства " + objectName);

                        var defIdChanAttr = xChannel.Attribute("definitionId");
                        if (defIdChanAttr == null)
                            throw new Exception("Отсутствие справочного типа для канала устройства " + objectName);

                        // The channel's definitionId only has to be present; its value is not
                        // checked here.
                        return true;
                    }
                }
                // Reached when every parent was either skipped or lacked a channel link without
                // being the last one.
                throw new Exception($"Не установлены связи устройства ({objectName}) с агентом и каналом");
            }
            catch (Exception ex)
            {
                _log.Error("Ошибка специального конвертирования объекта {0} в шаблонное: {1}", objectId, ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Проверка объекта, если это объект-агент устройства (определяется по definitionId)
        /// </summary>
        /// <param name="parentElement">проверяемый родительский объект</param>
        /// <returns>признак объекта-агента</returns>
        private bool IsParentAgentObjectMeter(XElement parentElement)
        {
            if (parentElement == null)
                return false;

            // Casting a missing definitionId throws. Inside
            // NeedDictionaryDevicesConvertedToTemplate's FirstOrDefault, that exception ends in
            // that method's catch, which returns false.
            var def_id = (int)parentElement.Attribute("definitionId");
            // Exactly these five definitionIds count as agents; every other value returns false.
            switch (def_id)
            {
                case 200153:
                case 2000004:
                case 2000008:
                case 2000009:
                case 2000010:
                    {
                        return true;
                    }
            }

            return false;
        }
        #endregion

        /// <summary>
        /// загрузка полной информации шаблонного устройства (с кэшированием)
        /// </summary>
        /// <param name="templateCsv">часть имени файла без расширения</param>
        /// <returns>объект FullInfo шаблонного устройства</returns>
        private DeviceFullInfo LoadFullDeviceInfo(string templateCsv)
        {
            // The cache is created on first use and keyed by template name.
            if (_cacheFullInfoDevices == null)
                _cacheFullInfoDevices = new Dictionary<string, DeviceFullInfo>();
            DeviceFullInfo res;
            if(_cacheFullInfoDevices.TryGetValue(templateCsv, out res))
                return res;
            // Null results are stored too, so a template that failed to load, or a missing
            // _cacheXml, is not retried for later devices of the same type.
            res = _cacheXml?.LoadFullDeviceInfo(ExtensionMain.DicTemplatesDevicesXml(), templateCsv);
            _cacheFullInfoDevices[templateCsv] = res;
            return res;
        }

        /// <summary>
        /// конвертировать справочные устройства в шаблонные
        /// </summary>
        /// <param name="xDoc">XML структура</param>
        /// <param name="deviceId">идентификатор устройства</param>
        /// <param name="err">сообщение об ошибке</param>
        /// <returns>признак успешного преобразования</returns>
        private bool DicToTemplDevice(XDocument xDoc, int deviceId, out string err)
        {
            // Returns false with err describing the first failing step. True means the device, its
            // measurements and its accounting object were all written into xDoc.
            err = string.Empty;

            var res = false;
            // All three sections must exist. If one is missing, the method returns false and err
            // stays empty.
            var xObjects = xDoc?.Root?.Element(elObjects);
            if (xObjects == null)
                return res;
            var xProperties = xDoc?.Root?.Element(elProperties);
            if (xProperties == null)
                return res;
            var xRelations = xDoc?.Root?.Element(elRelations);
            if (xRelations == null)
                return res;

            // The caches are built only on the first call and never cleared, so every later call
            // must pass the same document. Objects, properties and links created later are not
            // entered into the caches; only the id counters advance.
            if (_cacheObjects == null)
            {
                _cacheObjects = new Dictionary<int, XElement>(); 
                foreach (var obj in xObjects.Elements(elObject).ToArray()) 
                {
                    var xIdObjectAttr = obj.Attribute("id");
                    if (xIdObjectAttr == null) continue; 
                    int idObject = (int) xIdObjectAttr;
                    _cacheObjects[idObject] = obj;
                }

                // Ids for new objects start one above the largest cached id. Max throws
                // InvalidOperationException when no object has an id.
                _nextIdObject = _cacheObjects.Keys.Max() + 1;
                GC.Collect();
            }
            if (_cacheProperties == null || _cacheGroupedProperties == null) {
			    _cacheProperties = new Dictionary<int, XElement>();
			    foreach (var p in xProperties.Elements(elProperty).ToArray()) {
				    var xIdPropAttr = p.Attribute("id");
				    if (xIdPropAttr == null) continue;
				    int idProp = (int) xIdPropAttr;
				    _cacheProperties[idProp] = p;
			    }
			    // New property ids continue from the largest existing property id. The same
			    // counter is shared by every device converted through this instance.
			    _nextIdProperty = _cacheProperties.Keys.Max() + 1;
			    // Properties are grouped by owner id, then keyed by definitionId inside each
			    // owner; properties without an ownerId are grouped under 0. Distinct with
			    // ElementDefineEqualityComparer runs before ToDictionary. If two kept properties
			    // of one owner still share a definitionId, ToDictionary throws ArgumentException.
			    _cacheGroupedProperties = _cacheProperties
				    .GroupBy (e => GetOwnerId (e.Value), e => e.Value)
				    .ToDictionary (g => g.Key, g => g.Distinct (new ElementDefineEqualityComparer()).ToDictionary (g1 => (int)g1.Attribute ("definitionId"), g1 => g1));
			    GC.Collect ();
		    }
			
		    // Links are indexed by fromId, so _cacheLinks[deviceId] lists what the device points
		    // to, including its measurement objects.
		    if (_cacheLinks == null) {
			    _cacheLinks = new Dictionary<int, IList<XElement>> ();
			    var rels = xRelations.Elements (elRelation).ToArray ();
			    foreach (var l in rels) {
				    var xFromIdAttr = l.Attribute ("fromId");
				    if (xFromIdAttr == null)
					    continue;
				    int id = (int)xFromIdAttr;
				    IList<XElement> links;
				    if (_cacheLinks.TryGetValue (id, out links))
					    links.Add (l);
				    else
					    _cacheLinks [id] = new List<XElement> {l};
			    }
			    // Link ids continue from the largest existing one. A link without an id makes the
			    // cast throw, and an empty list makes Max throw.
			    _nextIdLink = rels.Max (el => (int)el.Attribute ("id")) + 1;
			    GC.Collect ();
		    }

		    // информация по устройству
		    var deviceDefId = 0;
		    var deviceName = String.Empty;
		    XElement deviceObj = null;
		    // res becomes true only when the device id is found in the object cache. Each later
		    // step can set it back to false.
		    if (_cacheObjects.TryGetValue (deviceId, out deviceObj)) {
			    var xDefIdObjectAttr = deviceObj.Attribute ("definitionId");
			    if (xDefIdObjectAttr != null)
				    deviceDefId = (int)xDefIdObjectAttr;
			    var xNameAttr = deviceObj.Attribute ("name");
			    if (xNameAttr != null)
				    deviceName = xNameAttr.Value;
			    res = true;
		    } 

            if (!res || deviceObj == null)
            {
                err = $"Не удалось найти объект с id={deviceId}";
                return res;
            }

		    string templateCsv;
		    // The template name comes from the device's current definitionId, so this lookup has
		    // to run before the type is switched to 200400.
		    if (!ConstsDictionary.TryGetTemplateDevice ((Old_DefinitionIDs)deviceDefId, out templateCsv)) {
			    res = false;
			    err = $"Не удалось найти имя шаблонного устройства по его объекту в словаре: DefID={deviceDefId}";
			    return res;
		    } 

		    // Template details are loaded once per template name through LoadFullDeviceInfo, which
		    // also remembers failed loads.
		    var dfi = LoadFullDeviceInfo(templateCsv);
		    if (dfi == null)
		    {
		        res = false;
		        err = "Не удалось загрузить шаблонное устройство TemplateCsv=" + templateCsv +
		              " из словаря " + ExtensionMain.DicTemplatesDevicesXml();
		        return res;
		    }

            // Конвертация устройства в шаблонное
            try
            {
                _log.Info("Преобразуем устройство {0} ID=\"{1}\" с типом DefID={2} к типу DefID={3}", deviceName,
                    deviceId, deviceDefId, 200400);
                // From here on the object carries the template type. Later failures return false
                // but do not undo this change in xDoc.
                deviceObj.SetAttributeValue("definitionId", 200400);
            }
            catch (ArgumentException)
            {
                res = false;
            }
		    
		    if (!res)
		    {
			    err = "Не удалось преобразовать объект";
			    return res;
		    }

            // перенос свойств устройства из несовместимых настроек к конфигурации шаблонов
            if (_cacheGroupedProperties.TryGetValue (deviceId, out var deviceProperties)) {
			    // deviceProperties maps a definitionId to the device's property element. When the
			    // device has no cached properties it is null, and both this block and the
			    // accounting transfer below are skipped. Each SetPropertyXml call updates the
			    // existing property of that type in place and returns null, or it returns a new
			    // element owned by deviceId that is appended to Properties.
			    try {
				    // считанный из словаря, шаблон устройства не имеет инф. по версии шаблона
				    var fTemplateName = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1787, templateCsv);
				    if (fTemplateName != null)
				        xProperties.Add(fTemplateName);

                    var fTemplatePath = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 246, dfi.Filename);
                    if (fTemplatePath != null)
                    {
				        xProperties.Add(fTemplatePath);
                        deviceProperties[246] = fTemplatePath;
                    }

                    var fType1834 = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1834, (int)dfi.TypeBmrz);
                    if (fType1834 != null)
                        xProperties.Add(fType1834);
                    var fType702 = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 702, (int)dfi.Protocol);
                    if (fType702 != null)
                        xProperties.Add(fType702);
                    var fModification = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 348, dfi.Modification);
                    if (fModification != null)
                        xProperties.Add(fModification);
			        var fCapabilities = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1843, (int)dfi.Capabilities);
			        if (fCapabilities != null)
                        xProperties.Add(fCapabilities);

                    var fSequenceWords = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1857, dfi.SequenceWords);
                    if (fSequenceWords != null)
                        xProperties.Add(fSequenceWords);
                    var fSequenceBytes = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1858, dfi.SequenceBytes);
                    if (fSequenceBytes != null)
                        xProperties.Add(fSequenceBytes);
			        

                    var fConstant = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1842, dfi.Constant);
                    if (fConstant != null)
                        xProperties.Add(fConstant);

                    // A null Name is skipped. Building a new XAttribute with a null value throws,
                    // and SetAttributeValue with null would remove the value attribute.
                    if (dfi.Name != null)
                    {
                        var fTemplateTitle = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 1058, dfi.Name);
                        if (fTemplateTitle != null)
                            xProperties.Add(fTemplateTitle);
                    }

                    // This repeats property 246 set above. The first call also records the element
                    // in deviceProperties, so this call updates it in place.
                    var fTemplatePath1 = SetPropertyXml(deviceId, deviceProperties, ref _nextIdProperty, 246, dfi.Filename);
                    if (fTemplatePath1 != null)
                        xProperties.Add(fTemplatePath1);
                }
			    catch (Exception ex) {
				    // Any error while writing the template properties makes the method return
				    // false with the generic message below; the exception text is overwritten by
				    // it.
				    res = false;
				    err = "Не удалось перенести настройки свойств из словарного объекта в шаблонный: " + ex.Message;
			    }
		    }

		    if (!res)
		    {
			    err = "Не удалось преобразовать свойства";
			    return res;
		    }

            // существующие измерения устройства по их внутреннему адресу
            Dictionary<string, XElement> existMeasurementsElements = new Dictionary<string, XElement>();
		    // Existing measurements are the device's link targets that pass four tests. Their
		    // definitionId must be a measurement type, its template mapping must not be -1, and
		    // its internal address must not be blank. They are keyed by that address, so a later
		    // measurement with the same address replaces an earlier one.
		    if (_cacheLinks.TryGetValue (deviceId, out var linkMeasurements)) {
			    foreach (var link in linkMeasurements) {
				    var xToIdAttr = link.Attribute ("toId");
				    if (xToIdAttr == null)
					    continue;
				    int id = (int)xToIdAttr;
				    XElement xMeas;
				    if (_cacheObjects.TryGetValue (id, out xMeas)) {
					    var xDefIdObjectAttr = xMeas.Attribute ("definitionId");
					    if (xDefIdObjectAttr != null) {
						    int dId1 = (int)xDefIdObjectAttr;
						    if (MeasurementsDicInfo.IsMeasureDefinition(dId1) &&
						        (int)MeasurementsDicInfo.GetMeasureDefinitionTemplateIU(dId1) != -1) {
							    var mAdapterInAdd = MeasurementsDicInfo.GetMeasureInternalAddress(dId1);
							    if (!string.IsNullOrWhiteSpace(mAdapterInAdd)) {
								    existMeasurementsElements [mAdapterInAdd] = xMeas;
							    }
						    }
					    }
				    }
			    }
		    }

		    // Each existing measurement is matched to the template measurement with the same
		    // internal address. A measurement without a match keeps its old type and properties.
		    foreach (var elemValuePair in existMeasurementsElements) {
			    var measInAddr = elemValuePair.Key;

			    var xMeas = elemValuePair.Value;
		
                var xIdMeasObjectAttr = xMeas.Attribute("id");
                if (xIdMeasObjectAttr == null) continue;

                var xIdMeasObject = (int) xIdMeasObjectAttr;

                // уже заданное описание измерения
                string mDesc = string.Empty;
                // The current description is read before anything changes, so a description that
                // is already set is kept.
                var xDescProp = GetProperty(xIdMeasObject, _cacheGroupedProperties, 1491);
                if (xDescProp != null)
                {
                    var xDescValueAttr = xDescProp.Attribute("value");
                    if (xDescValueAttr != null && !string.IsNullOrWhiteSpace(xDescValueAttr.Value))
                        mDesc = xDescValueAttr.Value;
                }

                var unluckyMeas = dfi.Measurements
                    .Where(m => m.IntAddrInOut == measInAddr);
                if (!unluckyMeas.Any())
                    continue;

                // When several template measurements share the address, the first one is used.
                var metaObj = unluckyMeas.First();

                // The measurement object switches to the type of the matched template measurement.
                xMeas.SetAttributeValue("definitionId", (int) metaObj.DefinitionID);

                if (_cacheGroupedProperties.TryGetValue(xIdMeasObject, out var measProps))
                {
                    try
                    {
                        // адрес измерения
                        var fOutAddr = SetPropertyXml(xIdMeasObject, measProps, ref _nextIdProperty, 650, metaObj.IntAddrInOut);
                        if (fOutAddr != null)
                            xProperties.Add(fOutAddr);

                        // тип измерения
                        if (metaObj.Type == -1)
                        {
                            // A template type of -1 removes property 797 from the document. The
                            // dictionary entry stays, so later lookups through the cache still
                            // return the detached element.
                            RemoveProperty(measProps, 797);
                        }
                        else
                        {
                            var fType = SetPropertyXml(xIdMeasObject, measProps, ref _nextIdProperty, 797, metaObj.Type);
                            if (fType != null)
                                xProperties.Add(fType);
                        }

                        // описание, если оно ранее не было задано
                        if (string.IsNullOrWhiteSpace(mDesc))
                        {
                            var fMeasDesc = SetPropertyXml(xIdMeasObject, measProps, ref _nextIdProperty, 1491,
                                metaObj.Description);
                            if (fMeasDesc != null)
                                xProperties.Add(fMeasDesc);
                        }

                        var fMeasUnit = SetPropertyXml(xIdMeasObject, measProps, ref _nextIdProperty, 211, metaObj.MeasureUnit);
                        if (fMeasUnit != null) xProperties.Add(fMeasUnit);

                        var fNumber = SetPropertyXml(xIdMeasObject, measProps, ref _nextIdProperty, 394, metaObj.Number);
                        if (fNumber != null) xProperties.Add(fNumber);
                    }
                    catch (Exception ex)
                    {
                        res = false;
                        err = "Не удалось перенести настройки измерений из словарного объекта в шаблонный: " + ex.Message;
                        // break ends the measurement loop. res is now false, so the method returns
                        // with the error below once it reaches the check after the new-measurement
                        // loop.
                        break;
                    }
                }
            }

            // измерения шаблона, отсутствующие у устройства
            var undUnluckyMeasAdress = existMeasurementsElements.Keys.ToArray();
            // Template measurements whose DefinitionID is not -1 and whose address no existing
            // measurement holds get new objects. Example: template addresses A, B and C with only
            // A existing leave B and C to be created.
            var notConvMeasurements = dfi.Measurements.Where(m => (int)m.DefinitionID != -1 && !undUnluckyMeasAdress.Any(d => d == m.IntAddrInOut));

            foreach (var mi in notConvMeasurements){

                // создаем объект
                var measObjectId = _nextIdObject;
                // The id is read before CreateObject advances _nextIdObject, so measObjectId is
                // the id the new object receives.
                var objectDevice = CreateObject(ref _nextIdObject, (int) mi.DefinitionID, mi.Name);
                if (objectDevice != null) {
                    xObjects.Add (objectDevice);

                    // создаем связь объекта устройства с объектом-измерением
                    var relObj = CreateLink(ref _nextIdLink, deviceId, measObjectId);
                    // Each new measurement is linked from the device, the same way existing
                    // measurements were found through _cacheLinks.
                    xRelations.Add(relObj);

                    // наполняем объект-измерение свойствами
                    XElement fMeas = null;
                    try {
                        // Passing a null dictionary makes every call create a new property.
                        // Property 44 is written as false with valuetype System.Boolean.
                        fMeas = SetPropertyXml(measObjectId, null, ref _nextIdProperty, 44, false);
                        if (fMeas != null)
                            xProperties.Add(fMeas);
                        // установка внутреннего адреса
                        fMeas = SetPropertyXml(measObjectId, null, ref _nextIdProperty, 650, mi.IntAddrInOut);
                        if (fMeas != null)
                            xProperties.Add(fMeas);
                        // Property 797 is left out when the template type is -1, in line with its
                        // removal from existing measurements.
                        if (mi.Type != -1)
                        {
                            // установка типа измерения
                            fMeas = SetPropertyXml(measObjectId, null, ref _nextIdProperty, 797, mi.Type);
                            if (fMeas != null)
                                xProperties.Add(fMeas);
                        }
                        // установка описания
                        fMeas = SetPropertyXml(measObjectId, null, ref _nextIdProperty, 1491, mi.Description);
                        if (fMeas != null)
                            xProperties.Add(fMeas);
                        // установка номера на бланке физ. величин
                        fMeas = SetPropertyXml(measObjectId, null, ref _nextIdProperty, 394, mi.Number);
                        if (fMeas != null)
                            xProperties.Add(fMeas);
                    }
                    catch (Exception ex) {
                        res = false;
                        err = "Не удалось перенести настройки измерений из словарного объекта в шаблонный: " + ex.Message;
                        break;
                    }
                }
            }

            if (!res)
            {
                err = "Не удалось преобразовать измерения объекта";
                return res;
            }

            // The accounting object takes the next object id, type 200358 and the name Учет ИУ,
            // and is linked from the device.
            var accountingObjectId = _nextIdObject;

            var accountingObject = CreateObject(ref _nextIdObject, 200358, AccountingIU_Name);
            if (accountingObject == null)
            {
                err = $"Не удалось создать объект учета Definition={200358}";
                return res;
            }
            xObjects.Add(accountingObject);
		            
            var ac_rela = CreateLink(ref _nextIdLink, deviceId, accountingObjectId);
            xRelations.Add(ac_rela);

            // соз.учет - установка главного устройства
            if (deviceProperties != null && deviceProperties.Any())
            {
                // Runs only when the device had cached properties; otherwise the accounting object
                // is left without any.
                try
                {
                    // If the device already owns property 704, that property is set to 0 in place
                    // and stays with the device. Otherwise a new 704 owned by the accounting
                    // object is created.
                    var f1 = SetPropertyXml(accountingObjectId, deviceProperties, ref _nextIdProperty, 704, 0);
                    if (f1 != null)
                        xProperties.Add(f1);
                    // Each listed property type moves from the device to the accounting object by
                    // rewriting ownerId. Types the device lacks are skipped, and the dictionary
                    // still files moved properties under the device.
                    ChangeOwnerProperty(deviceProperties, 208, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 818, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1172, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 259, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 269, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1460, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 2238, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1767, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1768, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1769, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1770, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 2237, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1343, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1344, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 421, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 422, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 423, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 940, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1345, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1376, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 431, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1490, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 477, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 481, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 515, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 1855, accountingObjectId);
                    ChangeOwnerProperty(deviceProperties, 729, accountingObjectId);
                }
                catch (Exception ex)
                {
                    res = false;
                    err = "Не удалось перенести настройки учета: " + ex.Message;
                }
            }

            if (!res)
            {
                err = "Не удалось преобразовать настройки учета";
            }
		    // res is false here only when the accounting transfer threw; the earlier failure paths
		    // have already returned.
		    return res;
        }

        #region Вспомогательные фнукции: Замена конфигурации

        /// <summary>
        /// выбор файла шаблона для конвертируемого устройства с учетом канала, через который оно подключено
        /// </summary>
        /// <param name="definitionId">идентификатор типа объекта</param>
        /// <param name="objectId">атрибут идентификатора объекта</param>
        /// <param name="filename">имя файла шаблона по умолчанию</param>
        /// <param name="root">Xml-структура</param>
        /// <param name="xObjects">массив всех объектов АП</param>
        /// <returns>имя файла</returns>
        private string SelectFileTemplateXml(int definitionId, XAttribute objectId, string filename, XElement root, XElement[] xObjects)
        {
            // Only definitionId 200144 can get a different file. Every other type, and every
            // failure below, returns the filename given.
            if (definitionId == 200144)
            {
                try
                {
                    var relations = root.Element(elRelations);
                    if (relations == null) throw new Exception("Отсутствие ссылочных объектов");
                    var arrRel = relations.Elements(elRelation).ToArray();

                    var parents = arrRel.Where(l => l.Attribute("toId")?.Value == objectId.Value).ToArray();
                    if (!parents.Any())
                        throw new Exception("Отсутствие родительских объектов для устройства");

                    // Parents that are not of agent type 200153 are passed over. The first parent
                    // that is such an agent decides the file.
                    foreach (var parent in parents)
                    {
                        var parentId = parent.Attribute("fromId");
                        if (parentId == null)
                            throw new Exception("Отсутствие ID родителя для устройства");

                        // получаем родителя устройства
                        var xParent = xObjects.FirstOrDefault(o => o.Attribute("id")?.Value == parentId.Value);
                        if (xParent == null)
                            throw new Exception("Отсутствие агента для устройства");

                        // Casting a parent without a definitionId throws into the catch, so the
                        // default file is returned.
                        if ((int)xParent.Attribute("definitionId") == 200153)
                        {
                            // The channel is any other link leaving the agent. Example: a channel
                            // with definitionId 200156 keeps the given file, and any other channel
                            // type selects КПР_01_МЭК104.lib.xml.
                            var chanRel = arrRel.FirstOrDefault(l => l != parent && l.Attribute("fromId")?.Value == parentId.Value);
                            if (chanRel == null)
                                throw new Exception("Отсутствие ссылки для канала устройства");

                            var chanId = chanRel.Attribute("toId");
                            if (chanId == null)
                                throw new Exception("Отсутствие ID ссылки для канала устройства");

                            var xChannel = xObjects.FirstOrDefault(o => o.Attribute("id")?.Value == chanId.Value);
                            if (xChannel == null)
                                throw new Exception("Отсутствие канала устройства");

                            var defIdChanAttr = xChannel.Attribute("definitionId");
                            if (defIdChanAttr == null)
                                throw new Exception("Отсутствие канала устройства");

                            // The channel's definitionId is compared as text, so a value like
                            // 0200156 would not match.
                            if (defIdChanAttr.Value == 200156.ToString())
                                return filename;
                            return $@"КПР_01_МЭК104.lib.xml";
                        }
                    }

                    throw new Exception("Не установлены связи устройства с агентом и каналом");
                }
                catch (Exception ex)
                {
                    // The error is logged with the object id, and the default filename is then
                    // returned below.
                    _log.Error("Ошибка специального конвертирования объекта {0} в новый формат: {1}",
                        objectId, ex.Message);
                }
            }
            return filename;
        }
        #endregion

        #region Вспомогательные фнукции: Замена устройств и свойств

        #region Вспомогательные функции: свойства

        /// <summary>
        /// установить значение свойства
        /// </summary>
        /// <param name="elem">существующий элемент, которму нужно установить свойство</param>
        /// <param name="value">значение</param>
        private static void SetIntValue(XElement elem, int value)
        {
            if (elem == null)
                return;

            // A null element, or one without a value attribute, is left as it is. SetValue writes
            // the int as text, for example 300.
            elem.Attribute("value")?.SetValue(value);
        }

        /// <summary>
        /// определить целочисленное значение свойства
        /// </summary>
        /// <param name="elem">свойство</param>
        /// <param name="value">ссылка целочисленного значения</param>
        /// <returns>признак успешного чтения</returns>
        private static bool TryGetIntValue(XElement elem, out int value)
        {
            // value is 0 whenever false is returned: for a missing element or attribute, or for
            // text such as 5.5 that Int32.TryParse rejects. The text 15 gives true and 15.
            value = 0;
            if (elem == null)
                return false;
            var xValueAttr = elem.Attribute("value");
            if (xValueAttr == null)
                return false;
            if (Int32.TryParse(xValueAttr.Value, out value))
                return true;
            return false;
        }

        /// <summary>
        /// получить идентификатор объекта - владельца свойства
        /// </summary>
        /// <param name="elem">элемет свойства</param>
        /// <returns>признак владельца</returns>
        private static int GetOwnerId(XElement elem)
        {
            // Returns 0 for a null element or a missing ownerId. A non-integer ownerId makes the
            // cast throw FormatException.
            if (elem == null)
                return 0;
            var xOwnerIdAttr = elem.Attribute("ownerId");
            if (xOwnerIdAttr == null)
                return 0;
            return (int) xOwnerIdAttr;
        }

        /// <summary>
        /// определение свойства в представлении словаря
        /// </summary>
        /// <param name="objectId">идентификатор объекта - владельца свойства</param>
        /// <param name="grouppedElements">множество владельцевб которые имеют свойства</param>
        /// <param name="type">шаблон свойства</param>
        /// <returns>свойство объекта (null - нет свойства)</returns>
        private static XElement GetProperty(int objectId,
            IDictionary<int, Dictionary<int, XElement>> grouppedElements, int type)
        {
            Dictionary<int, XElement> xProperties;
            XElement res;
            // Two lookups, first by owner and then by property type. A miss at either level
            // returns null.
            if (grouppedElements.TryGetValue(objectId, out xProperties)) {
                if (xProperties.TryGetValue(type, out res))
                    return res;
            }
            return null;
        }

        /// <summary>
        /// определение свойства
        /// </summary>
        /// <param name="objectId">идентификатор объекта - владельца свойства</param>
        /// <param name="grouppedElements">множество владельцевб которые имеют свойства</param>
        /// <param name="type">шаблон свойства</param>
        /// <returns>свойство объекта (null - нет свойства)</returns>
        private static XElement GetProperty(int objectId,
            IEnumerable<IGrouping<XElement, XElement>> grouppedElements, int type)
        {
            foreach (var el in grouppedElements) {
                if ((int)el.Key.Attribute ("ownerId") == objectId) {
                    return el.FirstOrDefault (el1 => (int)el1.Attribute ("definitionId") == type);
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// создать новую связь
        /// </summary>
        /// <param name="linkId">ссылка на идентификатор - после заполнения инкрементруется</param>
        /// <param name="fromID">идентификатор источника связи</param>
        /// <param name="toID">идентификатор цели связи</param>
        /// <returns>новый объект ссылки объектов</returns>
        private static XElement CreateLink(ref int linkId, int fromID, int toID)
        {
            // The id is post-incremented. With linkId 40, the link gets id 40 and the counter
            // becomes 41. relation 0 and k 1 are fixed, and timeinstall is the local time as
            // invariant-culture text.
            return new XElement(elRelation,
                new XAttribute("id", linkId++),
                new XAttribute("fromId", fromID),
                new XAttribute("toId", toID),
                new XAttribute("relation", 0),
                new XAttribute("k", 1),
                new XAttribute("timeinstall",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// создать новый объект
        /// </summary>
        /// <param name="objectId">ссылка на идентификатор - после заполнения инкрементруется</param>
        /// <param name="type">идентификатор типа объекта</param>
        /// <param name="name">имя объекта</param>
        /// <returns>новый объект</returns>
        private static XElement CreateObject(ref int objectId, int type, string name)
        {
            // The id is post-incremented. With objectId 120, the object gets id 120 and the
            // caller's counter becomes 121, which is why callers read the counter before calling.
            return new XElement(elObject,
                new XAttribute("id", objectId++),
                new XAttribute("definitionId", type),
                new XAttribute("name", name));
        }

        /// <summary>
        /// добавить или заменить существующий аргумент
        /// </summary>
        /// <param name="objectId">идентификатор создаваемого или конвертируребого устройства</param>
        /// <param name="xElement">список свойств устройств</param>
        /// <param name="idProperty">ссылка на идентификатор нового свойства унструем. инкремент</param>
        /// <param name="type">идентификатор типа свойства</param>
        /// <param name="value">значение свойства</param>
        /// <returns>новый объект или null если существующий заменен новым значением</returns>
        private static XElement SetPropertyXmlAttr<T>(int objectId, IGrouping<XAttribute, XElement> xElement, ref int idProperty, int type, T value)
        {
            //---- если такое свойство существует, используем его
            var unluckyTemplateLibName = xElement?.FirstOrDefault(el => (int) el.Attribute("definitionId") == type);
            // Matching is by definitionId within the group. An existing property keeps its id,
            // owner, timestamp and valuetype; only its value changes.
            if (unluckyTemplateLibName != null)
            {
                unluckyTemplateLibName.SetAttributeValue("value", value);
                return null;
            }

            //---- создаем новое свойство
            var xProperty = new XElement(elProperty,
                new XAttribute("ownerId", objectId),
                new XAttribute("id", idProperty++),
                new XAttribute("definitionId", type),
                new XAttribute("timestamp",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("quality", 192),
                new XAttribute("value", value),
                new XAttribute("valuetype", typeof(T)));
            // The new property gets quality 192, the current time, and a valuetype equal to the
            // type's full name, such as System.Int32 or System.String. It is returned unattached,
            // so the caller must append it.
            return xProperty;
        }

        /// <summary>
        /// меняет ownerId определенного свойства
        /// </summary>
        /// <param name="xElement">свойства объекта по типу свойства</param>
        /// <param name="type">идентификатор типа свойства</param>
        /// <param name="uOwnerId">идентификатор нового владельца</param>
        private static void ChangeOwnerProperty(IDictionary<int, XElement> xElement, int type, int uOwnerId)
        {
            XElement value;
            if (!xElement.TryGetValue(type, out value))
                return;
            // Only the ownerId attribute changes; the dictionary passed in is not updated.
            value.SetAttributeValue("ownerId", uOwnerId);
        }

        /// <summary>
        /// удаляет определенное свойство
        /// </summary>
        /// <param name="xElement">свойства объекта по типу свойства</param>
        /// <param name="type">идентификатор типа свойства</param>
        private static void RemoveProperty(IDictionary<int, XElement> xElement, int type)
        {
            XElement value;
            if (!xElement.TryGetValue(type, out value))
                return;
            // Remove detaches the element from Properties, but the dictionary entry remains.
            value.Remove();
        }
        /// <summary>
        /// удаляет определенное свойство
        /// </summary>
        /// <param name="xElement">группа свойств объекта</param>
        /// <param name="type">идентификатор типа свойства</param>
        private static void RemoveProperty(IGrouping<XElement, XElement> xElement, int type)
        {
            var value = xElement?.FirstOrDefault(el => (int)el.Attribute("definitionId") == type);
            if (value == null)
                return;
            value.Remove();
        }

        /// <summary>
        /// добавить или заменить существующий аргумент
        /// </summary>
        /// <param name="objectId">идентификатор создаваемого или конвертируребого устройства</param>
        /// <param name="xElement">список свойств устройств</param>
        /// <param name="idProperty">ссылка на идентификатор нового свойства унструем. инкремент</param>
        /// <param name="type">идентификатор типа свойства</param>
        /// <param name="value">значение свойства</param>
        /// <returns>новый объект или null если существующий заменен новым значением</returns>
        private static XElement SetPropertyXml<T>(int objectId, IDictionary<int, XElement> xElement, ref int idProperty, int type, T value)
        {
            //---- если такое свойство существует, используем его
            XElement unluckyTemplateLibName = null;
            // A null dictionary skips the lookup, so a new property is always created. An existing
            // entry has its value replaced, and null is returned.
            if (xElement != null && xElement.TryGetValue (type, out unluckyTemplateLibName)) {
                unluckyTemplateLibName.SetAttributeValue ("value", value);
                return null;
            }

            //---- создаем новое свойство

            var xProperty = new XElement(elProperty,
                new XAttribute("ownerId", objectId),
                new XAttribute("id", idProperty++),
                new XAttribute("definitionId", type),
                new XAttribute("timestamp",
                    DateTime.Now.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("quality", 192),
                new XAttribute("value", value),
                new XAttribute("valuetype", typeof(T)));
            // The new element is not added to the dictionary. A second call for the same type,
            // before the caller records the element there, would create another property.
            return xProperty;
        }
        #endregion
    }
}
