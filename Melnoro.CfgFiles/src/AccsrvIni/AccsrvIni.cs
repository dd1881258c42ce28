/*
 * Reads and writes the accsrv.ini file under a directory's TM folder, mapping it onto a controller
 * model in both directions. The Main section holds the storage depth and size settings, and each
 * other section holds the queue flags of the center channel whose NumberSection matches the
 * section name. ToModel returns false without touching the model if the file fails to load.
 * FromModel writes every value into one wrapper and saves it once, returning the relative path of
 * the file. Main-section integers are read through GetValue, which falls back to the property
 * default and caps the value at its maximum.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers;
using Melnoro.Strings;

namespace Melnoro.CfgFiles.AccsrvIni
{
    /// <summary>
    /// Конфигурация для файлов accsrv.ini
    /// </summary>
    public class AccsrvIni
    {
        /// <summary>
        /// Конвертация в модель
        /// </summary>
        /// <param name="kp"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public bool ToModel(Controller kp, string dir)
        {
            var ini = new IniWrapper(dir.CombineWin("/TM/accsrv.ini"));
            if (!ini.LoadFile())
            {
                return false;
            }
            // The centers are copied to an array once, so every section lookup below searches the
            // same snapshot.
            var channels = kp.Channels.Centers.ToArray();
            foreach (string section in ini.Sections())
            {
                // Any section other than Main is treated as a channel number; a section with no
                // matching channel is skipped silently.
                if (section == MainSection)
                {
                    var storage = kp.Storage;
                    var cf = storage.Properties;
                    storage.DayStorageDeep = GetValue(ini, "DemandDays", cf.DayStorageDeep);
                    storage.MonthStorageDeep = GetValue(ini, "DemandMonths", cf.MonthStorageDeep);
                    storage.YearStorageDeep = GetValue(ini, "DemandYears", cf.YearStorageDeep);
                    storage.ArchiveStorageSize = GetValue(ini, "SizeArhivs", cf.ArchiveStorageSize);
                    storage.DataQueueStorageSize = GetValue(ini, "SizeEvents", cf.DataQueueStorageSize);
                    storage.EventLogStorageSize = GetValue(ini, "SizeJournals", cf.EventLogStorageSize);
                    storage.IndicationStorageSize = GetValue(ini, "SizeDemands", cf.IndicationStorageSize);
                    storage.LogStorageSize = GetValue(ini, "SizeDebugs", cf.LogStorageSize);
                }
                else
                {
                    // The match is a plain string comparison: section "3" matches a channel whose
                    // NumberSection prints as "3". If several channels match, FirstOrDefault takes
                    // the first.
                    var channel = channels.FirstOrDefault(ch => ch.NumberSection.ToString() == section);
                    if (channel != null)
                    {
                        var q = channel.Queue;
                        q.CommProfile = ini.ReadValue(section, "Prof", false);
                        q.TechProfile = ini.ReadValue(section, "Short", false);
                        q.DayData = ini.ReadValue(section, "Day", false);
                        q.MonthData = ini.ReadValue(section, "Month", false);
                        q.AuxData = ini.ReadValue(section, "Aux", false);
                        // EventLog is set if either key is set. FromModel writes the same value to
                        // both keys, so a round trip keeps the two keys equal.
                        q.EventLog = ini.ReadValue(section, "Event", false) || ini.ReadValue(section, "Error", false);
                        q.BuiltInTS = ini.ReadValue(section, "TC", false);
                        q.IUParams = ini.ReadValue(section, "Param", false);
                        q.ControlDb = ini.ReadValue(section, "Overflow", true);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Конвертация из модели
        /// </summary>
        /// <param name="kp"></param>
        /// <param name="dir"></param>
        /// <returns></returns>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            string picWithRelativePath = "/TM/accsrv.ini";
            LogManager.GetCurrentClassLogger().Info($"Формируем файл {picWithRelativePath}");

            var ini = new IniWrapper(dir.CombineWin(picWithRelativePath));

            ini.WriteValue(MainSection, "DemandDays", kp.Storage.DayStorageDeep);
            ini.WriteValue(MainSection, "DemandMonths", kp.Storage.MonthStorageDeep);
            ini.WriteValue(MainSection, "DemandYears", kp.Storage.YearStorageDeep);
            ini.WriteValue(MainSection, "SizeArhivs", kp.Storage.ArchiveStorageSize);
            ini.WriteValue(MainSection, "SizeEvents", kp.Storage.DataQueueStorageSize);
            ini.WriteValue(MainSection, "SizeJournals", kp.Storage.EventLogStorageSize);
            ini.WriteValue(MainSection, "SizeDemands", kp.Storage.IndicationStorageSize);
            ini.WriteValue(MainSection, "SizeDebugs", kp.Storage.LogStorageSize);

            foreach (var channel in kp.Channels.Centers.ToArray())
            {
                var section = channel.NumberSection.ToString();
                var q = channel.Queue;
                // Name is written for each channel but is not read back by ToModel.
                ini.WriteValue(section, "Name", channel.Name);
                ini.WriteValue(section, "Prof", q.CommProfile);
                ini.WriteValue(section, "Short", q.TechProfile);
                ini.WriteValue(section, "Day", q.DayData);
                ini.WriteValue(section, "Month", q.MonthData);
                ini.WriteValue(section, "Aux", q.AuxData);
                ini.WriteValue(section, "Event", q.EventLog);
                ini.WriteValue(section, "Error", q.EventLog);
                ini.WriteValue(section, "TC", q.BuiltInTS);
                ini.WriteValue(section, "Param", q.IUParams);
                ini.WriteValue(section, "Overflow", q.ControlDb);
            }
            // The writes above reach disk only at this point.
            ini.SaveFile();
            // The path returned is the relative one, not the full path combined with dir.
            return new[] { picWithRelativePath };
        }

        private int GetValue(IniWrapper ini, string section, Grid.IPropertyBase property)
        {
            // The default is converted with Convert.ToInt32, which throws if it cannot be
            // converted to int.
            var defaultValue = System.Convert.ToInt32(property.Definition.DefaultValue);
            // The parameter named section is really the key; the section read is always
            // MainSection. Only the upper bound is applied: with default 30 and MaxValue 60, a
            // file value of 100 gives 60 and a missing key gives 30.
            return (int)(System.Math.Min(ini.ReadValue(MainSection, section, defaultValue), property.Definition.MaxValue));
        }

        /// <summary>
        /// The same section name is used for both reading and writing, so the two directions stay
        /// in step.
        /// </summary>
        private const string MainSection = "Main";
    }
}
