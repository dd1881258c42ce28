/*
 * Base for controller-configuration facades that gather the names of files to send, read them from
 * a working directory and report problems to the controller. Derived classes bind the directory
 * and controller through the protected constructor and add names to Files with FilesAddNotNull or
 * FilesAddRange. FileData() then reads each listed file from Dir into memory. Failures are
 * recorded on the controller with AddProblem, flagged true when building the configuration and
 * false when loading it, and logged at trace level; FixProblemLoad clears a load problem by its
 * text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers;
using Melnoro.Model.KP;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.Common
{
    public class FacadeCfgCommon
    {
        protected readonly string Dir;

        /// <summary>
        /// список файлов которые будут отправлены на загрузку
        /// </summary>
        public readonly HashSet<string> Files;

        /// <summary>
        /// The controller whose agents are pruned and on which problems are recorded; the problem
        /// methods and FileData dereference it.
        /// </summary>
        protected Controller Kp;

        public void RemoveExcessDevices(ICollection<InfoDevice> devices)
        {
            try
            {
                // The agents are copied to a list first, so agent.Remove() can change the
                // controller's agents during the loop. With an empty devices collection, every
                // AgentMeter agent is removed.
                foreach (var agent in Kp.Agents<AgentMeter>().ToList())
                {
                    if (devices.All(dev => dev.Agent != agent))
                    {
                        agent.Remove();
                    }
                }
            }
            catch (Exception e)
            {
                // An exception stops the loop, leaves earlier removals in place and is recorded as
                // a load problem.
                NewProblemLoad(e, "удаления лишних устройств");
            }
        }

        /// <summary>
        ///     Устанавливает неизвестные устройства устройства
        /// </summary>
        /// <param name="kp">Энерготех-с в который нужно запихнуть инфо об устройствах</param>
        /// <param name="devices">Энерготех-с из которого вытаскиваем инфо об устройствах</param>
        /// <param name="detectDeviceTypeHandler">обработчик выбора устройств</param>
        /// <returns>энерготех-с с новой инфой об устройствах</returns>
        public ICollection<InfoDevice> SetUnknownDevices(Controller kp, ICollection<InfoDevice> devices,
            Action<IEnumerable<DeviceDescriptor>> detectDeviceTypeHandler)
        {
            try
            {
                ExtensionsDevice.SetUnknownDevices(kp, devices, detectDeviceTypeHandler);
            }
            catch (Exception e)
            {
                NewProblemLoad(e, "параметров ИУ");
            }
            // The same collection is returned whether or not setting the devices threw.
            return devices;
        }

        protected FacadeCfgCommon(string dir, Controller kp)
        {
            Kp = kp;
            Dir = dir;
            Files = new HashSet<string>();
        }

        /// <summary>
        /// добавление в список Files имени, если оно не пустое
        /// </summary>
        /// <param name="filename">имя файла <see cref="Files"/> </param>
        protected void FilesAddNotNull(string filename)
        {
            if (!string.IsNullOrWhiteSpace(filename))
            {
                // Files is a set, so adding a name that is already listed does nothing.
                Files.Add(filename);
            }
        }

        /// <summary>
        /// добавление в список Files имен
        /// </summary>
        /// <param name="range">enumerable имен файлов которые будут отправлены на загрузку</param>
        protected void FilesAddRange(IEnumerable<string> range)
        {
            // Unlike FilesAddNotNull, this adds null and blank names too; FileData filters out
            // nulls and ToFileData skips blank names.
            foreach (var file in range)
            {
                Files.Add(file);
            }
        }

        /// <summary>
        /// удаляем файл
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="file"></param>
        protected void DeleteFile(string dir, string file)
        {
            // нараставшие файлы
            var fileFull = dir.CombineWin(file);
            try
            {
                // A missing file is not an error, and a failed delete is only logged, not recorded
                // on the controller.
                if (File.Exists(fileFull))
                {
                    File.Delete(fileFull);
                }
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e, "Сбой при очистке кеша для контроллера");
            }
        }

        /// <summary>
        /// Формирование списка пар имя - массив байтов
        /// </summary>
        /// <returns></returns>
        public List<FileData> FileData()
        {
            var files = Files;
            LogManager.GetCurrentClassLogger().Trace("[{0}] Файлы сформированы для отправки, загрузка данных, количество {1}", Kp.Name, files.Count());
            string exceptionMsg;
            // exceptionMsg holds only the last read failure. Files that did read are still
            // returned, and one save problem is recorded if any read failed.
            var dataList = Melnoro.CfgFiles.Common.FileData.ToFileData(Files.Where(f => (f != null)).ToList(), Dir, out exceptionMsg);
            if (!string.IsNullOrWhiteSpace(exceptionMsg))
            {
                NewProblemSave(Kp, exceptionMsg, "перечня файлов");
            }
            return dataList;
        }

        protected void NewProblemSave(Exception e,string textMessage)
        {
            // A null exception gives an empty message in the log.
            NewProblemSave(Kp, e?.Message??string.Empty, textMessage);
        }
        private void NewProblemSave(Controller kp, string exceptionMsg, string textMessage)
        {
            kp.AddProblem(textMessage, true);
            LogManager.GetCurrentClassLogger().
                Trace("Ошибка в формировании конфигурации [{0}: {1}",
                textMessage, exceptionMsg);
        }

        protected void NewProblemLoad(string textMessage)
        {
            NewProblemLoad(null, textMessage);
        }
        protected void NewProblemLoad(Exception e,string textMessage)
        {
            Kp.AddProblem(textMessage, false);
            LogManager.GetCurrentClassLogger().
                Trace("Ошибка в загрузке конфигурации [{0}: {1}",
                textMessage, e?.Message??string.Empty);
        }
        protected void FixProblemLoad(string textMessage)
        {
            FixProblemLoad(null, textMessage);
        }
        private void FixProblemLoad(Exception e,string textMessage)
        {
            if (Kp.FixProblem(textMessage, false))
            {
                LogManager.GetCurrentClassLogger().
                    Trace("Исправлено: Ошибка в загрузке конфигурации [{0}: {1}", textMessage, e?.Message ?? string.Empty);
            }
        }
    }
}
