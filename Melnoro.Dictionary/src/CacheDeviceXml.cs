using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Melnoro.Dictionary.Cache;
using OPCBase;
using Melnoro.IKPBasis.KP;

namespace Melnoro.Dictionary
{
    /// <summary>
    ///     Кэш структур прибора из XML-файлов и шаблонов
    ///     Для xml и zip файлов!
    /// </summary>
    public class CacheDeviceXml : IDisposable
    {
        // шаблоны
        private CacheIUTemplates<IObject> _cacheIUTemplates;
        private List<DeviceInfo> _templatesXml;
        private readonly DeviceInfoXmlReader _deviceXmlReader;
        private IEnumerable<IPropertyDefinition> _propertyVersion;
        // Справочник стандартов
        private readonly IDictionary _dictionary;

        public CacheDeviceXml(IDictionary pluginsDictionary)
        {
            _dictionary = pluginsDictionary;

            var nameBase = Path.Combine(ExtensionMain.DicXmlFolder(), "base", AsutpXml.FileAsutp);
            // The reader resolves names and modifications through the ASUTP.xml in the "base"
            // folder of the dictionary directory.
            _deviceXmlReader = new DeviceInfoXmlReader(nameBase, _GetMod, OuterFunctions._FilterNameFunction,
                ExtensionMain._GetNameFunction,
                OuterFunctions._GetExcludedModification);

            Init();
        }

        public void Dispose()
        {
            _propertyVersion = null;
            // After Dispose the cache fields are null, so any later call on this instance fails.
            _templatesXml.Clear();
            _cacheIUTemplates.Dispose();
            _cacheIUTemplates = null;
        }

        private void Init()
        {
            // Deferred LINQ query: it is evaluated against the dictionary on each use in _GetMod,
            // not captured once here.
            _propertyVersion = _dictionary.PropertiesDefinition.Where(p => p.Value.Name == "Версия_ИУ").Select(p => p.Value);
            _templatesXml = new List<DeviceInfo>();
            _cacheIUTemplates = new CacheIUTemplates<IObject>();
        }

        /// <summary>
        /// Returns the value of the first property whose ID matches a "Версия_ИУ" definition.
        /// Yields 0 when none matches or when that value is not an integer, without trying later
        /// properties.
        /// </summary>
        private int _GetMod(IEnumerable<Tuple<int, string>> props)
        {
            foreach (var p in props)
            {
                try
                {
                    if (_propertyVersion.FirstOrDefault(d => d.ID == p.Item1) == null) continue;
                    return int.Parse(p.Item2);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return 0;
        }

        /// <summary>
        ///     Получить DeviceInfo по имени файла
        /// </summary>
        public DeviceInfo DeviceInfo(string filename)
        {
            // Cached by file name; a file without a DeviceInfo is not cached and is read again on
            // every call.
            var xTempl = _templatesXml.Where(d => d.Filename == filename).FirstOrDefault();
            if (xTempl != null)
                return xTempl;

            xTempl = _deviceXmlReader.GetDeviceInfoFromFile(filename, false).FirstOrDefault();
            if (xTempl != null)
                _templatesXml.Add(xTempl);
            return xTempl;
        }

        /// <summary>
        ///     Считывает элементы из xml-> dictionary
        /// </summary>
        /// <param name="path">полный url к файлу (*.xml,*.zip)</param>
        /// <param name="templateCsv"></param>
        public DeviceFullInfo LoadFullDeviceInfo(string path, string templateCsv)
        {
            DeviceFullInfo deviceInfo = null;
            var templates = new List<string>();
            templates.Add(templateCsv);

            var xElements = LoadTemplateDevice(path, templates);
            // Only the first element is used; the single requested template yields at most one.
            if (xElements == null || xElements.Count() == 0)
                return deviceInfo;

            var xElement = xElements.FirstOrDefault();

            deviceInfo = _deviceXmlReader.GetFullDeviceInfo(path, xElement, false);

            return deviceInfo;
        }

        public DeviceInfo LoadDeviceInfo(string path, string templateCsv)
        {
            DeviceInfo deviceInfo = null;
            var templates = new List<string>();
            templates.Add(templateCsv);

            var xElements = LoadTemplateDevice(path, templates);
            if (xElements == null || xElements.Count() == 0)
                return deviceInfo;

            var xElement = xElements.FirstOrDefault();
         
            deviceInfo = _deviceXmlReader.GetDeviceInfo(path, xElement, false);
            
            return deviceInfo;
        }



        /// <summary>
        /// Returns null unless the file name starts with the dictionary-templates prefix and every
        /// requested template was found.
        /// </summary>
        public IEnumerable<XElement> LoadTemplateDevice(string path, IEnumerable<string> templatesCsv)
        {
            var name = Path.GetFileName(path);

            // A bare file name is resolved to a full path before its directory is taken.
            if (path == name) path = ExtensionMain.GetFilename(name);

            if (!name.StartsWith(Properties.Settings.Default.DicTemplatesName))
                return null;

            // The data file sits beside the given one, with the dictionary-templates prefix
            // replaced by the templates prefix; e.g. a name "<Dic>X.zip" reads "<Templates>X.zip"
            // from the same folder.
            var dic = OpcXMLLargeFileLoader
                    .ReadByCSVTemplates(
                        Path.GetDirectoryName(path) + "\\" +
                        name.Replace(Properties.Settings.Default.DicTemplatesName,
                            Properties.Settings.Default.TemplatesName), templatesCsv);
            // Collects right after the large file read to release its memory at once.
            GC.Collect();
            if (dic != null && dic.Count() == templatesCsv.Count())
                return dic.Values.ToList();

            return null;
        }

        /// <summary>
        ///     Считывает элементы из xml-> dictionary
        /// </summary>
        /// <param name="path">полный url к файлу (*.xml,*.zip)</param>
        /// <param name="templatesCsv"></param>
        public bool LoadOpcDevices(string path, IEnumerable<string> templatesCsv)
        {
            var name = Path.GetFileName(path);

            if (path == name) path = ExtensionMain.GetFilename(name);

            if (!name.StartsWith(Properties.Settings.Default.DicTemplatesName))
                return false;

            var result = true;
            var dic = OpcXMLLargeFileLoader
                .ReadByCSVTemplates(
                    Path.GetDirectoryName(path) + "\\" +
                        name.Replace(Properties.Settings.Default.DicTemplatesName,
                            Properties.Settings.Default.TemplatesName),
                    _dictionary,
                    templatesCsv);
          
            // Assumes the loader returns a non-null collection here; a count mismatch means some
            // templates were not found.
            if (dic.Count() != templatesCsv.Count())
                result = false;

            foreach (var iDic in dic)
            {
                var csv = iDic.Key;
                var opc = iDic.Value;
                if (iDic.Value == null)
                {
                    result = false;
                }
                else
                {
                    _cacheIUTemplates.Set(csv, opc);
                }
            }
            GC.Collect();
            return result;
        }

        /// <summary>
        ///     Структура
        /// </summary>
        /// <param name="path">полный url к файлу (*.xml,*.zip)</param>
        /// <param name="templateCsv"></param>
        /// <returns></returns>
        public IObject OpcDevice(string path, string templateCsv)
        {
            IObject result;
            var name = Path.GetFileName(path);
            if (path == name) path = ExtensionMain.GetFilename(name);

            var opcXml = new OpcXml();
            if (name.StartsWith(Properties.Settings.Default.DicTemplatesName))
            {
                var fullName = Path.GetDirectoryName(path) + "\\" +
                               name.Replace(Properties.Settings.Default.DicTemplatesName,
                                   Properties.Settings.Default.TemplatesName);
                if (_cacheIUTemplates.Contains(templateCsv))
                {
                    result = _cacheIUTemplates.Get(templateCsv);
                }
                else
                {
                    result = OpcXMLLargeFileLoader.ReadByCSVTemplate(opcXml, fullName, _dictionary, templateCsv, false);
                    // A null result is cached too, so a missing template is not retried.
                    _cacheIUTemplates.Set(templateCsv, result);
                }
            }
            else if (name.StartsWith(Properties.Settings.Default.TemplatesName))
            {
                if (_cacheIUTemplates.Contains(templateCsv))
                {
                    result = _cacheIUTemplates.Get(templateCsv);
                }
                else
                {
                    result = OpcXMLLargeFileLoader.ReadByCSVTemplate(opcXml, path, _dictionary, templateCsv, false);
                    _cacheIUTemplates.Set(templateCsv, result);
                }
            }
            else
            {
                // Any other file is read whole as a single structure and never cached.
                using (var stream = new FileStream(path, FileMode.Open,
                    FileAccess.Read, FileShare.Read))
                {
                    result = opcXml.Read(stream, _dictionary);
                }
            }

            opcXml = null;
            GC.Collect();
            return result;
        }

        public IEnumerable<DeviceInfo> DeviceInfoToTemplate(string path, bool isUserFile)
        {
            // Extension stripped twice so "name.xml.zip" becomes "name".
            var filename = Path.GetFileNameWithoutExtension(Path.GetFileNameWithoutExtension(path));
            var xTempl = _templatesXml.Where(d => d.Filename == filename).ToList();

            if (xTempl.Count == 0)
            {
                xTempl = _deviceXmlReader.GetDeviceInfoFromFile(path, isUserFile).ToList();
                // Only cached when nothing with this name was cached before; an empty read leaves
                // nothing cached and is repeated.
                _templatesXml.AddRange(xTempl);
            }

            return xTempl;
        }
    }
}
