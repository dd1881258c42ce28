using System;
using System.Diagnostics;
using System.Linq;
using NLog;
using Grid;
using OPCBase;
using System.Collections.Generic;
using System.IO;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Класс закрывает работу с шаблонами ИУ
    /// </summary>
    public class TemplatesIU
    {
        private readonly DictionaryMelnoro _dictionary;

        #region Шаблоны OPC
        private CacheDeviceXml _cacheXml; 
        #endregion

        #region Параметры
        private const string PatternXml = "*.lib.xml";                                               
        private const string PatternDicXml = "dic_*.lib.xml";  

        private const string NameOtherGroup = "Прочие";
        private const string NameUnknownDevice = "?";

        private const string FolderGroups = "base";
        private const string FileGroups = "Groups.xml";

        private const int IdDeviceType = 200400;
        private const int IdDeviceGroup = 200172;
        private const int IdDeviceGroupExtra = 200248;

        #endregion

        /// <summary>
        /// Конструктор
        /// </summary>
        public TemplatesIU(DictionaryMelnoro dictionary)
        {
            _dictionary = dictionary;
        }

        #region Кэш
        /// <summary>
        /// Очищает кэш шаблонов
        /// </summary>
        public void Clear()
        {
            // Disposing the cache and dropping the reference means the next use of CacheXml builds
            // a fresh cache, so templates are read again from XML after a clear.
            _cacheXml?.Dispose(); _cacheXml = null;
        }

        internal CacheDeviceXml CacheXml  
        {
            // The cache is created lazily on first access and rebuilt after Clear; callers should
            // go through this property rather than the field, which may be null.
            get { return _cacheXml ?? ( _cacheXml = new CacheDeviceXml(_dictionary.PluginsDictionary));  }
        }  
        #endregion

        #region Шаблоны ИУ
        /// <summary>
        /// Сохраняет в файл XML информацию о группах шаблонов ИУ 
        /// </summary>
        /// <param name="templateGroups">Группы шаблонов ИУ</param>
        public void UpdateGroupsXml(IEnumerable<IObjectBase> templateGroups)
        {
            var xml = new GroupsXml();
            // Group lists are always saved to the user folder, never to the base dictionary
            // folder, so the base Groups.xml stays as shipped.
            xml.SaveToXml(Path.Combine(ExtensionMain.UserXmlFolder(), FolderGroups, FileGroups), templateGroups);
        }

        /// <summary>
        /// Обновляет шаблон в файле XML
        /// </summary>
        /// <param name="lastFilename">Последнее имя файла</param>
        /// <param name="device">ИУ Melnoro</param>
        public void UpdateDeviceXml(string lastFilename, IObjectBase device)
        {
            var xml = new DeviceXml();
            xml.UpdateXmlDevice(lastFilename, device);
        }

        /// <summary>
        /// Загружает библиотеку ИУ из XML
        /// </summary>
        /// <param name="templates">Библиотека ИУ в Melnoro</param>
        /// <param name="funcAddObject">Функция добавления объекта</param>
        /// <param name="funcRemoveObject">Функция удаления объекта</param>
        /// <param name="funcAddLink">Функция добавления связи</param>
        public void LoadTemplatesIU(IObjectBase templates, Func<IObjectBase, int, IObjectBase> funcAddObject,
            Action<IObjectBase> funcRemoveObject, Func<IObjectBase, IObjectBase, ILinkBase> funcAddLink)
        {
            var startTime = Stopwatch.StartNew();

            // добавление объекта "Неизвестное"
            var unknownGroup = funcAddObject.Invoke(templates, IdDeviceType);
            unknownGroup.Name = "Неизвестное";

            // создаем словари файлов Groups.xml пользователя и словаря
            Dictionary<string, HashSet<string>> dictFilesBase = new Dictionary<string, HashSet<string>>();
            
            var dictFilesUser = new Dictionary<string, HashSet<string>>();
            var groupsXml = new GroupsXml();
            groupsXml.LoadXml(Path.Combine(ExtensionMain.UserXmlFolder(), FolderGroups, FileGroups), dictFilesUser);

            // The user Groups.xml is read before the base one; the user file decides which group a
            // template belongs to, and the base file only fills in what the user file does not
            // mention.
            groupsXml.LoadXml(Path.Combine(ExtensionMain.DicXmlFolder(), FolderGroups, FileGroups), dictFilesBase);
            if (!dictFilesUser.Any())
            {
                // With no user groups at all, the base dictionary is used as is, by reference, so
                // later changes to dictFilesUser would also change dictFilesBase.
                dictFilesUser = dictFilesBase;
            }
            else
            {
                // объединяем словари файлов пользователя и словаря
                foreach (KeyValuePair<string, HashSet<string>> kvp in dictFilesBase)
                {
                    foreach (string file in kvp.Value)
                    {
                        // ищется файл из главного словаря по всем словарям пользователя
                        if (!dictFilesUser.Any(g => g.Value.Contains(file)))
                        {
                            if (!dictFilesUser.TryGetValue(kvp.Key, out var valueFile))
                            {
                                // A base group missing from the user list is created on demand, so
                                // base groups the user never saw still appear.
                                dictFilesUser[kvp.Key] = valueFile = new HashSet<string>();
                            }
                            valueFile.Add(file); // добавляется основной в словарь пользователя 
                        }
                    }
                }
            }


            // загружаем XML файлы с шаблонами ИУ в Melnoro
            int countFiles = 0;

            string folderUser = ExtensionMain.UserXmlFolder();
            // A missing folder is skipped quietly, so the load still runs and only the count in
            // the trace message is lower.
            if (Directory.Exists(folderUser))
            foreach (var fileName in Directory.GetFiles(folderUser, PatternXml))
            {
                LoadXmlTemplate(fileName, funcAddObject, funcAddLink, dictFilesUser, templates, true);
                countFiles++;
            }

            string folderBase = ExtensionMain.DicXmlFolder();
            if (Directory.Exists(folderBase))
            foreach (var fileName in Directory.GetFiles(folderBase, PatternDicXml))
            {
                LoadXmlTemplate(fileName, funcAddObject, funcAddLink, dictFilesUser, templates, false);
                countFiles++;
            }

            LogManager.GetCurrentClassLogger().Trace($@"Загрузка {countFiles} файлов с шаблонами ИУ XML завершена, потрачено {startTime.ElapsedMilliseconds} мс");
        }

        public bool LoadTemplates(string filename, IEnumerable<string> templatesCsv)
        {
            return CacheXml.LoadOpcDevices(filename, templatesCsv);
        }

        /// <summary>
        /// Загружает шаблоны устройств связи из XML в базу Melnoro без флагов контроля и измерений
        /// </summary>
        /// <param name="filename">Имя файла с шаблонами</param>
        /// <param name="device">Устройство в Melnoro</param>
        /// <param name="isUserFile">Файл от пользователя</param>
        public OPCBase.IObject LoadXmlToObject(string filename, IObjectBase device, bool isUserFile)
        {
            try
            {
                // Upper-casing the template name matches the cache rule that keys are template
                // names in upper case.
                string templateCsv = device.Get<string>(Grid.PropertyType.TemplateCsv, string.Empty).ToUpper();
                OPCBase.IObject template = this.CacheXml.OpcDevice(filename, templateCsv);
                
                var devices = CacheXml.DeviceInfoToTemplate(filename, isUserFile);
                // A user file counts as holding a single template, so its first entry is taken; a
                // base file may hold several and is searched by template name. If nothing matches,
                // info is null, InfoToDevice throws, and the error is logged below with null
                // returned.
                DeviceInfo info = 
                    isUserFile || string.IsNullOrWhiteSpace(templateCsv) ? 
                        devices.FirstOrDefault() : 
                        devices.FirstOrDefault(d => d.TemplateCsv == templateCsv);

                InfoToDevice(device, info);

                return template;
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger().Error("XML (" + filename + "): Шаблон не загрузился - " +
                                                         exception.Message);
            }

            return null;
        }

        /// <summary>
        /// Загружает файл с шаблонами ИУ
        /// </summary>
        /// <param name="filename">XML файл</param>
        /// <param name="funcAddObject">Ф-ция добавления объекта</param>
        /// <param name="funcAddLink">Ф-ция добавления связи</param>
        /// <param name="groupsFiles">Словарь, файлы сгруппированы по группам</param>
        /// <param name="templates">Корневой элемент библиотеки шаблонов ИУ</param>
        /// <param name="isUserFile">Загружается из пользовательской папки?</param>
        private void LoadXmlTemplate(string filename, Func<IObjectBase, int, IObjectBase> funcAddObject,
            Func<IObjectBase, IObjectBase, ILinkBase> funcAddLink, Dictionary<string, HashSet<string>> groupsFiles,
            IObjectBase templates, bool isUserFile)
        {
            try
            {
                IEnumerable<DeviceInfo> devices = CacheXml.DeviceInfoToTemplate(filename, isUserFile);

                foreach (var info in devices)
                {
                    // The inner try keeps one broken entry from stopping the rest of the file; the
                    // outer try catches failures in reading the file itself.
                    try
                    {
                        // Имя файла имя шаблона. Для обычных файлов выбирается один шаблон, 
                        // поэтому имя файла и имя шаблона идентичны. Так что нам известно имя шаблона.
                        // Мы не можем привязать одну папку к один шаблон, так как по одному шаблону 
                        // может быть несколько групп.
                        string templateCsv = isUserFile ? filename.CutExtensions() : info.TemplateCsv;
                        IObjectBase group = SelectGroupIu(templateCsv, groupsFiles, funcAddObject, templates);

                        IObjectBase device = funcAddObject.Invoke(group, IdDeviceType);
                        InfoToDevice(device, info);
                    }
                    catch (Exception exception)
                    {
                        LogManager.GetCurrentClassLogger().Error(
                            $"DeviceInfo ({info.Name}) не загружен из-за ошибки: - {exception.Message}");
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.GetCurrentClassLogger()
                    .Error($"XML ({filename}): файл шаблонов не загрузился - {exception.Message}");
            }
        }

        private static void InfoToDevice(IObjectBase device, DeviceInfo deviceInfo)
        {
            device.Name = deviceInfo.Name;
            // The description joins the name and the extra name through GetFullNameDevice, while
            // the object name stays the plain name.
            device.Set(Grid.PropertyType.Description, ExtensionMain.GetFullNameDevice(deviceInfo.Name, deviceInfo.NameExtra));
            device.Set(Grid.PropertyType.FileName, deviceInfo.Filename);
            device.Set(Grid.PropertyType.TemplateCsv, deviceInfo.TemplateCsv);
            device.Set(Grid.PropertyType.TypeBMRZ, deviceInfo.TypeBmrz);
            device.Set(Grid.PropertyType.MODIFICATION, deviceInfo.Modification);
            device.Set(Grid.PropertyType.PROTOCOL, deviceInfo.Protocol);
            device.Set(Grid.PropertyType.LOCATION, deviceInfo.Location);
            device.Set(Grid.PropertyType.CompanyName, deviceInfo.CompanyName);
            device.Set(Grid.PropertyType.GroupsDevice, deviceInfo.NameGroup);
            device.Set(Grid.PropertyType.Capabilities, deviceInfo.Capabilities);
        }

        /// <summary>
        /// Загружает шаблоны ИУ в объект Melnoro из XML (из пользовательских и системных папок)
        /// </summary>
        /// <param name="device">ИУ куда загружать</param>
        /// <param name="templateType">Старая информация о шаблоне БД Melnoro (COL1 -имя файла)</param>
        /// <param name="funcAddObject">Функция добавления объекта</param>
        /// <param name="funcAddIfNotExistObject">Функция добавления объекта в EtalonMelnoroDocument</param>
        /// <returns></returns>
        public bool LoadXmlMeasuresToObject(IObjectBase device, IObjectBase templateType, Func<IObjectBase, int, IObjectBase> funcAddObject, Func<IObjectBase, int, IObjectBase> funcAddIfNotExistObject = null)
        {
            // Имя шаблона == имя ИУ
            device.Name = templateType.Name;
            
            string templateCsv = device.Get(Grid.PropertyType.TemplateCsv, string.Empty).ToUpper();
            string name = templateType.GetFilename();

            var startTime = System.Diagnostics.Stopwatch.StartNew();
            // Ищем шаблон ИУ в системных файлах или устанавливаем шаблон, выбраный пользователем
            OPCBase.IObject template = name.IsTemplateDevice() ? CacheXml.OpcDevice(name, templateCsv) : null;

            if (template != null)
            {
                LogManager.GetCurrentClassLogger().Trace($"Templates.Load: Шаблон \"{templateCsv}\" загружен , потрачено {startTime.ElapsedMilliseconds} мс");
                LoadXmlMeasuresToObject(device, template, funcAddObject, funcAddIfNotExistObject);
                return true;
            }
            
            LogManager.GetCurrentClassLogger().Error($"Templates.Load: Не удалось загрузить шаблон \"{templateCsv}\"");
            return false;
        }

        /// <summary>
        /// Загружает шаблон ИУ в объект Melnoro из OPCBase.IObject
        /// </summary>
        /// <param name="device">ИУ куда загружать</param>
        /// <param name="opcDevice">OPC устройство из которого загружать</param>
        /// <param name="funcAddObject">Функция добавления объекта</param>
        /// <param name="funcAddIfNotExistObject">Функция добавления объекта в EtalonMelnoroDocument</param>
        public void LoadXmlMeasuresToObject(IObjectBase device, OPCBase.IObject opcDevice, Func<IObjectBase, int, IObjectBase> funcAddObject, Func<IObjectBase, int, IObjectBase> funcAddIfNotExistObject = null)
        {
            // Null input is ignored with no error, unlike the bool overload, which logs a failure.
            if (device == null || opcDevice == null) return;

            // Properties come first, then child-node properties, then measurements; measurements
            // may depend on what the earlier steps set up on the device.
            DeviceXml.LoadPropertiesFromDeviceNodeOpc(device, opcDevice, funcAddObject);
            DeviceXml.LoadPropertiesFromOtherDeviceChildNodesOpc(device, opcDevice, funcAddObject);
            DeviceXml.LoadMeasurementsFromDeviceNodeOpc(device, opcDevice, _dictionary.Adapter, funcAddObject, funcAddIfNotExistObject);
        }

        private IObjectBase SelectGroupIu(string csvTemplate, Dictionary<string, HashSet<string>> groupsFiles, Func<IObjectBase, int, IObjectBase> funcAddObject, IObjectBase templates)
        {
            // The first group whose file list holds this template, compared without extensions,
            // wins; with no match Key is null and the name falls back to "?".
            var group = groupsFiles.FirstOrDefault(grp => grp.Value.Any(value => value.CutExtensions() == csvTemplate));
            string name = group.Key ?? NameUnknownDevice;

            var groups = templates.Children(g => g.Definition.ID == IdDeviceGroup || g.Definition.ID == IdDeviceGroupExtra);
            // Names starting with "?" all map to the "Прочие" group, so unknown templates collect
            // under one group instead of one group each.
            var groupObj = name.StartsWith(NameUnknownDevice) ? groups.FirstOrDefault(g => g.Name == NameOtherGroup) : groups.FirstOrDefault(g => g.Name == name);
            if (groupObj == null)
            {
                // A missing group is created under the root with the main group type, never the
                // extra type, and is then found by name on later calls.
                groupObj = funcAddObject.Invoke(templates, IdDeviceGroup);
                groupObj.Name = name.StartsWith(NameUnknownDevice) ? NameOtherGroup : name;
            }

            return groupObj;
        }
        #endregion
    }
}
