/*
 * Holds the plain data objects behind the time-setting dialog: one table row per meter, the twelve
 * localized month names for list selection, and one object per mode holding that mode's inputs.
 * Mode and option choices are stored as independent boolean flags. GetMode, Season and ShiftValue
 * each turn those flags into a single value. Each accepts exactly one set flag and otherwise falls
 * back to an error or neutral value. Month choices are kept as zero-based list indexes and
 * converted to 1-based month numbers when read.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using Common.Strings.Properties;
using GalaSoft.MvvmLight;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Commands;

namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// строка GridView для таблицы
    /// </summary>
    public class CEESetTimeRow
    {

        /// <summary>
        /// Every argument is optional and isChecked defaults to true, so a row built with no
        /// arguments starts selected. ID is not a parameter and stays 0 until the caller sets it,
        /// as GetTableInfo does from the meter's CEE identifier.
        /// </summary>
        public CEESetTimeRow (bool isChecked = true, string CEE = "", string SN = "", string Password = "",
            string Software = "", string TimeCEE = "",
            string Season = "", string Transition = "", string State = "")
        {
            this.isChecked = isChecked;
            this.CEE = CEE;
            this.SN = SN;
            this.Password = Password;
            this. Software = Software;
            this.TimeCEE = TimeCEE;
            this.Season = Season;
            this.Transition = Transition;
            this.State = State;
        }

        /// <summary>
        /// Only checked rows contribute their ID to the usettime commands, and the IDs follow the
        /// order of the rows in the table.
        /// </summary>
        public bool isChecked { get; set; }
        /// <summary>
        /// Reply lines of the form CEE_n are matched to rows by this value; when two rows share an
        /// ID, only the first one in the table receives the updates.
        /// </summary>
        public int ID { get; set; }
        public string CEE { get; set; }
        public string SN { get; set; }
        public string Password { get; set; }
        public string Software { get; set; }   // динамическое заполнение

        public string TimeCEE { get; set; } // заполнение имеет динамический характер
        public string Season { get; set; }  // динамическое заполнение
        public string Transition { get; set; }    // динамическое заполнение
        public string State { get; set; }     // динамическое заполнение
    }
    
    /// <summary>
    /// Хардкод для вывода всех месяцев в форму.
    /// </summary>
    public class CEEDataMonths : ObservableCollection<string>
    {
        /// <summary>
        /// Twelve entries in calendar order, so list index 0 is January and index 11 is December.
        /// WinterSummerTransitionModeValues adds one to such an index to get the month number.
        /// </summary>
        public CEEDataMonths()
        {
            Add(string.Format(Resources.January));
            Add(string.Format(Resources.February));
            Add(string.Format(Resources.March));
            Add(string.Format(Resources.April));
            Add(string.Format(Resources.May));
            Add(string.Format(Resources.June));
            Add(string.Format(Resources.July));
            Add(string.Format(Resources.August));
            Add(string.Format(Resources.September));
            Add(string.Format(Resources.October));
            Add(string.Format(Resources.November));
            Add(string.Format(Resources.December));
        }
    }

    /// <summary>
    /// хранит в себе состояния режимов: УВ, СВ, ПП, ОП.
    /// </summary>
    public class SetTimeModeFlags
    {
        /// <summary>
        /// The defaults leave only IsSetTimeMode true, so a fresh instance yields SetTimeMode from
        /// GetMode.
        /// </summary>
        public SetTimeModeFlags(bool isSetTimeMode = true, bool isShiftTimeMode = false, bool isWinterSummerTransitionMode = false, bool isDisableTransitionMode = false)
        {
            IsSetTimeMode = isSetTimeMode;
            IsShiftTimeMode = isShiftTimeMode;
            IsWinterSummerTransitionMode = isWinterSummerTransitionMode;
            IsDisableTransitionMode = isDisableTransitionMode;
        }


        public bool IsSetTimeMode { get; set; }
        public bool IsShiftTimeMode { get; set; }
        public bool IsWinterSummerTransitionMode { get; set; }
        public bool IsDisableTransitionMode { get; set; }

        //выбирает одно из четырёх - голосовать за правду! 
        public CEESetTimeMode GetMode()
        {
            // Each branch needs its own flag true and the other three false, so exactly one set
            // flag selects a mode. With none set, or with two such as IsSetTimeMode and
            // IsShiftTimeMode, every test fails and ErrorMode is returned.
            if (IsSetTimeMode &&
                !(IsShiftTimeMode | IsWinterSummerTransitionMode | IsDisableTransitionMode)
            )
                return CEESetTimeMode.SetTimeMode;
            if (IsShiftTimeMode &&
                !(IsSetTimeMode | IsWinterSummerTransitionMode | IsDisableTransitionMode)
            )
                return CEESetTimeMode.ShiftTimeMode;
            if (IsWinterSummerTransitionMode &&
                !(IsSetTimeMode | IsShiftTimeMode | IsDisableTransitionMode)
            )
                return CEESetTimeMode.WinterSummerTransitionMode;
            if (IsDisableTransitionMode &&
                !(IsSetTimeMode | IsShiftTimeMode | IsWinterSummerTransitionMode)
            )
                return CEESetTimeMode.DisableTransitionMode;
            return CEESetTimeMode.ErrorMode;
        }
    }

    /// <summary>
    /// выбор сезона + дата и время установки
    /// </summary>
    public class SetTimeModeValues
    {
        public SetTimeModeValues()
        {
            NoSeason = true;
            IsWinter = false;
            IsSummer = false;
            // Defaults to the local time when this object is constructed, not when a command is
            // built.
            DateTimeToSet = System.DateTime.Now;
        }

        /// <summary>
        /// Derived only from IsWinter and IsSummer: both true or both false give NoSeason,
        /// otherwise the single set flag decides. The NoSeason property is not read here.
        /// </summary>
        public Season Season
        {
            get
            {
                if (IsWinter && IsSummer)
                { return Season.NoSeason; }
                if (IsWinter)
                    return Season.Winter;
                if (IsSummer)
                    return Season.Summer;
                return Season.NoSeason;
            }
        }
        public bool NoSeason { get; set; }
        public bool IsWinter { get; set; }
        public bool IsSummer { get; set; }

        public System.DateTime DateTimeToSet { get; set; }
    }

    /// <summary>
    /// режим сдвига времени: -2 часа, -1 час, +1 час или нет.
    /// </summary>
    public class ShiftTimeModeValues
    {
        /// <summary>
        /// The defaults select the two-hour step back.
        /// </summary>
        public ShiftTimeModeValues(bool isSubract2Hours = true, bool isSubtractHour = false, bool isAddHour = false)
        {
            IsSubtract2Hours = isSubract2Hours;
            IsSubtractHour = isSubtractHour;
            IsAddHour = isAddHour;
        }

        public bool IsSubtract2Hours { get; set; }
        public bool IsSubtractHour { get; set; }
        public bool IsAddHour { get; set; }

        //вычисление сдвига времени в часах.
        public int ShiftValue
        {
            get
            {
                // Only a single set flag gives a nonzero shift: IsSubtract2Hours alone gives -2,
                // IsSubtractHour alone gives -1 and IsAddHour alone gives 1. No flag set, or
                // several set, gives 0.
                if (IsSubtract2Hours && !(IsSubtractHour | IsAddHour))
                    return -2;
                if (IsSubtractHour && !(IsSubtract2Hours | IsAddHour))
                    return -1;
                if (IsAddHour && !(IsSubtract2Hours | IsSubtractHour))
                    return 1;
                return 0;
            }
        }
    }

    /// <summary>
    /// Выбор месяца и часа для перехода на зимнее и летнее время.
    /// </summary>
    public class WinterSummerTransitionModeValues
    {
        /// <summary>
        /// Month indexes are zero-based positions in CEEDataMonths. The defaults 2 and 9 give
        /// SummerMonth 3 and WinterMonth 10, with transition hours 2 and 3.
        /// </summary>
        public WinterSummerTransitionModeValues(int summerMonthsIndex = 2, int summerTransitionHour = 2, int winterMonthsIndex = 9, int winterTransitionHour = 3)
        {
            SummerMonthsIndex = summerMonthsIndex;
            SummerTransitionHour = summerTransitionHour;
            WinterMonthsIndex = winterMonthsIndex;
            WinterTransitionHour = winterTransitionHour;
        }

        /// <summary>
        /// Converts the stored list index to a 1-based month number, for example index 2 becomes 3.
        /// </summary>
        public int SummerMonth
        {
            get { return SummerMonthsIndex + 1; }
        }
        public int WinterMonth
        {
            get { return WinterMonthsIndex + 1; }
        }
        public int SummerMonthsIndex { get; set; }
        public int WinterMonthsIndex { get; set; }
        public int WinterTransitionHour { get; set; }
        public int SummerTransitionHour { get; set; }
    }
}
