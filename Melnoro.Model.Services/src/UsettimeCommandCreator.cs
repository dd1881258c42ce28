using System;
using System.Collections.Generic;
using Melnoro.Model.KP;
using Melnoro.CfgFiles.Common;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Objects;

namespace Melnoro.Model.Services
{
    /// <summary>
    /// Builds usettime shell command lines for one controller; every command starts with "cd /TM/;"
    /// and names meters by id, so output is only meaningful for the controller it is sent to.
    /// </summary>
    public class UsettimeCommandCreator
    {
        /// <summary>
        /// текущий контроллер
        /// </summary>
        private Controller _controller = null;

        /// <summary>
        /// словарь месяцев
        /// </summary>
        private Dictionary<string, int> _months = new Dictionary<string, int>();

        /// <summary>
        /// текущий контроллер
        /// </summary>
        public Controller controller
        {
            get { return _controller; }
        }

        /// <summary>
        /// удалённое имя файла для usettime
        /// </summary>
        private string _usettimeFileRemote = "/tmp/usettime_file";

        public UsettimeCommandCreator(Controller controller)
        {
            _controller = controller;

            // Month abbreviations map to 1..12; Add throws on a duplicate key, so each name may
            // appear only once.
            _months.Add("Jan", 1);
            _months.Add("Feb", 2);
            _months.Add("Mar", 3);
            _months.Add("Apr", 4);
            _months.Add("May", 5);
            _months.Add("Jun", 6);
            _months.Add("Jul", 7);
            _months.Add("Aug", 8);
            _months.Add("Sep", 9);
            _months.Add("Oct", 10);
            _months.Add("Nov", 11);
            _months.Add("Dec", 12);

        }

        /// <summary>
        /// Путь к файлу usettime
        /// </summary>
        public string UsettimeFilePath => FileCache.CachePath(_controller) + _usettimeFileRemote.Replace("/", "\\");

        /// <summary>
        /// обновить выбранный контроллер
        /// </summary>
        /// <param name="controller"></param>
        public void ChangeSelectedController(Controller controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// создать строку для конвертирования даты и времени контроллера
        /// </summary>
        /// <param name="meterIDs"></param>
        /// <param name="dateTime"></param>
        /// <param name="season"></param>
        /// <returns></returns>
        public string CreateSetTimeCommand(int[] meterIDs, DateTime dateTime, Season season)
        {
            // выбор сезона

            var s = ' ';

            switch (season)
            {
                case Season.Winter:
                    s = 'w';
                    break;
                case Season.Summer:
                    s = 's';
                    break;
                case Season.NoSeason:
                    s = ' ';
                    break;
            }

            // год
            var stime = (dateTime.Year % 100).ToString();

            // месяц
            var sTime1 = (dateTime.Month >= 10) ? dateTime.Month.ToString() : "0" + dateTime.Month;

            // день
            var sTime2 = (dateTime.Day >= 10) ? dateTime.Day.ToString() : "0" + dateTime.Day;

            // час
            var sTime3 = (dateTime.Hour >= 10) ? dateTime.Hour.ToString() : ("0" + dateTime.Hour);

            // минута
            var sTime4 = (dateTime.Minute >= 10) ? dateTime.Minute.ToString() : ("0" + dateTime.Minute);

            // секунда
            var sTime5 = (dateTime.Second >= 10) ? dateTime.Second.ToString() : ("0" + dateTime.Second);

            // задаём команду выполнения usettime

            var result = $"cd /TM/; ./usettime -t{stime}{sTime1}{sTime2}{sTime3}{sTime4}{sTime5}{s}";

            // One " -i" flag per meter id, in array order; unlike the other builders, a null array
            // throws here and an empty array yields a command with no meter flags.
            foreach (var item in meterIDs)
            {
                result += $" -i{item}";
            }

            return result;
        }

        /// <summary>
        /// создать команду на конвертирования смещения времени контроллера
        /// </summary>
        /// <param name="metersIDs"></param>
        /// <param name="deltaTime">смещение времени в секундах</param>
        /// <returns></returns>
        public string CreateShiftTimeCommand(int[] metersIDs, int deltaTime)
        {
            // Null or empty meter list yields an empty string rather than a command, so callers
            // must check for it before sending.
            if (metersIDs == null || metersIDs.Length == 0)
            {
                return string.Empty;
            }

            // задаём команду выполнения usettime
            var result = $"cd /TM/; ./usettime -sh{deltaTime}";

            foreach (int item in metersIDs)
            {
                result += $" -i{item}";
            }

            return result;
        }

        /// <summary>
        /// создать команду для перехода на зимнее/летнее время 
        /// </summary>
        ///  <param name="metersIDs"></param>
        ///  <param name="winterMonth">Месяц перехода с летнего времени на зимнее, 1..12</param>
        ///  <param name="winterTransition">Способ перехода с летнего времени на зимнее, 1..9</param>
        ///  <param name="summerMonth">Месяц перехода с зимнего времени на летнее, 1..12</param>
        ///  <param name="summerTransition">Способ перехода с зимнего времени на летнее, 1..9</param>
        /// <returns></returns>
        public string CreateWinterSummerTransitionCommand(int[] metersIDs, int winterMonth, int winterTransition, int summerMonth, int summerTransition)
        {
            // Null or empty meter list yields an empty string rather than a command.
            if (metersIDs == null || metersIDs.Length == 0)
            {
                return string.Empty;
            }

            // задаём команду выполнения usettime
            var result = $"cd /TM/; ./usettime -SM{summerMonth} -S{summerTransition} -TM{winterMonth} -T{winterTransition}";

            foreach (int item in metersIDs)
            {
                result += $" -i{item}";
            }

            return result;
        }

        /// <summary>
        /// создать команду для отключения перехода на зимнее/летнее время 
        /// </summary>
        ///  <param name="metersIDs"></param>
        /// <returns></returns>
        public string CreateDisableTransitionCommand(int[] metersIDs)
        {
            // Null or empty meter list yields an empty string rather than a command.
            if (metersIDs == null || metersIDs.Length == 0)
            {
                return string.Empty;
            }

            // задаём команду выполнения usettime
            var result = "cd /TM/; ./usettime -T0";

            foreach (int item in metersIDs)
            {
                result += $" -i{item}";
            }

            return result;
        }

        /// <summary>
        /// создать команду для запроса времени на контроллере
        /// </summary>
        /// <param name="metersIDs"></param>
        /// <returns></returns>
        public string CreateRequestCommand(int[] metersIDs)
        {
            // Null or empty meter list yields an empty string rather than a command.
            if (metersIDs == null || metersIDs.Length == 0)
            {
                return string.Empty;
            }

            // Query mode uses " -g" per meter instead of " -i"; e.g. ids {3,7} give "cd /TM/;
            // ./usettime -g3 -g7 1>/tmp/usettime_file".
            var result = $"cd /TM/; ./usettime";

            foreach (int item in metersIDs)
            {
                result += $" -g{item}";
            }

            // Stdout goes to the remote file whose local cached copy is UsettimeFilePath, so this
            // name and that path must stay in step.
            result += $" 1>{_usettimeFileRemote}";

            return result;
        }
    }
}
