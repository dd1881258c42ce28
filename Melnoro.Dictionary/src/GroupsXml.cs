using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Grid;

namespace Melnoro.Dictionary
{
    /// <summary>
    /// Reads and writes the group-to-template-file map; both methods report failure as false
    /// instead of throwing.
    /// </summary>
    public class GroupsXml
    {
        /// <summary>
        /// Имя файла для Groups.Xml
        /// </summary>
        public const string FileGroupsXml = "Groups.xml";

        /// <summary>
        /// Название тега для xml по группе
        /// </summary>
        private const string GroupXml = "Group";

        /// <summary>
        /// Аттрибут имени
        /// </summary>
        private const string NameXml = "Name";

        /// <summary>
        /// Название тега для xml - файла
        /// </summary>
        private const string FileXml = "File";

        #region Methods

        /// <summary>
        /// Загрузка xml-файла с группами объектов и их соответствием файлам с iu-шаблонами
        /// </summary>
        /// <param name="path">Путь к конфигурационному файлу</param>
        /// <param name="groups">Словарь: имя группы и названия файлов с шаблонами этой группы</param>
        public bool LoadXml(string path, Dictionary<string, HashSet<string>> groups)
        {
            // Any load or parse failure returns false, but groups read before the failure stay in
            // the caller's dictionary.
            try
            {
                if (!File.Exists(path))
                {
                    // A missing file is not an error that throws; the caller only sees false and
                    // an untouched dictionary.
                    return false;
                }

                XDocument xmlGroups = XDocument.Load(path);
                // корень не пустой
                if (xmlGroups.Root != null)
                {
                    // для каждого элемента
                    foreach (XElement groupXml in xmlGroups.Root.Elements(GroupXml))
                    {
                        // есть аттрибут по имени
                        XAttribute groupNameAtt = groupXml.Attribute(NameXml);
                        // Groups without a Name attribute are skipped silently.
                        if (groupNameAtt != null)
                        {
                            // создаем список имен файлов
                            HashSet<string> filesList = new HashSet<string>();
                            // для каждого файла
                            foreach (XElement fileXml in groupXml.Elements(FileXml))
                            {
                                // есть аттрибут по имени файла
                                XAttribute fileNameAtt = fileXml.Attribute(NameXml);
                                // File entries without a Name are dropped; duplicate names
                                // collapse because the set keeps one copy.
                                if (fileNameAtt != null)
                                {
                                    // добавляем имя файла
                                    filesList.Add((string)fileNameAtt);
                                }
                            }
                            // присваиваем запись группы
                            groups[(string)groupNameAtt] = filesList;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Reached on malformed XML or IO errors alike, so the caller cannot tell them
                // apart.
                return false;
            }

            // True also for an empty root or a root with no Group elements, leaving the dictionary
            // unchanged.
            return true;
        }

        /// <summary>
        /// Сохранение xml-файла с группами объектов и их соответствием файлам с iu-шаблонами
        /// </summary>
        /// <param name="path">Путь к конфигурационному файлу</param>
        /// <param name="templateGroups">группы объектов</param>
        public bool SaveToXml(string path, IEnumerable<IObjectBase> templateGroups)
        {
            // The whole tree is built in memory first, so a failure never writes a partial file.
            try
            {
                // корневой тег
                XElement rootMeas = new XElement("Root");

                // для каждой группы создаем тег и сохраняем его имя
                foreach (IObjectBase group in templateGroups)
                {
                    // Duplicate group names are written as separate Group elements; on load the
                    // later one wins.
                    XElement xmlObjectTemplate = new XElement(GroupXml, new XAttribute(NameXml, group.Name));
                    rootMeas.Add(xmlObjectTemplate);
                    // для каждого дочернего объекта iutemplate добавляем имя файла
                    foreach (IObjectBase objFile in group.ChildrenOfType(ObjectConsts.objIU_Templates))
                    {
                        // A leading '*' in the stored file name is stripped before appending the
                        // library suffix, so "*Meters" becomes "Meters.lib.xml"; an empty property
                        // gives ".lib.xml".
                        XElement xmlObject = new XElement(FileXml, new XAttribute(NameXml, objFile.Get<string>(PropertyType.RWS_FILE, string.Empty).TrimStart('*') + ".lib.xml"));
                        xmlObjectTemplate.Add(xmlObject);
                    }
                }

                // формируем путь к файлу
                string pathDir = System.IO.Path.GetDirectoryName(path);
                // For a bare file name the directory is empty, CreateDirectory throws and the
                // method returns false.
                if (!Directory.Exists(pathDir))
                {
                    Directory.CreateDirectory(pathDir);
                }

                // добавляем теги
                XDocument x = new XDocument(rootMeas);
                // сохраняем файл
                x.Save(path);
            }
            catch (Exception)
            {
                return false;
            }

            // Only reached after Save succeeded; an existing file is overwritten.
            return true;
        }

        #endregion
    }
}
