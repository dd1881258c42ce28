/*
 * Maps controller-relative file names onto a local folder tree under each controller's
 * SettingsFolder, with Cache, Out and Direct subfolders. It saves, reads, checks and deletes files
 * there. Overloads that take IObjectBase look up the Controller through the Workspace from the
 * global service locator, then call the Controller overload. Names pass through
 * FileSrv.GetDstFilePath and are turned into relative backslash paths before being combined. Most
 * operations catch exceptions, log them and return null or nothing. Path expansion in FileExists,
 * ReadFile and ReadFileFromArchive runs outside any try block.
 */
using System;
using System.IO;
using CommonServiceLocator;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.Model.KP;
using Melnoro.Model.Services.FileTransfer;
using Grid;

using NLog;

namespace Melnoro.Model.Services
{
    public static class FileCache
    {
        #region Folders

        public const string DirectFolder = "Direct";
        public const string CacheFolder = "Cache";
        public const string OutCacheFolder = "Out";

        public static string CachePath(IObjectBase @object)
        {
            // If the lookup yields null, the Controller overload returns an empty string.
            var controller = ServiceLocator().GetInstance<Workspace>().ControllerByObject(@object);
            return CachePath(controller);
        }

        #endregion Folders

        public static string DirectPath(string settingsFolderPath)
        {
            // Blank input gives an empty string instead of a Direct path.
            if (string.IsNullOrWhiteSpace(settingsFolderPath))
            {
                return string.Empty;
            }

            return Path.Combine(settingsFolderPath, DirectFolder);
        }

        public static string CachePath(Controller controller)
        {
            // A null controller yields an empty string rather than throwing.
            if (controller == null)
            {
                return string.Empty;
            }

            return Path.Combine(controller.SettingsFolder, CacheFolder);
        }

        public static string OutCachePath(Controller controller)
        {
            if (controller == null)
            {
                return string.Empty;
            }

            return Path.Combine(controller.SettingsFolder, OutCacheFolder);
        }

        public static void CleanCache(KP.Controller controller)
        {
            if (controller == null)
            {
                return;
            }

            // Deletes the whole Cache folder recursively but leaves Out and Direct untouched.
            // Failures are logged with the controller name and swallowed.
            try
            {
                var folder = CachePath(controller);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при очистке кеша для контроллера {0}", controller.Name));
            }
        }

        #region File

        public static bool FileExists(IObjectBase controllerAgent, string fileName, out string filePath)
        {
            var controller = ServiceLocator().GetInstance<Workspace>().ControllerByObject(controllerAgent);
            return FileExists(controller, fileName, out filePath);
        }

        public static bool FileExists(Controller controller, string fileName, out string filePath)
        {
            // The path is produced even when the file is missing, so callers also get the location
            // to write to.
            filePath = ExpandFileName(controller, fileName);
            return File.Exists(filePath);
        }

        public static void SaveFile(IObjectBase controllerAgent, string fileName, byte[] fileContent)
        {
            var controller = ServiceLocator().GetInstance<Workspace>().ControllerByObject(controllerAgent);
            SaveFile(controller, fileName, fileContent);
        }

        public static void SaveDirectFile(string settingsFolder, string fileName, byte[] fileContent)
        {
            // Writes under Direct instead of Cache, using the same name normalization as
            // ExpandFileName. Missing parent folders are created first, and an existing file is
            // overwritten.
            try
            {
                var dstFileName = FileSrv.GetDstFilePath(fileName).Replace('/', '\\').TrimStart('\\');
                var fullfilename = Path.Combine(Path.Combine(settingsFolder, DirectFolder), dstFileName);
                Directory.CreateDirectory(Path.GetDirectoryName(fullfilename));
                File.WriteAllBytes(fullfilename, fileContent);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при сохранении файла {0} в кеше", fileName ?? "filename=null"));
            }
        }

        public static void SaveFile(Controller controller, string fileName, byte[] fileContent)
        {
            try
            {
                // Parent folders are created first so nested names can be written. Any failure is
                // logged and swallowed, so the caller gets no error.
                var expandName = ExpandFileName(controller, fileName);
                Directory.CreateDirectory(Path.GetDirectoryName(expandName));
                File.WriteAllBytes(expandName, fileContent);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при сохранении файла {0} в кеше", fileName ?? "filename=null") );
            }
        }

        public static byte[] ReadFileFromArchive(IObjectBase controllerAgent, string fileNameArchive, string fileName)
        {
            var controller = ServiceLocator().GetInstance<Workspace>().ControllerByObject(controllerAgent);
            return ReadFileFromArchive(controller, fileNameArchive, fileName);
        }

        public static byte[] ReadFile(IObjectBase controllerAgent, string fileName)
        {
            var controller = ServiceLocator().GetInstance<Workspace>().ControllerByObject(controllerAgent);
            return ReadFile(controller, fileName);
        }

        public static byte[] ReadFileFromArchive(Controller controller, string fileNameArchive, string fileName)
        {
            // Returns null both when the archive file is missing and when loading or extraction
            // throws. Otherwise it returns whatever GetFile gives for fileName.
            var expandName = ExpandFileName(controller, fileNameArchive);
            try
            {
                if (!File.Exists(expandName))
                {
                    return null;
                }

                var arch = new TgzPackage(expandName);
                arch.LoadPackage(expandName);
                return arch.GetFile(fileName);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при чтении файла {0} из архива {1} из кеша", fileName, fileNameArchive) );
                return null;
            }
        }

        public static byte[] ReadFile(Controller controller, string fileName)
        {
            var expandName = ExpandFileName(controller, fileName);
            try
            {
                // A missing file returns null rather than throwing, so callers treat null as not
                // cached.
                if (!File.Exists(expandName))
                {
                    return null;
                }

                return File.ReadAllBytes(expandName);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при чтении файла {0} из кеша", fileName) );
                return null;
            }
        }

        public static void RemoveFolder(IObjectBase controller, string folderName)
        {
            RemoveFolder(ServiceLocator().GetInstance<Workspace>().ControllerByObject(controller), folderName);
        }

        public static void RemoveFolder(Controller controller, string folderName)
        {
            try
            {
                // Folder names are normalized like file names, then the folder is deleted with all
                // its contents.
                var expandName = ExpandFileName(controller, folderName);
                if (Directory.Exists(expandName))
                {
                    Directory.Delete(expandName, true);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при удалении папки {0} из кеша", folderName) );
            }
        }

        public static void RemoveDirectFile(string settingsFolder, string fileName)
        {
            try
            {
                // Counterpart of SaveDirectFile: builds the same path and deletes the file only if
                // it exists.
                var dstFileName = FileSrv.GetDstFilePath(fileName).Replace('/', '\\').TrimStart('\\');
                var fullfilename = Path.Combine(Path.Combine(settingsFolder, DirectFolder), dstFileName);
                if (File.Exists(fullfilename))
                {
                    File.Delete(fullfilename);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при удалении файла {0} из кеша", fileName));
            }
        }

        public static void RemoveFile(IObjectBase controller, string fileName)
        {
            RemoveFile(ServiceLocator().GetInstance<Workspace>().ControllerByObject(controller), fileName);
        }

        public static void RemoveFile(Controller controller, string fileName)
        {
            try
            {
                var expandName = ExpandFileName(controller, fileName);
                if (File.Exists(expandName))
                {
                    File.Delete(expandName);
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, string.Format("Сбой при удалении файла {0} из кеша", fileName) );
            }
        }

        public static void RemoveOther(Controller controller, System.Collections.Generic.IEnumerable<string> fileNames)
        {
        }

        public static string ExpandFileName(Controller controller, string fileName)
        {
            // Forward slashes become backslashes and leading backslashes are trimmed, because
            // Path.Combine discards the cache root when its second argument is rooted. For
            // example, if GetDstFilePath returned /cfg/a.txt, the result is the controller's
            // SettingsFolder, then Cache, then cfg\a.txt.
            var dstFileName = FileSrv.GetDstFilePath(fileName).Replace('/', '\\').TrimStart('\\');
            return Path.Combine(CachePath(controller), dstFileName);
        }

        #endregion File

        private static IServiceLocator ServiceLocator()
        {
            // Reads CommonServiceLocator's Current on every call, so the locator must be set
            // before any IObjectBase overload is used.
            return CommonServiceLocator.ServiceLocator.Current;
        }
    }
}
