/*
 * Persists report mementos as XML files under the common documents folder, and arbitrary objects
 * in per-user isolated storage. SaveToXML writes each ReportHandlerMemento as a Memento element
 * with DateHandler, CheckedObjects and Profiles children, and LoadFromXml reads the same layout
 * back into new mementos. The favorites and last-reports lists go through these two, using names
 * from ReportStorage. SaveData and ReadData are a separate pair built on DataContractSerializer in
 * isolated storage. DocumentPath creates the report folder when it is missing, so any call that
 * uses it may create the directory.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.IO.IsolatedStorage;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml;
using Grid;

#endregion

namespace ReportLibrary
{
    public static class ReportSerializeHelper
    {
        public static void SaveToXML(string name, ObservableCollection<ReportHandlerMemento> collection)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // The list name becomes both the root element name and the file name, so it must be a
            // valid XML name.
            XmlElement root = xmlDoc.CreateElement(name);
            xmlDoc.AppendChild(root);

            foreach (ReportHandlerMemento handlerMemento in collection)
            {
                XmlElement memento = xmlDoc.CreateElement("Memento");
                memento.SetAttribute("Name", handlerMemento.Name);
                memento.SetAttribute("ReportType", ((int) handlerMemento.ReportType).ToString());
                // The "g" format is culture dependent and keeps only hours and minutes, so seconds
                // are lost. Loading parses with the current culture, so files read back correctly
                // only under a matching culture.
                memento.SetAttribute("GenerationTime", handlerMemento.GenerationTime.ToString("g"));
                root.AppendChild(memento);

                XmlElement date = xmlDoc.CreateElement("DateHandler");
                // DateHandler is read without a null check, so each memento being saved must have
                // one.
                date.SetAttribute("DateType", ((int) handlerMemento.DateHandler.DateInterval).ToString());
                date.SetAttribute("StartTime", handlerMemento.DateHandler.StartTime.ToString("g"));
                date.SetAttribute("EndTime", handlerMemento.DateHandler.EndTime.ToString("g"));
                memento.AppendChild(date);

                XmlElement objects = xmlDoc.CreateElement("CheckedObjects");
                foreach (int dispatcherId in handlerMemento.CheckedObjects)
                {
                    XmlElement o = xmlDoc.CreateElement("Object");
                    o.SetAttribute("ID", dispatcherId.ToString());
                    objects.AppendChild(o);
                }
                memento.AppendChild(objects);

                XmlElement profiles = xmlDoc.CreateElement("Profiles");
                
                // Each profile row becomes one Profile element; values are written with ToString
                // and read back with Convert.ToInt32.
                foreach (DataRow row in handlerMemento.CheckedProfiles.Rows)
                {
                    XmlElement profile = xmlDoc.CreateElement("Profile");
                    profile.SetAttribute("ChannelId", row["ChannelId"].ToString());
                    profile.SetAttribute("EnergyId", row["EnergyId"].ToString());
                    profile.SetAttribute("Interpretation", row["Interpretation"].ToString());
                    
                    profiles.AppendChild(profile);
                }
                memento.AppendChild(profiles);
            }

            // Saving overwrites any existing file with the same name.
            xmlDoc.Save(Path.Combine(DocumentPath, name + ".xml"));
        }

        public static ObservableCollection<ReportHandlerMemento> LoadFromXml(string name)
        {

            // Builds the same path as DocumentPath but does not create the folder; a missing file
            // simply yields an empty collection.
            string DocPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "VALNEVIA",
                                          "Reports", name + ".xml");

            ObservableCollection<ReportHandlerMemento> handlers = new ObservableCollection<ReportHandlerMemento>();
            if (File.Exists(DocPath))
            {
                try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, external DTDs and entities referenced by the file are not
                    // fetched while loading.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(DocPath);


                    // GetElementsByTagName finds Memento elements at any depth below the root, not
                    // only direct children.
                    foreach (XmlNode menetoXml in xmlDoc.DocumentElement.GetElementsByTagName("Memento"))
                    {
                        ReportHandlerMemento memento = new ReportHandlerMemento();
                        memento.Name = menetoXml.Attributes.GetNamedItem("Name").Value;
                        memento.ReportType =
                            (ReportsTypes) (Convert.ToInt32(menetoXml.Attributes.GetNamedItem("ReportType").Value));
                        memento.GenerationTime = DateTime.Parse(menetoXml.Attributes.GetNamedItem("GenerationTime").Value);
                        // CheckedObjects, Profiles and DateHandler are each optional. When one is
                        // absent, the memento keeps its empty list, its empty table or a null
                        // DateHandler.
                        XmlNode objects = menetoXml.SelectSingleNode("CheckedObjects");

                        if (objects != null)
                        {
                            var o = objects.SelectNodes("Object");

                            if (o != null)
                                foreach (XmlNode node in o)
                                {
                                    // A missing ID attribute or a non-numeric value throws here,
                                    // which ends the whole load in the catch below.
                                    string dispatcherID = node.Attributes.GetNamedItem("ID").Value;

                                    memento.CheckedObjects.Add((Convert.ToInt32(dispatcherID)));
                                }
                        }

                        XmlNode profiles = menetoXml.SelectSingleNode("Profiles");

                        if (profiles != null)
                        {
                            var p = profiles.SelectNodes("Profile");

                            if (p != null)
                                foreach (XmlNode node in p)
                                {
                                    string channelId = node.Attributes.GetNamedItem("ChannelId").Value;
                                    string energyId = node.Attributes.GetNamedItem("EnergyId").Value;
                                    string interpretation = node.Attributes.GetNamedItem("Interpretation").Value;

                                    DataRow row = memento.CheckedProfiles.NewRow();
                                    row["ChannelId"] = Convert.ToInt32(channelId);
                                    row["EnergyId"] = Convert.ToInt32(energyId);
                                    row["Interpretation"] = Convert.ToInt32(interpretation);
                                    memento.CheckedProfiles.Rows.Add(row);
                                }
                        }
                        
                        XmlNode dateNode = menetoXml.SelectSingleNode("DateHandler");
                        if (dateNode != null)
                        {
                            string start = dateNode.Attributes.GetNamedItem("StartTime").Value;
                            string end = dateNode.Attributes.GetNamedItem("EndTime").Value;
                            // DateType is stored as the enum's integer value and cast back. Start
                            // and end are parsed with Convert.ToDateTime in the current culture.
                            var dh = new DateIntervalHandler((DateIntervals)Convert.ToInt32(dateNode.Attributes.GetNamedItem("DateType").Value));
                            dh.StartTime = Convert.ToDateTime(start);
                            dh.EndTime = Convert.ToDateTime(end);
                            memento.DateHandler = dh;
                        }


                        handlers.Add(memento);
                    }
                }
                catch (Exception e)
                {
                    // Any failure shows the error and returns the mementos already added. A bad
                    // entry therefore cuts the list short at that point instead of failing the
                    // caller.
                    MessageBox.Show(e.ToString(), "Ошибка загрузки " + name);
                }

            }

            return handlers;
        }

        public static void SaveData<T>(string fileName, T dataToSave)
        {
            // The store is scoped to the current user and this assembly, so a different user or
            // assembly sees different files.
            using (
                IsolatedStorageFile store = IsolatedStorageFile.GetStore(
                    IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
            {
                try
                {
                    using (
                        IsolatedStorageFileStream stream = store.OpenFile(fileName, FileMode.Create,
                                                                          FileAccess.ReadWrite)
                        )
                    {
                        stream.Flush();
                        DataContractSerializer ser =
                            new DataContractSerializer(typeof(T));

                        ser.WriteObject(stream, dataToSave);
                    }
                }
                catch (Exception e)
                {
                    // Errors are reported by message box and not rethrown, so callers cannot tell
                    // whether the save succeeded.
                    MessageBox.Show("Ошибка работы с хранилищем: " + e.Message);
                }
            }
        }

        public static T ReadData<T>(string fileName)
        {
            using (
                IsolatedStorageFile store = IsolatedStorageFile.GetStore(
                    IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
            {
                // A missing file returns default(T), which is null for reference types.
                if (store.FileExists(fileName))
                {
                    using (IsolatedStorageFileStream stream = store.OpenFile(fileName, FileMode.Open, FileAccess.ReadWrite))
                    {
                        try
                        {
                            DataContractSerializer ser =
                                new DataContractSerializer(typeof(T));

                            T r = (T) ser.ReadObject(stream);
                            return r;
                        }
                        catch (SerializationException)
                        {
                            // The stream is closed first so the file can be deleted. The
                            // unreadable file is then removed and execution falls through to
                            // return default(T).
                            stream.Close();
                            store.DeleteFile(fileName);
                        }
                        catch (Exception)
                        {
                            // Other errors return default(T) but leave the file in place, unlike a
                            // SerializationException.
                            return default(T);
                        }
                        
                    }
                }
                return default(T);
            }
        }

        public static string DocumentPath
        {
            get
            {
                string DocPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                              "VALNEVIA",
                                              "Reports");
                // Creates the folder on first use, so SaveToXML and ClearStorage can rely on it
                // existing.
                if (!Directory.Exists(DocPath))
                {
                    Directory.CreateDirectory(DocPath);
                }
                return DocPath;
            }
        }


        public static ObservableCollection<ReportHandlerMemento> GetFavoritesReports()
        {
            return LoadFromXml(ReportStorage.FavoritReportSaveName);
        }
        public static ObservableCollection<ReportHandlerMemento> GetLastReports()
        {
            return LoadFromXml(ReportStorage.LastReportSaveName);
        }

        /// <summary>
        /// Removes both the favorites and last-reports XML files, either of which may be absent.
        /// Isolated-storage data written by SaveData is not touched.
        /// </summary>
        public static void ClearStorage()
        {
            FileInfo fileInfo = new FileInfo(Path.Combine(DocumentPath, ReportStorage.FavoritReportSaveName + ".xml"));
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }

            fileInfo = new FileInfo(Path.Combine(DocumentPath, ReportStorage.LastReportSaveName + ".xml"));
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
            }
        }
    }
}
