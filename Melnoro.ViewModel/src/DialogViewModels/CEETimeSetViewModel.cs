/*
 * Drives a dialog that sets, shifts or reconfigures clock transitions on the meters of one
 * controller by building usettime command lines and running them. The constructor fills Rows from
 * the controller's meters and sets default inputs for each mode. StartButton_Click reads the
 * single active mode from Mode, writes an audit record, builds a command for the IDs of checked
 * rows, runs it through ExecuteCommandLine and feeds the annotated reply to UpdateTableData.
 * RequestButton_Click runs a request command, fetches the result file and parses it the same way.
 * All output accumulates in TextBoxText. Whether each run targets the main or reserve controller
 * comes from the shared controllers list view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Resources;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Grid;
using CommonServiceLocator;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.IKPBasis.KP;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Utils;
using Melnoro.ViewModel.Properties;

namespace Melnoro.ViewModel.DialogViewModels
{
        public class CEETimeSetViewModel : ViewModelBase
        {
                //Строки для TestDataGrid
                public ObservableCollection<CEESetTimeRow> Rows { get; set; }

                //месяцы для ListView.
                public CEEDataMonths Months { get; set; }

                /// <summary>
                /// Supplies the controller, its Agent and the request result file path, and builds
                /// every command string the handlers run.
                /// </summary>
                private readonly UsettimeCommandCreator _commandCreator;

                //Справка
                private readonly HelpIndex _helpIndex;

                //Журнал
                private readonly Melnoro.Model.Services.Audit.IAudit _audit;

                /// <summary>
                /// по нажатию F1 переходим в справку согласно пути в локальных свойствах
                /// </summary>
                /// <param name="sender"></param>
                /// <param name="e"></param>
                public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
                {
                        // Only F1 opens help. The topic ID is the numeric value of _helpIndex
                        // passed as text, and the file path is DocPath joined with HelpFileName
                        // from settings.
                        if (e.Key == System.Windows.Input.Key.F1)
                                System.Windows.Forms.Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName), System.Windows.Forms.HelpNavigator.TopicId, ((int) _helpIndex).ToString());
                }

                /// <summary>
                /// Date, time and season read only by the set-time branch of StartButton_Click.
                /// </summary>
                public SetTimeModeValues setTimeModeValues { get; set; }

                /// <summary>
                /// переключение между режимами: УВ, СВ, ПЛ, ОП
                /// </summary>
                public SetTimeModeFlags Mode { get; set; }

                /// <summary>
                /// количество часов для команды СВ
                /// </summary>
                public ShiftTimeModeValues shiftTimeModeValues { get; set; }

                /// <summary>
                /// месяц и час для перехода на зимнее и летнее время (с перезаписью таймингов)
                /// </summary>
                public WinterSummerTransitionModeValues winterSummerTransitionValues { get; set; }

                ///Поле текстового бокса, который используется для вывода результата выполнения команд
                public string TextBoxText { get; set; }

                /// <summary>
                /// конструктор
                /// </summary>
                /// <param name="commandCreator">модель команды usettime - конфигуратор</param>
                public CEETimeSetViewModel(UsettimeCommandCreator commandCreator)
                {
                        // Kept for the command handlers, while the table below is filled from the
                        // same creator's controller.
                        this._commandCreator = commandCreator;

                        // Starts in set-time mode with the other three flags off, so GetMode
                        // returns SetTimeMode until the view changes them.
                        Mode = new SetTimeModeFlags(true, false, false, false);

                        Months = new CEEDataMonths();

                        // Rows is still null at this point, so GetTableInfo builds a new
                        // collection rather than appending to an existing one. Every meter row
                        // starts checked.
                        Rows = GetTableInfo(commandCreator);

                        setTimeModeValues = new SetTimeModeValues();

                        shiftTimeModeValues = new ShiftTimeModeValues(true, false, false);

                        // Summer index 2 and winter index 9 become months 3 and 10 through the +1
                        // conversion, with transition hours 2 and 3.
                        winterSummerTransitionValues = new WinterSummerTransitionModeValues(2, 2, 9, 3);

                        // The auto-properties raise nothing on their own, so bindings are told
                        // about each freshly assigned object here.
                        this.RaisePropertyChanged(() => Mode);
                        this.RaisePropertyChanged(() => Rows);
                        this.RaisePropertyChanged(() => Months);
                        this.RaisePropertyChanged(() => setTimeModeValues);
                        this.RaisePropertyChanged(() => shiftTimeModeValues);
                        this.RaisePropertyChanged(() => winterSummerTransitionValues);

                        // Topic that ShowHelp opens.
                        _helpIndex = HelpIndex.CEESetTime;

                        // Resolved from the global service locator. StartButton_Click writes one
                        // record per run, before the command executes.
                        _audit = ServiceLocator.Current.GetInstance<Melnoro.Model.Services.Audit.IAudit>();
                }

                /// <summary>
                /// заполнение таблицы информацией об СЭЭ выбранного ОПУ.
                /// </summary>
                public ObservableCollection<CEESetTimeRow> GetTableInfo(UsettimeCommandCreator model)
                {
                        // Reuses Rows when it is already set, so a later call appends another row
                        // per meter to the existing table instead of replacing it.
                        ObservableCollection<CEESetTimeRow> result = Rows ?? new ObservableCollection<CEESetTimeRow>();
                        CEESetTimeRow newRow;
                        var devices = model.controller.Accounting.AllDevices();
                        // Devices that are not Meter instances are skipped, and each meter yields
                        // one row keyed by its CEE identifier.
                        foreach(Device dev in devices)
                        {
                                Meter meter = dev as Meter;
                                if(meter != null)
                                {
                                        newRow = new CEESetTimeRow();
                                        newRow.ID = meter.CEE.ID_CEE;
                                        newRow.CEE = meter.Name;
                                        newRow.SN = meter.SerialNumber;
                                        newRow.Password = meter.PasswordHex;
                                        newRow.Software = meter.VersionPO;
                                        // Each parameter is read on its own, so a missing key
                                        // empties only that column. TimeCEE is the stored DateTime
                                        // formatted by ToString under the current culture.
                                        try { newRow.TimeCEE = dev.Parameters[PropertyType.TimeCEE].GetTypedValue<DateTime>().ToString(); }
                                        catch(KeyNotFoundException) { newRow.TimeCEE = string.Empty; }
                                        try { newRow.Season = dev.Parameters[PropertyType.SeasonCEE].GetTypedValue<string>(); }
                                        catch(KeyNotFoundException) { newRow.Season = string.Empty; }
                                        try { newRow.Transition = dev.Parameters[PropertyType.TransitionBehavior].GetTypedValue<string>(); }
                                        catch(KeyNotFoundException) { newRow.Transition = string.Empty; }
                                        try { newRow.State = dev.Parameters[PropertyType.Status].GetTypedValue<string>(); }
                                        catch(KeyNotFoundException) { newRow.State = string.Empty; }
                                        result.Add(newRow);
                                }
                        }
                        return result;
                }

                /// <summary>
                /// обработка кнопки нажатия на команду
                /// </summary>
                public void StartButton_Click(object sender, RoutedEventArgs e)
                {
                    // Names the target in the audit record, built for main or reserve according to
                    // the current controllers list selection.
                    string objName = (_commandCreator?.controller?.Agent).GetConnectionString(IsSelectedReserveController(), true, true);
                    // Any combination other than exactly one set flag lands in the ErrorMode
                    // branch, where no command is run.
                    CEESetTimeMode mode = Mode.GetMode();
                    bool printResult = true;
                    switch (mode)
                    {
                        case CEESetTimeMode.SetTimeMode:
                            // The audit record is written before the command runs, so it is logged
                            // even when the command returns nothing.
                            _audit.AddRecord("Установка времени на СЭЭ", objName);
                            // Uses the IDs of rows checked at the moment of the click. The reply,
                            // with code descriptions already inserted, is parsed back into the
                            // table.
                            string setTimeCommand = _commandCreator.CreateSetTimeCommand(_selectedIDs, setTimeModeValues.DateTimeToSet, setTimeModeValues.Season);
                            UpdateTableData(ExecuteCommandLine(setTimeCommand, printResult));
                            break;
                        case CEESetTimeMode.ShiftTimeMode:
                            _audit.AddRecord("Смещение времени на СЭЭ", objName);
                            // The shift is -2, -1 or 1 hours, or 0 when the shift flags are not
                            // set to exactly one.
                            string shiftTimeCommand = _commandCreator.CreateShiftTimeCommand(_selectedIDs, shiftTimeModeValues.ShiftValue);
                            UpdateTableData(ExecuteCommandLine(shiftTimeCommand, printResult));
                                break;
                        case CEESetTimeMode.WinterSummerTransitionMode:
                            _audit.AddRecord("Переход зима-лето на СЭЭ", objName);
                            // Months are passed as 1-based numbers, for example index 9 gives 10,
                            // and the winter values precede the summer values in the argument
                            // list.
                            string winterSummerTransitionCommand = _commandCreator.CreateWinterSummerTransitionCommand(_selectedIDs, winterSummerTransitionValues.WinterMonth,
                                                                                                                                                                                 winterSummerTransitionValues.WinterTransitionHour, winterSummerTransitionValues.SummerMonth,
                                                                                                                                                                                 winterSummerTransitionValues.SummerTransitionHour);
                            UpdateTableData(ExecuteCommandLine(winterSummerTransitionCommand, printResult));
                            break;
                        case CEESetTimeMode.DisableTransitionMode:
                            _audit.AddRecord("Отключение перехода на СЭЭ", objName);
                            // Only the selected IDs are needed, and no mode values are read.
                            string disableTransitionCommand = _commandCreator.CreateDisableTransitionCommand(_selectedIDs);
                            UpdateTableData(ExecuteCommandLine(disableTransitionCommand, printResult));
                            break;
                        case CEESetTimeMode.ErrorMode:
                            // Only text is appended in this branch; nothing is built, run or
                            // logged to the audit.
                            TextBoxText += "Unexpected error arised";
                            this.RaisePropertyChanged(() => TextBoxText);
                            break;
                    }

                    // Raised for every mode, including ErrorMode where no row changed.
                    this.RaisePropertyChanged(() => Rows);
            }

        public void RequestButton_Click(object sender, RoutedEventArgs e)
        {
            bool printResult = true;
            string requestCommand = _commandCreator.CreateRequestCommand(_selectedIDs);
            // An empty result means either the command was blank or the result files could not be
            // received, and the table is then left unchanged.
            if (string.IsNullOrWhiteSpace(ExecuteRequestCommandLine(requestCommand, printResult)))
            {
                return;
            }
            string outputFile = _commandCreator.UsettimeFilePath; //путь до прислевшегося файла.
            // The whole file is parsed with the same line-by-line rules as a command reply.
            UpdateTableData(File.ReadAllText(outputFile));

            this.RaisePropertyChanged(() => Rows);
        }

        /// <summary>
        /// обновление значений справа от кнопки для нужных столбцов.
        /// </summary>
        /// <param name="answer">для парсинга странных строк</param>
        private void UpdateTableData(string answer)
        {
            // Empty or whitespace answers leave every row untouched.
            if (string.IsNullOrWhiteSpace(answer))
                return;
            //анализируем его содержимое
            string[] rows = answer.Split('\n');
            // A CEE_n line switches the target row, and the lines that follow update that row
            // until the next CEE_n line.
            Regex idCEERegex = new Regex(@"CEE_\d{1,4}");
            Regex seasonRegex = new Regex(@"SetSeason=\w{1,6}");
            // Season, time and state patterns each keep the text after their key, for example the
            // line SetSeason=Winter sets Season to Winter.
            Regex timecRegex = new Regex(@"N[e,o]wTime=(\d{1,2}\W\d{1,2})* (\d*:\d*)*\(\w*\)");
            Regex stateRegex = new Regex(@"State=Set \w* \w{1,3}");
            // Zero until the first CEE_n line, so any earlier lines only update a row whose ID is
            // 0.
            int currentIndex = 0;
            foreach (string row in rows)
            {
                // For example CEE_17 gives index 17, which stays current for the following lines.
                if (idCEERegex.IsMatch(row)) { currentIndex = Int32.Parse(idCEERegex.Match(row).Value.Replace("CEE_", String.Empty)); }
                // Lines whose current ID has no row are skipped, and with duplicate IDs only the
                // first row in the table is updated.
                CEESetTimeRow curRow = Rows.FirstOrDefault(row1 => (currentIndex == row1.ID));
                if (curRow == null) continue;

                // At most one field changes per line, tested in the order season, time, state, and
                // the first pattern that matches wins.
                if (seasonRegex.IsMatch(row)) { curRow.Season = seasonRegex.Match(row).Value.Replace("SetSeason=", String.Empty); }
                else if (timecRegex.IsMatch(row)) { curRow.TimeCEE = timecRegex.Match(row).Value.Replace("NewTime=", "").Replace("NowTime=", ""); }
                else if (stateRegex.IsMatch(row)) { curRow.State = stateRegex.Match(row).Value.Replace("State=", String.Empty); }
            }
            // CEESetTimeRow raises no notifications itself, so this lets bindings re-read the
            // changed fields of the same Rows instance.
            this.RaisePropertyChanged(() => Rows);
        }

        /// <summary>
        /// выполнение переданной в этот метод команды для usettime
        /// </summary>
        public string ExecuteCommandLine(string command, bool printResult)
        {
            // A null or empty command returns an empty string without running or printing
            // anything.
            if (string.IsNullOrEmpty(command))
                return string.Empty;
            // Runs on the reserve controller when it is the one selected in the controllers list,
            // otherwise on the main one.
            KP_HotReserveType hotReserveType = GetHotReserveType();
            string result = CommandLineService.ExecuteCommandLine(_commandCreator.controller.Agent.Object, "Usettime", command, hotReserveType);
            // Code descriptions are inserted before the text is printed or returned, so
            // UpdateTableData receives the annotated reply.
            string result1 = AppendResultCodeDefinition(result);

            if (printResult)
            {
                // Output accumulates across runs, with each result ending in '\n'.
                TextBoxText = TextBoxText + result1 + "\n";
                this.RaisePropertyChanged(() => TextBoxText);
            }

            return result1;
        }

        /// <summary>
        /// выводит полный ответ с названиями файлов результата.
        /// </summary>
        public string ExecuteRequestCommandLine(string command, bool printResult)
        {
            // Whitespace-only commands are rejected here as well. The run below passes no agent
            // object or hot-reserve type, unlike ExecuteCommandLine.
            if (string.IsNullOrWhiteSpace(command)) return string.Empty;
            string result = CommandLineService.ExecuteCommandLine("Usettime_request", command);

            if (printResult)
            {
                TextBoxText = TextBoxText + result + "\n";
                this.RaisePropertyChanged(() => TextBoxText);
            }

            // File names are the text after the last '>' in the command, so x > res.txt & gives '
            // res.txt &', which becomes res.txt once '&' is removed and the text is trimmed. With
            // no '>', LastIndexOf is -1 and the whole command is taken.
            string outputFileNames = command.Substring(command.LastIndexOf('>') + 1 , command.Length - command.LastIndexOf('>') - 1);
            bool result1 = false;
            // When the files cannot be received, an error line is printed and the caller gets an
            // empty answer.
            if (FileService.RecieveFiles(out result1, false, outputFileNames.Replace("&", String.Empty).Trim()))
                return result;
            if (printResult)
            {
                TextBoxText = TextBoxText + "Ошибка загрузки файла" + "\n";
                this.RaisePropertyChanged(() => TextBoxText);
            }
            return string.Empty;
        }

        /// <summary>
        /// добавляет в ответ команды расшифровку кодов ошибок
        /// </summary>
        public string AppendResultCodeDefinition(string answer)
        {
            // Scans left to right and inserts a text description after each recognised code; codes
            // outside the listed values are left as they are.
            string newAnswer = answer;
            Regex errCodeRegex = new Regex(@"ERR\d{1,2}");
            int last = 0;
            // last marks where the next search starts, so each code is visited once and inserted
            // descriptions are not scanned again.
            while (errCodeRegex.IsMatch(newAnswer, last))
            {
                int errCode = -1;
                Match errCodeMatch = errCodeRegex.Match(newAnswer, last);
                // The next search starts just past the code itself.
                last = errCodeMatch.Index + errCodeMatch.Length;
                // Removing every E and R leaves only the digits, for example ERR05 becomes 05,
                // which parses as 5.
                if (Int32.TryParse(errCodeMatch.Value.Replace("E", String.Empty).Replace("R", String.Empty), out errCode))
                {
                    switch (errCode)
                    {
                        case 0:
                            string currentConstResource = "\r\nУстановка времени и переходов выполнена\r\n";
                            // Index + 5 is just past a two-digit code such as ERR00, and last is
                            // then moved past the inserted text. For example, with ERR00 at index
                            // 10, last becomes 15, the text goes in at 15 and last grows by its
                            // length.
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 1:
                            currentConstResource = "\r\nОшибка с каналом связи\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            break;
                        case 2:
                            currentConstResource = "\r\nЗаблокирован пломбой\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 3:
                            currentConstResource = "\r\nПароль неверный\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 4:
                            currentConstResource = "\r\nВерсия прошивки устарела\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 5:
                            currentConstResource = "\r\nНет связи\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 6:
                            currentConstResource = "\r\nКоманда счетчиком не поддерживается\n\r";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 7:
                            currentConstResource = "\r\nНе поддерживаем установку на этом типе ИЭУ\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 8:
                            currentConstResource = "\r\nСчетчик остановлен, потому что нарушилась хронология времени\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        // Reachable because the pattern allows two digits after ERR.
                        case 94:
                            currentConstResource = "\r\nДанный тип счетчиков не поддерживается\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 9:
                            currentConstResource = "\r\nОшибка обмена\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 10:
                            currentConstResource = "\r\nОбъект отключен (не активен)\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 11:
                            currentConstResource = "\r\nСчетчик неисправен\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 12:
                            currentConstResource = "\r\nКоманда не выполняется\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 13:
                            currentConstResource = "\r\nСессия не открывается\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 14:
                            currentConstResource = "\r\nНе считывается время\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 15:
                            currentConstResource = "\r\nНе считываются переходы\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 16:
                            currentConstResource = "\r\nНе записывается время\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 17:
                            currentConstResource = "\r\nНе записываются переходы\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 18:
                            currentConstResource = "\r\nПовторная отмена переходов не допустима\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 19:
                            currentConstResource = "\r\nНе записывается сезон\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                        case 30:
                            currentConstResource = "\r\nРежим работы утилиты не поддерживается\r\n";
                            newAnswer = newAnswer.Insert(errCodeMatch.Index + 5, currentConstResource);
                            last += currentConstResource.Length;
                            break;
                    }
                }
            }
            return newAnswer;
        }


                /// <summary>
                /// массив номеров Id, которые выделены пользователем
                /// </summary>
                private int[] _selectedIDs
                {
                        get
                        {
                                // Built fresh on each read from the current isChecked flags, in
                                // Rows order. When no row is checked, an empty array is handed to
                                // the command creator.
                                List<int> mlist = new List<int>();
                                foreach(CEESetTimeRow row in Rows)
                                        if(row.isChecked)
                                                mlist.Add(row.ID);
                                return mlist.ToArray();
                        }
                }

                /// <summary>
                /// Определяет тип горячего резерва для выбранного контроллера.
                /// </summary>
                private KP_HotReserveType GetHotReserveType()
                {
                    // Reserve when the controllers list reports this controller's Agent as the
                    // selected reserve, otherwise main.
                    return IsSelectedReserveController() ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
                }

                //выбран ли этот контроллер резервированным
                private bool IsSelectedReserveController()
            {
                // Resolved on each call, so the answer reflects the current selection in the
                // shared controllers list.
                var kpList = ServiceLocator.Current.GetInstance<ControllersListViewModel>();
                var kp = _commandCreator.controller.Agent;
                return kpList.IsSelectedReserveController(kp);
            }
    }
}
