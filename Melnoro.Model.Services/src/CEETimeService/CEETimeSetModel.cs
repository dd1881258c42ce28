/*
 * Builds shell command lines for a remote usettime tool and sends them to a controller over a
 * telnet session. TelnetLogIn must succeed first. It creates the FastTelnet instance that every
 * Begin method and Stop use, and until then that field is null. Each Begin method formats a
 * command string and appends one option per meter ID. It then starts the command asynchronously
 * through BeginCommandLine, and the caller's callback receives the results. The selected
 * controller is only held for callers to read and replace.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Melnoro.Channel;
using Melnoro.Channel.Direct;
using Melnoro.Model.KP;
using static Melnoro.CfgFiles.Common.Extensions;


namespace Melnoro.Model.Services.CEETimeService
{
    public class CEETimeSetModel 
    {
        /// <summary>
        /// Set by the constructor and replaced by ChangeSelectedController; none of the command
        /// builders read it.
        /// </summary>
        Controller _controller;
        FastTelnet _telnet;

        /// <summary>
        /// Maps three-letter English month abbreviations to the month numbers 1 to 12; it is filled
        /// in the constructor.
        /// </summary>
        private Dictionary<string, int> _months;

        public Controller controller
        {
            get
            {
                return _controller;
            }
        }
        public FastTelnet Telnet 
        {
            get { return _telnet; }
        }

        public CEETimeSetModel(Controller controller)
        {
            _months = new Dictionary<string, int>();
            _controller = controller;
            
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

        public void ChangeSelectedController(Controller controller) {
            _controller = controller;
        }

        /// <summary>
        /// Port and timeout come from the application settings. Any exception while the session is
        /// constructed returns false and leaves the previous session, if any, in place.
        /// </summary>
        public bool TelnetLogIn(string host, string username, string password, bool isLinux = false) {
            try
            {
                _telnet = new FastTelnet(host, Settings().AppConfig_Protocol_Telnet_PortNumber, username, password, isLinux, Settings().AppConfig_Protocol_TCP_Timeout_MS);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Example: 5 March 2024 at 07:08:09, winter, meters 1 and 2, gives "./usettime
        /// -t240305070809w -i1 -i2".
        /// </summary>
        public void BeginSetTime(int[] meterIDs, DateTime dateTime, Season season, Action<CommandLineCallbackArgs> callback) {
            
            // NoSeason and any undefined value both map to a space, so the -t option then ends in
            // a space after the seconds.
            char winSeason;
            switch (season)
            {
                case Season.Winter:
                    winSeason = 'w';
                    break;
                case Season.Summer:
                    winSeason = 's';
                    break;
                case Season.NoSeason:
                    winSeason = ' ';
                    break;
                default:
                    winSeason = ' ';
                    break;
            }


            string year, month, day, hour, minute, second;
            
            // Only the last two digits of the year are sent. Month, day, hour, minute and second
            // are padded to two digits by prefixing "0" when below 10.
            year = (dateTime.Year % 100).ToString();
            if (dateTime.Month >= 10) month = (dateTime.Month).ToString();
            else month = "0" + (dateTime.Month).ToString();
            if (dateTime.Day >= 10) day = (dateTime.Day).ToString();
            else day = "0" + (dateTime.Day).ToString();
            if (dateTime.Hour >= 10) hour = (dateTime.Hour).ToString();
            else hour = "0" + (dateTime.Hour).ToString();
            if (dateTime.Minute >= 10) minute = (dateTime.Minute).ToString();
            else minute = "0" + (dateTime.Minute).ToString();
            if (dateTime.Second >= 10) second = (dateTime.Second).ToString();
            else second = "0" + (dateTime.Second).ToString();

            // The string is year, month, day, hour, minute, second and season.
            string command = string.Format("./usettime -t{0}{1}{2}{3}{4}{5}{6}", year, month, day, hour, minute, second, winSeason);

            foreach (int meterID in meterIDs)
            {
                command += string.Format(" -i{0}", meterID);
            }

            // Locking on the session object serializes this start with any other code that locks
            // the same instance.
            lock (_telnet) {
                _telnet.BeginCommandLine(0,command, true, callback);
            }

        }

        /// <summary>
        /// Requires a prior successful TelnetLogIn.
        /// </summary>
        public void Stop() 
        {
            _telnet.Cancel();
        }

        /// <summary>
        /// deltaTime is written unchanged after -sh, so a negative value keeps its sign: -30 with
        /// meter 4 gives "./usettime -sh-30 -i4".
        /// </summary>
        public void BeginShiftTime(int[] metersIDs, int deltaTime, Action<CommandLineCallbackArgs> callback) {

            string command = string.Format("./usettime -sh{0}", deltaTime);

            foreach (int meterid in metersIDs) {
                command += string.Format(" -i{0}", meterid);
            }

            _telnet.BeginCommandLine(0, command, true, callback);
        }

        /// <summary>
        /// Summer options are written before the winter ones, and month and transition values are
        /// inserted without range checks.
        /// </summary>
        public void BeginWinterSummerTransition(int[] metersIDs, int winterMonth, int winterTransition, int summerMonth, int summerTransition, Action<CommandLineCallbackArgs> callback) {

            // The winter transition argument is sent with -T.
            string command = string.Format("./usettime -SM{0} -S{1} -TM{2} -T{3}", summerMonth, summerTransition, winterMonth, winterTransition);

            foreach (int meterid in metersIDs) {
                command += string.Format(" -i{0}", meterid);
            }

            _telnet.BeginCommandLine(0, command, true, callback);
        }

        public void BeginDisableTransition(int[] metersIDs, Action<CommandLineCallbackArgs> callback) {

            // Sends -T0 with the meter options and no month arguments.
            string command = "./usettime -T0";

            foreach (int meterid in metersIDs) {
                command += string.Format(" -i{0}", meterid);
            }
            _telnet.BeginCommandLine(0, command, true, callback);
        }

        /// <summary>
        /// Each meter gets a -g option. The output is appended with &gt;&gt; to a file named "file"
        /// followed by the IDs joined without separators, and the trailing &amp; runs the command
        /// in the background. For example, meters 3 and 7 give "./usettime -g3 -g7 &gt;&gt;
        /// file37&amp;".
        /// </summary>
        public void BeginRequest(int[] metersIDs, Action<CommandLineCallbackArgs> callback) {

            String command = "./usettime";

            foreach (int meterid in metersIDs) {
                command += string.Format(" -g{0}", meterid);
            }

            command += " >> file";

            foreach (int meterid in metersIDs) {
                command += meterid;
            }

            command += "&";

            _telnet.BeginCommandLine(0, command, true, callback);

        }

        
    }
}
