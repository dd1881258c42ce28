using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using System.Xml.Linq;
using System.Xml.Serialization;
using NLog;
using Melnoro.CfgFiles.Common.Wrappers.Ini;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Strings;
using static Melnoro.CfgFiles.MaxtimeIni.RangesTime;

namespace Melnoro.CfgFiles.MaxtimeIni
{
    /// <summary>
    /// КЦ to *.ini - maxtime
    /// </summary>
    public class MaxtimeIni
    {
        #region Static

        private const string DefaultValue = "00:00:00-00:00:00";

        #endregion

        #region полей

        public TimeRange MinTime;

        /// <summary>
        /// Список интервалов
        /// </summary>
        public List<MaxTimeRange> MaxTimeList = new List<MaxTimeRange>();

        #endregion

        #region методы

        /// <summary>
        /// Загрузка файла
        /// </summary>
        /// <param name="fileName"></param>
        public bool LoadFile(string fileName)
        {
            var iniWrapper = new IniWrapper(fileName);
            if (!iniWrapper.LoadFile())
                return false;

            ReadConfigParams(iniWrapper);
            return true;
        }

        /// <summary>
        /// КОНВЕРТИРОВАТЬ ИЗ ПАРАМЕТРОВ УСТРОЙСТВА В МОДЕЛЬ
        /// </summary>
        public bool ToModel(Controller kp, string dir)
        {
            // The model is updated only after the file loads successfully.
            return LoadFile(dir.CombineWin("/TM/maxtime.ini")) && ToModel(kp);
        }

        /// <summary>
        /// КОНВЕРТИРОВАТЬ ИЗ МОДЕЛИ В ПАРАМЕТРЫ УСТРОЙСТВА
        /// </summary>
        public IEnumerable<string> FromModel(Controller kp, string dir)
        {
            if (!FromModel(kp))
                return Enumerable.Empty<string>();

            const string fileName = "/TM/maxtime.ini";
            LogManager.GetCurrentClassLogger().Info("Формируем файл " + fileName);
            
            SaveToFile(dir.CombineWin(fileName));
            return new[] { fileName };
        }

        /// <summary>
        /// Файл
        /// </summary>
        /// <param name="fileName"></param>
        public void SaveToFile(string fileName)
        {
            try
            {
                WriteConfigParams(fileName);
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Приватный

        /// <summary>
        /// КОНВЕРТИРОВАТЬ ИЗ ПАРАМЕТРОВ УСТРОЙСТВА В МОДЕЛЬ
        /// </summary>
        private bool ToModel(Controller kp)
        {
            kp.SOEV.TimeSyncZoneBegin = MinTime.StartTime;
            kp.SOEV.TimeSyncZoneEnd = MinTime.EndTime;
            return true;
        }

        /// <summary>
        /// КОНВЕРТИРОВАТЬ ИЗ МОДЕЛИ В ПАРАМЕТРЫ УСТРОЙСТВА 
        /// </summary>
        private bool FromModel(Controller kp)
        {
            MinTime.StartTime = kp.SOEV.TimeSyncZoneBegin;
            MinTime.EndTime = kp.SOEV.TimeSyncZoneEnd;
            return true;
        }

        /// <summary>
        /// Разделение time ranges
        /// </summary>
        /// <param name="str"></param>
        private List<string> SplitRangeTime(string str)
        {
            return str.Split(new[] { '-' }).ToList();
        }

        /// <summary>
        /// Разделение зон временных интервалов
        /// </summary>
        /// <param name="str"></param>
        private IEnumerable<string> SplitZonesTime(string str)
        {
            return str.Split(new[] { ',' }).ToList();
        }

        /// <summary>
        /// Перевод в общепринятый формат времени
        /// </summary>
        /// <param name="range"></param>
        private TimeRange ParseStringToTime(List<string> range)
        {
            return new TimeRange()
            {
                StartTime = ParseTime(range.FirstOrDefault()),
                EndTime = ParseTime(range.LastOrDefault())
            };
        }

        /// <summary>
        /// Двойной парсинг
        /// </summary>
        /// <param name="str"></param>
        private DateTime ParseTime(string str)
        {
            DateTime resultTime;
            if (DateTime.TryParseExact(str, "HH:mm:ss", null, DateTimeStyles.None, out resultTime))
                return resultTime;

            if (DateTime.TryParseExact(str, "H:mm:ss", null, DateTimeStyles.None, out resultTime))
                return resultTime;

            // An unparsable time becomes DateTime(1,1,1), so a bad value reads as midnight and
            // never throws.
            return new DateTime(1, 1, 1);
        }

        /// <summary>
        /// Пареснг мин времени
        /// </summary>
        /// <param name="str"></param>
        private TimeRange GetRangeMin(string str)
        {
            // Takes the first and last parts split on '-'; a string without '-' gives the same
            // time for start and end.
            return ParseStringToTime(SplitRangeTime(str));
        }

        /// <summary>
        /// Парсинг макс. интервалов
        /// </summary>
        /// <param name="str"></param>
        private Dictionary<int, TimeRange> GetRangesMax(IEnumerable<string> str)
        {
            // Ranges are numbered from 1 in file order.
            int i = 1;

            return str.ToDictionary(s => i++, s => ParseStringToTime(SplitRangeTime(s)));
        }

        /// <summary>
        /// Секция в дату
        /// </summary>
        /// <param name="section"></param>
        private DateTime ParseSectionToDate(string section)
        {
            // A section such as "03.24" is read as "01.03.24" in day.month.year order with the
            // invariant culture, independent of the system locale.
            return DateTime.ParseExact("01." + section, "dd.MM.yy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Запись интервалов
        /// </summary>
        /// <param name="ranges"></param>
        private string ConvertRangesToString(Dictionary<int, TimeRange> ranges)
        {
            var strRanges = ranges.Values.Aggregate(string.Empty, (current, range) => current + (range + ","));
            // Drops the trailing comma; an empty range set would make this Remove(-1) and throw.
            return strRanges.Remove(strRanges.Length - 1);
        }

        /// <summary>
        /// Считываем конфиг
        /// </summary>
        /// <param name="iniFile"></param>
        private void ReadConfigParams(IniWrapper iniFile)
        {
            MaxTimeList = new List<MaxTimeRange>();

            string s = iniFile.ReadValue("TimeCor", "MinTime", DefaultValue);
            MinTime = GetRangeMin(s);

            foreach (var section in iniFile.Sections())
            {
                // Every section except TimeCor is taken as a month; a missing MaxTime gives three
                // zero ranges.
                string valueMax = iniFile.ReadValue(section, "MaxTime", "00:00:00-00:00:00,00:00:00-00:00:00,00:00:00-00:00:00");

                if (!section.Equals("TimeCor"))
                {
                        var maxTimeRange = new MaxTimeRange()
                        {
                            Date = ParseSectionToDate(section),
                            Ranges = GetRangesMax(SplitZonesTime(valueMax))
                        };

                        MaxTimeList.Add(maxTimeRange);
                    
                }
            }
        }

        /// <summary>
        /// Запись конфига
        /// </summary>
        /// <param name="fileName"></param>
        private void WriteConfigParams(string fileName)
        {
            var iniWrapper = new IniWrapper(fileName);

            iniWrapper.WriteValue("TimeCor", "MinTime", MinTime.ToString(), DefaultValue);

            foreach (MaxTimeRange max in MaxTimeList)
            {
                // Section names are month "MM.yy" in invariant culture, the same form that
                // ParseSectionToDate reads back.
                var section = string.Format(@"{0}.{1}", max.Date.ToString("MM", CultureInfo.InvariantCulture), max.Date.ToString("yy", CultureInfo.InvariantCulture));
                iniWrapper.WriteValue(section, "MaxTime", ConvertRangesToString(max.Ranges));
            }

            iniWrapper.SaveFile();
        }

        #endregion
    }
}
