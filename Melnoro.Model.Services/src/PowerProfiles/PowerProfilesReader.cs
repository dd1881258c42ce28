/*
 * Reads daily power-profile archives from an IEC controller and turns them into per-minute records
 * keyed by time. PowerProfilesReader.Run walks each calendar day of the requested RangeDate and
 * fetches that day's archive file through IECConnectionService. It keeps a copy under the
 * controller's settings folder and parses the bytes into ArchRecord entries. Each entry holds a
 * Group_Energy of impulse counts together with decoded state flags. Results collect in AllRecords,
 * which callers read after completion. Each day read, found or not, advances one stage, and an
 * exception while parsing ends the run as failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Grid;
using Melnoro.IKPBasis.IKP;
using CommonServiceLocator;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Strings.Properties;
using Melnoro.Model.KP;
using NLog;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.Services.PowerProfiles
{
    /// <summary>
    /// Date-time interval whose ends are both included; AddHours is its only change and shifts both
    /// ends together.
    /// </summary>
    public class RangeDate
    {
        #region .ctor

        /// <summary>
        /// Copies the two ends, so later shifts of either range do not affect the other; a null
        /// argument throws on access.
        /// </summary>
        public RangeDate(RangeDate rDate)
        {
            _begin = rDate.Begin;
            _end = rDate.End;
        }

        /// <summary>
        /// The ends are not checked: if begin is after end, Contains is always false and TotalDays
        /// is negative.
        /// </summary>
        public RangeDate(DateTime begin, DateTime end)
        {
            _begin = begin;
            _end = end;
        }

        #endregion
        
        #region Наружу

        public bool Contains(DateTime dateTime)
        {
            return dateTime >= _begin && dateTime <= _end;
        }

        /// <summary>
        /// Fractional days; 00:00 to 12:00 of the same day gives 0.5.
        /// </summary>
        public double TotalDays()
        {
            return (_end - _begin).TotalDays;
        }

        /// <summary>
        /// A negative value shifts the range back; a shift past the DateTime limits throws.
        /// </summary>
        public void AddHours(double value)
        {
            _begin = _begin.AddHours(value);
            _end = _end.AddHours(value);
        }       
        
        #endregion

        #region Наружу - Свойства

        public DateTime Begin
        {
            get
            {
                return _begin;
            }
        }

        public DateTime End
        {
            get
            {
                return _end;
            }
        }
        
        #endregion        

        #region Private data
        
        private DateTime _begin;
        private DateTime _end;        

        #endregion
    }

    /// <summary>
    /// One minute of a power profile: energy counts, a coefficient, the time-zone hour, the tariff,
    /// two profile period values and state flags decoded from a mask.
    /// </summary>
    public class ArchRecord
    {
        /// <summary>
        /// Bit values tested against the low byte of the mask character passed to the constructor.
        /// </summary>
        public enum MaskState
        {
            NotFull = 1,
            CorrectTime = 2,
            ON = 4,
            TimeZone = 8
        }

        #region .ctor

        /// <summary>
        /// Stores the raw values, splits maskState into four flags, and marks the record as empty
        /// data when all four energy counts are zero.
        /// </summary>
        public ArchRecord(Group_Energy energy, Int64 coeff, byte hourTZ, byte tarif, char periodProfile1, char periodProfile2, char maskState)
        {
            _energy = energy;
            _coeff = coeff;
            _hour_TZ = hourTZ;
            _tarif = tarif;
            _period_profile1 = periodProfile1;
            _period_profile2 = periodProfile2;

            // BitConverter gives the character's bytes in machine order; on a little-endian
            // machine the first one is the low byte that carries the flags. Example: a mask of 5
            // sets NotFull and ON.
            byte[] temp = BitConverter.GetBytes(maskState);
            if(temp.Length <= 1)
            {
                return;
            }

            _not_full = (temp[0] & Convert.ToByte(MaskState.NotFull)) != 0; 
            _correct_time = (temp[0] & Convert.ToByte(MaskState.CorrectTime)) != 0; 
            _on = (temp[0] & Convert.ToByte(MaskState.ON)) != 0; 
            _time_zone = (temp[0] & Convert.ToByte(MaskState.TimeZone)) != 0;
            _empty_data = _energy.IsEmpty;
        }
        
        #endregion

        #region Наружу

        /// <summary>
        /// Joins the texts of the set flags with commas, in the order NotFull, CorrectTime, ON;
        /// TimeZone adds nothing. With no flag set it returns an empty string, and for mask 5 it
        /// returns the NotFull and ON texts.
        /// </summary>
        public string GetState()
        {            
            string temp = string.Empty;
            if(NotFull)
            {
                temp += (temp.IsNullOrEmpty() ? "" : ",") + "неполный срез";
            }

            if(CorrectTime)
            {
                temp += (temp.IsNullOrEmpty() ? "" : ",") + "корректировка";
            }

            if(ON)
            {
                temp += (temp.IsNullOrEmpty() ? "" : ",") + "перезагрузка";
            }

            return temp;
        }

        /// <summary>
        /// Labels where a run of empty records starts or ends, judged from the neighbouring
        /// records. With no previous record, it returns the first-record text and also sets Coeff
        /// to 0. An empty record after a non-empty one, or any call with startEmpty, gets the start
        /// text. An empty record after an empty one gets the end text when the next record is
        /// missing or non-empty or isEndEmpty is set. A single empty record between two full ones
        /// gets only the start text, because that branch is checked first.
        /// </summary>
        public string GetChangedState(ArchRecord prevRecord = null, ArchRecord nextRecord = null, bool startEmpty = false, bool isEndEmpty = false)
        {
            string temp = string.Empty;                       

            if(prevRecord == null)
            {
                temp = "первый срез";
                _coeff = 0;

                return temp;
            }

            if(startEmpty || (EmptyData && (prevRecord == null || (prevRecord != null && !prevRecord.EmptyData))))
            {
                temp += "начало недост. данных";
            }
            else if(EmptyData)
            {
                if(isEndEmpty || nextRecord == null || (nextRecord != null && !nextRecord.EmptyData))
                {
                    temp += "конец недост. данных";
                }
            }

            return temp;
        }
        
        #endregion

        #region Наружу - Свойства
        /// <summary>
        /// The coeff value given to the constructor; only GetChangedState changes it, setting it to
        /// 0 for a first record.
        /// </summary>
        public Int64 Coeff
        {
            get
            {
                return _coeff;
            }
        }

        public Group_Energy Energy
        {
             get
             {
                 return _energy;
             }
        }

        public byte HourTZ
        {
            get
            {
                return _hour_TZ;
            }
        }

        public byte Tarif
        {
             get
             {
                 return _tarif;
             }
        }

        public char PeriodProfile1
        {
            get
            {
                return _period_profile1;
            }
        }

        public char PeriodProfile2
        {
             get
             {
                 return _period_profile2;
             }
        }

        /// <summary>
        /// Because of the setters, the flags can differ from the decoded mask; GetState and
        /// GetChangedState read the current values.
        /// </summary>
        public bool NotFull
        {
            get
            {
                return _not_full;
            }
            set
            {
                _not_full = value;
            }
        }

        public bool EmptyData
        {
            get
            {
                return _empty_data;
            }
            set
            {
                _empty_data = value;
            }
        }

        public bool CorrectTime
        {
            get
            {
                return _correct_time;
            }
            set
            {
                _correct_time = value;
            }
        }

        public bool ON
        {
            get
            {
                return _on;
            }
            set
            {
                _on = value;
            }
        }

        public bool TimeZone
        {
            get
            {
                return _time_zone;
            }
            set
            {
                _time_zone = value;
            }
        }
        #endregion

        #region Private data

        private Int64 _coeff;
        private Group_Energy _energy;
        private bool _not_full;                         //Не полный срез
        private bool _correct_time;                     //Переход на летнее/зимнее время
        private bool _on;                               //Включение контроллера
        private bool _time_zone;                        //Признак переходов через часовую зону
        private byte _hour_TZ;                          //Часовая зона   
        private byte _tarif;                            //Тарифы
        private byte _reserv;                           //Резерв
        private char _period_profile1;                  //Интервал профиля нагрузки 1
        private char _period_profile2;                  //Интервал профиля нагрузки 2
        /// <summary>
        /// Taken from Energy.IsEmpty in the constructor; GetChangedState treats a true value as
        /// missing data.
        /// </summary>
        private bool _empty_data;
        #endregion
    }

    /// <summary>
    /// Four impulse counters (A+, A−, R+, R−). Each energy value is its count divided by the
    /// coefficient; with 5000, a count of 2500 gives 0.5.
    /// </summary>
    public class Group_Energy
    {
        #region .ctor

        public Group_Energy(UInt32 APlusImpulse, UInt32 AMinusImpulse, UInt32 RPlusImpulse, 
            UInt32 RMinusImpulse, double koef_impulse_to_energy)
        {
            a_plus_impulse = APlusImpulse;
            a_minus_impulse = AMinusImpulse;
            r_plus_impulse = RPlusImpulse;
            r_minus_impulse = RMinusImpulse;
            _koef_impulse_to_energy_work = koef_impulse_to_energy;
        }

        #endregion

        #region Наружу - Свойства
                
        /// <summary>
        /// True only when all four counts are zero; the coefficient plays no part.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                return a_plus_impulse == 0 && a_minus_impulse == 0
                            && r_plus_impulse == 0 && r_minus_impulse == 0;
            }
        }        
        public UInt32 APlusImpulse
        {
            get
            {
                return a_plus_impulse;
            }
        }
        /// <summary>
        /// The division is done in double, so a coefficient of 0 gives infinity or NaN instead of
        /// throwing.
        /// </summary>
        public double APlus
        {
            get
            {
                return a_plus_impulse / _koef_impulse_to_energy_work;
            }
        }
        public UInt32 AMinusImpulse
        {
            get
            {
                return a_minus_impulse;
            }
        }
        public double AMinus
        {
            get
            {
                return a_minus_impulse / _koef_impulse_to_energy_work;
            }
        }
        public UInt32 RPlusImpulse
        {
            get
            {
                return r_plus_impulse;
            }
        }
        public double RPlus
        {
            get
            {
                return r_plus_impulse / _koef_impulse_to_energy_work;
            }
        }
        public UInt32 RMinusImpulse
        {
            get
            {
                return r_minus_impulse;
            }
        }
        public double RMinus
        {
            get
            {
                return r_minus_impulse / _koef_impulse_to_energy_work;
            }
        }
        
        #endregion

        #region Private data

        private UInt32 a_plus_impulse;
        private UInt32 a_minus_impulse;
        private UInt32 r_plus_impulse;
        private UInt32 r_minus_impulse;
        private double _koef_impulse_to_energy_work;

        #endregion
    }

    /// <summary>
    /// Runs as a sub-service on the main controller and takes one stage per day in the range.
    /// </summary>
    public class PowerProfilesReader : ControllerServiceBase
    {
        #region Private data

        /// <summary>
        /// Minutes in a day, 1440. Each of the three header tables in a day's archive spans this
        /// many bytes.
        /// </summary>
        private const int MAX_REC_IN_DAY = 60 * 24;

        /// <summary>
        /// Day part of the archive file name: four-digit year, then two-digit month and day.
        /// </summary>
        private const string _dateTimeFormat = "yyyyMMdd";
        private const string _extPowerProfilesFile = ".tbl";

        /// <summary>
        /// Divisor given to every Group_Energy built here: 5000 impulses make one unit of energy.
        /// </summary>
        private const double KoefImpulseToEnergy_work = 5000.0;
        
        /// <summary>
        /// Filled by ReadPowerProfiles; AllRecords returns this same dictionary, not a copy.
        /// </summary>
        private IDictionary<DateTime, ArchRecord> _all_records;

        private readonly Logger _logger;
        /// <summary>
        /// Held by reference, so an AddHours on the caller's object before Run changes which days
        /// are read.
        /// </summary>
        private readonly RangeDate _rangeDate;
        
        #endregion

        #region .ctor

        public PowerProfilesReader(Melnoro.Model.KP.AgentController controllerAgent,
            RangeDate rangeDate, 
            IServiceLocator services, int stagesCount)
            : base(controllerAgent, services, stagesCount, Melnoro.IKPBasis.KP.KP_HotReserveType.MainController, ProgressType.SubService)
        {
            _logger = LogManager.GetCurrentClassLogger();
            _rangeDate = rangeDate;

            _all_records = new Dictionary<DateTime, ArchRecord>();
        }
        #endregion

        #region Наружу

        /// <summary>
        /// Reads synchronously; ReadPowerProfiles reports completion itself.
        /// </summary>
        public override void Run()
        {
            base.Run();

            ReadPowerProfiles();
        }

        #endregion

        #region Наружу - Свойства
        
        public IDictionary<DateTime, ArchRecord> AllRecords
        {
            get
            {
                return _all_records;
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Works only when the agent is an AgentControllerIEC. For each day from the range's begin
        /// date to its end date inclusive, it fetches the archive and parses it in this order: one
        /// leading byte, the year offset, month and day, three 1440-byte tables, five 4-byte
        /// counters, then 24-byte minute entries. A day with no data is logged and skipped.
        /// </summary>
        private void ReadPowerProfiles()
        {
            var iecAgentController = Agent as AgentControllerIEC;
            if (iecAgentController == null)
            {
                NotifyFail(Resources.ThisFunctionalityIsNotSupportedByDevice);
                return;
            }

            // The time of day is dropped, so a range from 23:00 one day to 01:00 the next still
            // reads both whole days.
            DateTime begin = _rangeDate.Begin.Date;
            DateTime end = _rangeDate.End.Date;

            while (end >= begin)
            {
                DateTime currentDate = begin.Date;

                State = "Читаем профили мощности от " + currentDate.ToString("dd.MM.yyyy");

                bool success;
                byte[] readedData;
                success = GetDataForDay(currentDate, out readedData, 3);

                try
                {
                    if (success)
                    {
                        int curByte = 0;
                        // The first byte is skipped. The year byte is an offset from 2000, and the
                        // month byte counts from 0, which is why 1 is added.
                        ++curByte;
                        char start_year = (char)readedData[curByte++];
                        int start_month = readedData[curByte++] + 1; //Месяцы 0-11
                        char start_day = (char)readedData[curByte++];
                        #region //Интервалы записи профилей мощности (пока не используем)
                        List<char> users_period = new List<char>();
                        // Each header table spans MAX_REC_IN_DAY bytes; a file too short for this
                        // throws, and the catch below reports the failure.
                        int endIndex = curByte + MAX_REC_IN_DAY;
                        for (int i = curByte; i < endIndex; i++)
                        {
                            char temp = BitConverter.ToChar(readedData, i);
                            users_period.Add(temp);
                            curByte++;
                        }
                        #endregion

                        #region //Период усреднения профилей мощности
                        // Only the first entry of this table is used, as the first profile period
                        // of every record that day.
                        List<char> rec_period = new List<char>();
                        endIndex = curByte + MAX_REC_IN_DAY;
                        for (int i = curByte; i < endIndex; i++)
                        {
                            char temp = (char)readedData[i];
                            rec_period.Add(temp);
                            curByte++;
                        }
                        #endregion

                        #region //Маска состояния
                        // Only the first entry of this table is used, as the second profile period
                        // of every record that day.
                        List<char> mask_state = new List<char>();
                        endIndex = curByte + MAX_REC_IN_DAY;
                        for (int i = curByte; i < endIndex; i++)
                        {
                            char temp = (char)readedData[i];
                            mask_state.Add(temp);
                            curByte++;
                        }
                        #endregion

                        #region //Накопительные энергии
                        // Day-level counters read as 4-byte unsigned values in machine byte order,
                        // followed by four reserved bytes. They become the Group_Energy of the
                        // day's first record.
                        UInt32 AP = BitConverter.ToUInt32(readedData, curByte);
                        curByte += 4;
                        UInt32 AN = BitConverter.ToUInt32(readedData, curByte);
                        curByte += 4;
                        UInt32 RP = BitConverter.ToUInt32(readedData, curByte);
                        curByte += 4;
                        UInt32 RN = BitConverter.ToUInt32(readedData, curByte);
                        curByte += 4;
                        curByte += 4; //reserved
                        #endregion                    

                        // The minute area is taken as 1440 × 24 bytes. Because of the bound
                        // endPosition − 24, the loop visits (34560 − 24) / 24 = 1439 entries,
                        // which with the extra first record makes 1440 records, one per minute
                        // from midnight.
                        int endPosition = curByte + (MAX_REC_IN_DAY * 24);
                        // Midnight of the date stored in the file, not of the requested date; all
                        // of the day's keys count from here.
                        DateTime start_date = new DateTime(2000 + start_year, start_month, start_day, 0, 0, 0);

                        bool firstRecord = true;
                        Group_Energy energyInFile = new Group_Energy(AP, AN, RP, RN, KoefImpulseToEnergy_work);

                        for (int i = curByte; i < endPosition - 24; i += 24)
                        {
                            curByte = i;

                            #region //Читаем текущее положение 24 байта (много переменных остальных импульсов энергии)
                            Int32 MaskCoff_N = BitConverter.ToInt32(readedData, curByte);//кол-во импульсов
                            curByte += 4;
                            UInt32 APlusCount_N = BitConverter.ToUInt32(readedData, curByte);
                            curByte += 4;
                            UInt32 AMinusCount_N = BitConverter.ToUInt32(readedData, curByte);
                            curByte += 4;
                            UInt32 RPlusCount_N = BitConverter.ToUInt32(readedData, curByte);
                            curByte += 4;
                            UInt32 RMinusCount_N = BitConverter.ToUInt32(readedData, curByte);
                            curByte += 4;

                            Int32 MaskState = BitConverter.ToInt32(readedData, curByte);//маска состояния
                            // The mask word holds the state flags in bits 0–3, the time-zone hour
                            // in bits 4–7 and the tariff in bits 8–10. Example: 0x235 gives flags
                            // 5, hour 3 and tariff 2.
                            char maskState = Convert.ToChar(MaskState & 0xF);
                            byte hour_TZ = Convert.ToByte((MaskState >> 4) & 0xF);
                            byte tarifs = Convert.ToByte((MaskState >> 8) & 0x7);
                            curByte += 4;
                            #endregion

                            // Before the first minute entry, a record holding the day-level
                            // counters is stored at midnight with an empty mask, which moves each
                            // minute entry one minute later.
                            if(firstRecord)
                            {
                                char periodProfile1 = rec_period.ElementAt(0);
                                char periodProfile2 = mask_state.ElementAt(0);

                                ArchRecord _energy = 
                                    new ArchRecord(energyInFile, MaskCoff_N, hour_TZ, tarifs, periodProfile1, periodProfile2, '\0');
                                // Add throws if the time is already present, for example when two
                                // files carry the same stored date; the catch then fails the run.
                                _all_records.Add(start_date, _energy);
                                start_date = start_date.AddMinutes(1);

                                firstRecord = false;
                            }

                            Group_Energy curEnergy = new Group_Energy(APlusCount_N, AMinusCount_N, 
                                RPlusCount_N, RMinusCount_N, KoefImpulseToEnergy_work);

                            char periodProfile = rec_period.ElementAt(0);
                            char periodProfileMask = mask_state.ElementAt(0);
                            ArchRecord energy = new ArchRecord(curEnergy, MaskCoff_N, hour_TZ, 
                                tarifs, periodProfile, periodProfileMask, maskState);
                            _all_records.Add(start_date, energy);

                            start_date = start_date.AddMinutes(1);
                        }
                    }
                    else
                    {
                        _logger.Info("Не удалось найти данные профиля мощности за " + begin.ToString());
                    }
                }
                catch(Exception ex)
                {
                    // Reports and logs the failing day, then ends the whole read with
                    // NotifyComplete(false); records from earlier days stay in AllRecords.
                    string err = "Ошибка при чтении данных за " + begin.ToString();
                    NotifyFail(err);
                    _logger.Error(err + ": " + ErrorHelper.ExceptionAsText(ex));

                    NotifyComplete(false);
                    return;
                }

                begin = begin.AddDays(1);
                // One stage per day, counted for days without data as well.
                NextStage();
            }

            NotifyComplete(true);
        }
        
        /// <summary>
        /// Returns the controller's settings folder followed by Cache\, creating that directory if
        /// needed. For a null controller it returns an empty string, which turns caching off in
        /// GetDataForDay.
        /// </summary>
        private static string CreateCacheSettingsPath(Controller kp)
        {
            if (kp == null)
            {
                return string.Empty;
            }

            string path = kp.SettingsFolder + "Cache\\";
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Reads the day's archive file from the controller's /KPR/BASE path. A refused read fails
        /// the service and returns false with null data. An empty file returns false with an empty
        /// array. Otherwise the data is returned and also written into the cache folder under the
        /// same relative path.
        /// </summary>
        private bool GetDataForDay(DateTime date, out byte[] readedData, int cntTry = 1)
        {
            var iecAgentController = Agent as AgentControllerIEC;
            if (iecAgentController == null)
            {
                NotifyFail(Resources.ThisFunctionalityIsNotSupportedByDevice);
            }

            var iecController = Agent as AgentControllerIEC;

            var fileName = "/KPR/BASE/ARCH" + date.ToString(_dateTimeFormat) + _extPowerProfilesFile;
            byte[] data;
            var status = IECConnectionService.ReadFile(iecController, fileName, base.Services, out data);
            if (!status)
            {
                var warnMsg = "Не удалось запросить профиль мощности";
                NotifyFail(warnMsg);
                readedData = null;
                return false;
            }

            if (data.Length == 0)
            {
                readedData = new byte[0];
                return false;
            }

            readedData = data;

            var cacheSettingsPath = CreateCacheSettingsPath(iecController.Physical);
            if (readedData.Length != 0 && !string.IsNullOrWhiteSpace(cacheSettingsPath))
            {
                // The folder is created first because File.WriteAllBytes does not create missing
                // directories; an existing cached file is overwritten.
                var dirName = cacheSettingsPath + "/KPR/BASE/ARCH";
                if (!Directory.Exists(dirName))
                {
                    Directory.CreateDirectory(dirName);
                }
                File.WriteAllBytes(cacheSettingsPath + fileName, readedData);
            }

            return true;
        }

        #endregion
    }
}
