/*
 * Converts IObject and IProperty instances into the serializable descriptors that SetSpace takes.
 * It also clears old log folders under the common documents path: ClearLogs walks the
 * DebugValneviaDrv folder, deletes subfolders last written before the cutoff, prunes older files
 * inside newer ones and removes folders left empty, swallowing every IO error.
 */
using System;
using System.Linq;
using OPCBase;
using System.IO;
using System.Runtime.CompilerServices;
using Valnevia.OPC.Core;

namespace Valnevia.OPC.Plugin.Om.ObroTia.Interfaces
{
    public static class Utilities
    {
        /// <summary>
        /// ParentId becomes -1 for an object with no parent, Updated is always false, and
        /// Definition.UserID is narrowed to short for Type.
        /// </summary>
        public static ObjectDescriptor ToDescriptor(this IObject @object)
        {
            return new ObjectDescriptor
            {
                Id = @object.ID,
                Number = @object.Number,
                ObjectType = @object.Definition.Type,
                Type = (short)@object.Definition.UserID,
                Updated = false,
                Name = @object.Name,
                ParentId = @object.Parent == null ? -1 : @object.Parent.ID,
                RealId = @object.RealID
            };
        }

        /// <summary>
        /// Copies state field by field, so Owner and Definition must be non-null.
        /// </summary>
        public static PropertyDescriptor ToDescriptor(this IProperty p)
        {
            return new PropertyDescriptor
            {
                Quality = p.Quality.Value,
                Timestamp = p.Timestamp, 
                Season = p.Season,
                Updated = p.Updated,
                OwnerId = p.Owner.ID,
                Id = p.ID,
                TypeId = p.Definition.ID,
                Value = p.Value
            };
        }

        /// <summary>
        /// Joins the CommonDocuments special folder with the relative path from application
        /// settings; as with Path.Combine, a rooted setting would replace the base.
        /// </summary>
        public static String GetValneviaDrvLogsPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), Properties.Settings.Default.ValneviaDrvLogsPath);
        }

        /// <summary>
        /// Compares against local last-write times, so timeX should be local time.
        /// </summary>
        public static void ClearLogs(DateTime timeX)
        {
            ClearLogs(Path.Combine(GetValneviaDrvLogsPath(), "DebugValneviaDrv"), timeX);
        }

        /// <summary>
        /// Only subfolders of path are examined, and files lying directly in path are never
        /// deleted. For example, with a midnight cutoff, a folder last written the evening before
        /// is deleted whole.
        /// </summary>
        private static void ClearLogs(string path, DateTime timeForDelete, bool recursive = true)
        {
            // Any exception from the top-level listing silently abandons the whole pass, while
            // each delete has its own empty catch so one locked entry doesn't stop the rest.
            try
            {
                if (Directory.Exists(path))
                {
                    foreach (string d in Directory.GetDirectories(path))
                    {
                        if (Directory.GetLastWriteTime(d) < timeForDelete)
                        {
                            try
                            {
                                Directory.Delete(d, true);
                            }
                            catch
                            {
                            }
                        }
                        else
                        {
                            if (recursive)
                            {
                                foreach (string f in Directory.GetFiles(d))
                                {
                                    if (Directory.GetLastWriteTime(f) < timeForDelete)
                                    {
                                        try
                                        {
                                            File.Delete(f);
                                        }
                                        catch
                                        {
                                        }
                                    }
                                }
                                ClearLogs(d, timeForDelete);
                                // This check runs after the recursive pass, so a folder that pass
                                // emptied is removed too. AllDirectories means a file at any depth
                                // keeps the folder.
                                if (!Directory.EnumerateFileSystemEntries(d, "*", SearchOption.AllDirectories).Any())
                                {
                                    try
                                    {
                                        Directory.Delete(d, true);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
