/*
 * Exports the checked event logs from this dialog into Telerik spreadsheet workbooks on a
 * background thread, then saves them through a save-file dialog. A button click counts the checked
 * logs and calls StartExport, which starts, restarts or aborts the single worker held in
 * _exportThread. The worker runs ExportProfiles, which builds either one workbook for all logs or
 * one workbook per log. FillWorksheet picks a writer by the runtime list type of each log's
 * events, ColoringSheet styles the result, and SaveToFile asks for a path and writes the file. The
 * writers and SaveToFile marshal all control access (BarExport, ButtonExport) to the UI thread
 * through the dispatcher, and the view model's saved file names link the export to the Open
 * button.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;
using Telerik.Windows.Documents.Spreadsheet.Model;
using Color = System.Windows.Media.Color;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

using Common.Strings.Properties;
using Dialogs;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels.EventLogs.Records;
using Melnoro.ViewModel.Utils;

namespace Melnoro.View.Dialogs
{
    /// <summary> 
    /// Логика взаимодействия для EventLogsExpertDialogView.xaml
    /// </summary>
    public partial class EventLogsExpertDialogView : UserControl
    {
        /// <summary>
        /// Kept across clicks so StartExport can read its ThreadState and decide whether a click
        /// starts a new export or stops the one running.
        /// </summary>
        private System.Threading.Thread _exportThread;

        /// <summary>
        /// Width the writers give their date/time columns, passed with false, while FillWorksheet
        /// sets the default width as 140 with true.
        /// </summary>
        private const int WidthDateTime = 110;
        public EventLogsExpertDialogView()
        {
            // Must run before any handler, since every handler uses controls declared in the XAML
            // (ButtonExport, BarExport, ListExport).
            InitializeComponent();
        }

        /// <summary>
        /// Writes a time-sync log as 13 columns: a header in row 0, then one row per record. Any
        /// collection that is not exactly a List&lt;TimeSyncRecordViewModel&gt; returns at once and
        /// leaves the sheet empty. Runs on the export thread.
        /// </summary>
        private void ExportTimeSyncLog(Worksheet worksheet, IEnumerable<object> events)
        {
            var records = events as List<TimeSyncRecordViewModel>;
            if (records == null)
                return;
            ColumnWidth columnWidth = new ColumnWidth(WidthDateTime, false);
            // Invoke is synchronous, so the header row is written on the UI thread and finished
            // before the data loop starts; the data rows are written from the calling thread.
            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                worksheet.Cells[0, 0].SetValue(String.Format("{0}", "Контроллер"));
                worksheet.Cells[0, 1].SetValue(String.Format("{0}", "Устройство"));
                worksheet.Cells[0, 2].SetValue(String.Format("{0}", "Индекс"));
                worksheet.Cells[0, 3].SetValue(String.Format("{0}", "До"));
                worksheet.Cells[0, 4].SetValue(String.Format("{0}", "После"));
                worksheet.Cells[0, 5].SetValue(String.Format("{0}", "Сдвиг"));
                worksheet.Cells[0, 6].SetValue(String.Format("{0}", "Время КП"));
                worksheet.Cells[0, 7].SetValue(String.Format("{0}", "Время ИУ"));
                worksheet.Cells[0, 8].SetValue(String.Format("{0}", "Разница"));
                worksheet.Cells[0, 9].SetValue(String.Format("{0}", "Тип события"));
                worksheet.Cells[0, 10].SetValue(String.Format("{0}", "Источник события"));
                worksheet.Cells[0, 11].SetValue(String.Format("{0}", "Границы"));
                worksheet.Cells[0, 12].SetValue(String.Format("{0}", "Версия"));
            }));
            // Record i goes to row i + 1 because row 0 holds the header; for example, the third
            // record (i = 2) lands on row 3.
            for (int i = 0; i < records.Count; i++)
            {
                var item = records[i];
                worksheet.Cells[i + 1, 0].SetValue(item.SourceName);
                worksheet.Cells[i + 1, 1].SetValue(item.Address);
                worksheet.Cells[i + 1, 2].SetValue(item.Index);
                worksheet.Cells[i + 1, 3].SetValue(item.Before);
                worksheet.Cells[i + 1, 4].SetValue(item.After);
                worksheet.Cells[i + 1, 5].SetValue(item.ShiftValue);
                worksheet.Cells[i + 1, 6].SetValue(item.ControllerTime);
                worksheet.Cells[i + 1, 7].SetValue(item.DeviceTime);
                worksheet.Cells[i + 1, 8].SetValue(item.DiffTime);
                worksheet.Cells[i + 1, 9].SetValue(item.EventType);
                worksheet.Cells[i + 1, 10].SetValue(item.EventSource);
                worksheet.Cells[i + 1, 11].SetValue(item.Border);
                worksheet.Cells[i + 1, 12].SetValue(item.SoftwareVersion);
                // The Before and After columns get the date/time width. This is set inside the
                // loop, so with zero records those columns keep the sheet default.
                worksheet.Columns[3].SetWidth(columnWidth);
                worksheet.Columns[4].SetWidth(columnWidth);
                // BeginInvoke queues the increment without waiting, so the worker never blocks on
                // the UI. FillWorksheet set Maximum to the record count beforehand, so the bar is
                // full after the last queued increment.
                ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    BarExport.Value++;
                }));
            }
        }
        /// <summary>
        /// Same pattern for the controller time-sync log: 7 columns, and a silent return for
        /// anything but a List&lt;SyncKPLogRecordViewModel&gt;.
        /// </summary>
        private void ExportTimeSyncKPLog(Worksheet worksheet, IEnumerable<object> events)
        {
            var records = events as List<SyncKPLogRecordViewModel>;
            if (records == null)
                return;
            ColumnWidth columnWidth = new ColumnWidth(WidthDateTime, false);
            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                worksheet.Cells[0, 0].SetValue(String.Format("{0}", "Контроллер"));
                worksheet.Cells[0, 1].SetValue(String.Format("{0}", "Индекс"));
                worksheet.Cells[0, 2].SetValue(String.Format("{0}", "До"));
                worksheet.Cells[0, 3].SetValue(String.Format("{0}", "После"));
                worksheet.Cells[0, 4].SetValue(String.Format("{0}", "Сдвиг"));
                worksheet.Cells[0, 5].SetValue(String.Format("{0}", "Источник события"));
                worksheet.Cells[0, 6].SetValue(String.Format("{0}", "Часовой пояс"));
            }));
            for (int i = 0; i < records.Count; i++)
            {
                var item = records[i];
                worksheet.Cells[i + 1, 0].SetValue(item.SourceName);
                worksheet.Cells[i + 1, 1].SetValue(item.Index);
                worksheet.Cells[i + 1, 2].SetValue(item.TimeBefore);
                worksheet.Cells[i + 1, 3].SetValue(item.TimeAfter);
                worksheet.Cells[i + 1, 4].SetValue(item.DiffMs);
                worksheet.Cells[i + 1, 5].SetValue(item.SourceTime);
                worksheet.Cells[i + 1, 6].SetValue(item.TimeZone);
                // Columns 2 and 3 hold TimeBefore and TimeAfter, so they get the date/time width.
                worksheet.Columns[2].SetWidth(columnWidth);
                worksheet.Columns[3].SetWidth(columnWidth);
                ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    BarExport.Value++;
                }));
            }
        }

        /// <summary>
        /// Same pattern for the self-diagnostic log: 6 columns, and a silent return for anything
        /// but a List&lt;SelfDiagLogRecordViewModel&gt;.
        /// </summary>
        private void ExportSelfDialLog(Worksheet worksheet, IEnumerable<object> events)
        {
            var records = events as List<SelfDiagLogRecordViewModel>;
            if (records == null)
                return;
            ColumnWidth columnWidth = new ColumnWidth(WidthDateTime, false);

            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                worksheet.Cells[0, 0].SetValue(String.Format("{0}", "Контроллер"));
                worksheet.Cells[0, 1].SetValue(String.Format("{0}", "Индекс"));
                worksheet.Cells[0, 2].SetValue(String.Format("{0}", "Источник события"));
                worksheet.Cells[0, 3].SetValue(String.Format("{0}", "Событие"));
                worksheet.Cells[0, 4].SetValue(String.Format("{0}", "Код события"));
                worksheet.Cells[0, 5].SetValue(String.Format("{0}", "Время"));
            }));for (int i = 0; i < records.Count; i++)
            {
                var item = records[i];
                worksheet.Cells[i + 1, 0].SetValue(item.SourceName);
                worksheet.Cells[i + 1, 1].SetValue(item.Index);
                worksheet.Cells[i + 1, 2].SetValue(item.EventSource);
                worksheet.Cells[i + 1, 3].SetValue(item.EventType);
                worksheet.Cells[i + 1, 4].SetValue(item.EventCode);
                // The timestamp is stored as the text its ToString() returns, while
                // ExportControllerLog hands Timestamp to SetValue as is.
                worksheet.Cells[i + 1, 5].SetValue(item.Timestamp.ToString());
                // Column 5 is the time column, so it alone gets the date/time width.
                worksheet.Columns[5].SetWidth(columnWidth);
                ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    BarExport.Value++;
                }));
            }
        }

        /// <summary>
        /// Same pattern for the controller log: 7 columns including the device address, and a
        /// silent return for anything but a List&lt;ControllerLogRecordViewModel&gt;.
        /// </summary>
        private void ExportControllerLog(Worksheet worksheet, IEnumerable<object> events)
        {
            var records = events as List<ControllerLogRecordViewModel>;
            if (records == null)
                return;

            ColumnWidth columnWidth = new ColumnWidth(WidthDateTime, false);

            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                worksheet.Cells[0, 0].SetValue(String.Format("{0}", "Контроллер"));
                worksheet.Cells[0, 1].SetValue(String.Format("{0}", "Устройство"));
                worksheet.Cells[0, 2].SetValue(String.Format("{0}", "Индекс"));
                worksheet.Cells[0, 3].SetValue(String.Format("{0}", "Источник события"));
                worksheet.Cells[0, 4].SetValue(String.Format("{0}", "Событие"));
                worksheet.Cells[0, 5].SetValue(String.Format("{0}", "Код события"));
                worksheet.Cells[0, 6].SetValue(String.Format("{0}", "Время"));
            }));for (int i = 0; i < records.Count; i++)
            {
                var item = records[i];
                worksheet.Cells[i + 1, 0].SetValue(item.SourceName);
                worksheet.Cells[i + 1, 1].SetValue(item.Address);
                worksheet.Cells[i + 1, 2].SetValue(item.Index);
                worksheet.Cells[i + 1, 3].SetValue(item.EventSource);

                worksheet.Cells[i + 1, 4].SetValue(item.EventType);
                worksheet.Cells[i + 1, 5].SetValue(item.EventCode);
                // Passed without conversion, so the SetValue overload that is chosen depends on
                // the type of Timestamp.
                worksheet.Cells[i + 1, 6].SetValue(item.Timestamp);
                worksheet.Columns[6].SetWidth(columnWidth);
                ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    BarExport.Value++;
                }));
            }
        }
        /// <summary>
        /// Adds one sheet per log to a single workbook, in list order, each named after its log. It
        /// returns them so ColoringSheet can style every sheet. Called on the export thread.
        /// </summary>
        List<Worksheet> FillWorksheet(List<EventLogsChecker> logs, Workbook workbook)
        {
            var sheets = new List<Worksheet>();
            foreach (var log in logs)
            {
                var currentWorksheet = workbook.Worksheets.Add();
                currentWorksheet.Name = log.Name;
                // Columns without an explicit width use 140; the writers then set only their
                // date/time columns to WidthDateTime.
                currentWorksheet.DefaultColumnWidth = new ColumnWidth(140, true);
                // The bar is reset to 0 and its maximum set to this log's event count before each
                // log, so it tracks one sheet at a time. For example, logs of 50, 20 and 10 events
                // make it fill three times.
                ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    BarExport.Value = 0;
                }));
                ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                {
                    BarExport.Maximum = log.Events.Count();
                }));
                // These are separate ifs, but a List<T> matches only its own T, so at most one
                // writer runs. An Events collection of any other type still gets a sheet, only
                // with no cells written.
                if (log.Events is List<ControllerLogRecordViewModel>)
                {
                    ExportControllerLog(currentWorksheet, log.Events);
                }
                if (log.Events is List<SelfDiagLogRecordViewModel>)
                {
                    ExportSelfDialLog(currentWorksheet, log.Events);
                }
                if (log.Events is List<TimeSyncRecordViewModel>)
                {
                    ExportTimeSyncLog(currentWorksheet, log.Events);
                }
                if (log.Events is List<SyncKPLogRecordViewModel>)
                {
                    ExportTimeSyncKPLog(currentWorksheet, log.Events);
                }
                sheets.Add(currentWorksheet);
            }
            return sheets;
        }
        /// <summary>
        /// Single-log form used when each log goes to its own file. It follows the same steps as
        /// the list form but sets no DefaultColumnWidth, so the new sheet keeps the workbook
        /// default.
        /// </summary>
        Worksheet FillWorksheet(EventLogsChecker log, Workbook workbook)
        {
            var currentWorksheet = workbook.Worksheets.Add();
            currentWorksheet.Name = log.Name;
            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                BarExport.Value = 0;
            }));
            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                BarExport.Maximum = log.Events.Count();
            }));
            if (log.Events is List<ControllerLogRecordViewModel>)
            {
                ExportControllerLog(currentWorksheet, log.Events);
            }
            if (log.Events is List<SelfDiagLogRecordViewModel>)
            {
                ExportSelfDialLog(currentWorksheet, log.Events);
            }
            if (log.Events is List<TimeSyncRecordViewModel>)
            {
                ExportTimeSyncLog(currentWorksheet, log.Events);
            }
            if (log.Events is List<SyncKPLogRecordViewModel>)
            {
                ExportTimeSyncKPLog(currentWorksheet, log.Events);
            }
            return currentWorksheet;

        }

        /// <summary>
        /// Fills each header cell dark gray across the used columns, then applies one border set to
        /// the whole used range. By the CellBorders constructor order, the outer edges are medium,
        /// the inside lines thin and the diagonals none.
        /// </summary>
        void ColoringSheet(List<Worksheet> currentWorksheet)
        {
            foreach (var item in currentWorksheet)
            {
                for (int i = 0; i < item.UsedCellRange.ColumnCount; i++)
                {
                    item.Cells[0, i].SetFill(new PatternFill(PatternType.Solid, Colors.DarkGray, Colors.Transparent));
                }
                var border = new CellBorders(
                       new CellBorder(CellBorderStyle.Medium, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 70, 130, 180)),//steelblue
                       new CellBorder(CellBorderStyle.Medium, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 70, 130, 180)),
                       new CellBorder(CellBorderStyle.Medium, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 70, 130, 180)),
                       new CellBorder(CellBorderStyle.Medium, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 70, 130, 180)),
                       new CellBorder(CellBorderStyle.Thin, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 135, 206, 235)), // skyblue
                       new CellBorder(CellBorderStyle.Thin, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 135, 206, 235)), // skyblue
                       new CellBorder(CellBorderStyle.None, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 70, 130, 180)), // steelblue
                       new CellBorder(CellBorderStyle.None, Telerik.Windows.Documents.Spreadsheet.Model.ThemableColor.FromArgb(255, 70, 130, 180))); // steelblue
                item.Cells[item.UsedCellRange].SetBorders(border);
            }
        }

        /// <summary>
        /// Registers both format providers with the static manager, then runs the dialog and the
        /// write inside a synchronous Invoke on the UI thread. The export thread therefore waits
        /// until the user closes the dialog and the file is written before it builds the next
        /// workbook.
        /// </summary>
        void SaveToFile(Workbook myMetteringBook, bool inOneFile, int index)
        {

            var xlsxProvider = new XlsxFormatProvider();
            var csvProvider = new CsvFormatProvider();
            WorkbookFormatProvidersManager.RegisterFormatProvider(xlsxProvider);
            WorkbookFormatProvidersManager.RegisterFormatProvider(csvProvider);
            ButtonExport.Dispatcher.Invoke(new Action(delegate ()
            {
                // A combined export offers only xlsx; a per-log export also offers csv and all
                // files. xlsx is filter 1 in both.
                var filter = inOneFile
                    ? String.Format("{1}-файл (*.{0})|*.{0}", "xlsx", "Excel")
                    : String.Format("{1}-файл (*.{0})|*.{0}|{3}-файл (*.{2})|*.{2}|Все Файлы (*.*)|*.*", "xlsx", "Excel", "csv", "CSV");
                // The default name carries the current time. Per-log files add the index, so the
                // second log gives "logs2 " followed by the date and time; with inOneFile true the
                // index is ignored.
                var name = inOneFile
                    ? "logs " + DateTime.Now.ToString("dd-MM-yy HH-mm-ss")
                    : "logs" + (index).ToString() + " " + DateTime.Now.ToString("dd-MM-yy HH-mm-ss");
                global::Dialogs.Service.FileDialogResult result = global::Dialogs.Service.SaveFileDialogService(filter, 1, "xlsx", name, null);
                if (result.Confirmed)
                {
                    try
                    {
                        // The name is recorded before the file is created, so it stays in
                        // SavedFileNames even if File.Create or the export throws.
                        if (DataContext is EventExportViewModel eventExportViewModel)
                        {
                            eventExportViewModel.SaveFileName(result.FileName);
                        }
                        using (var stream = File.Create(result.FileName))
                        {

                            // Filter index 1 writes xlsx; any other choice, including all files,
                            // writes csv.
                            WorkbookFormatProvidersManager.Export(myMetteringBook, result.FilterIndex == 1 ? "xlsx" : "csv", stream);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure in creating or writing the file is reported here, and
                        // ExportProfiles then goes on with the next workbook.
                        MessageBox.Show("Ошибка: \"" + e.Message.ToString(CultureInfo.InvariantCulture) + "\"\n Закройте программу и повторите попытку сохранения", string.Empty, MessageBoxButton.OK);
                    }
                }

                // Puts the caption back to Export after every dialog, confirmed or not, undoing
                // the Cancel caption that StartExport set.
                ButtonExport.Content = global::Common.Strings.Properties.Resources.Export;
            }), new object[0]);
            // The bar is left at 0 with a maximum of 100 after each save, ready for the next log
            // or export.
            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate
            {
                BarExport.Value = 0;
            }));

            ButtonExport.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
            {
                BarExport.Maximum = 100;
            }));
        }
        /// <summary>
        /// Runs on the export thread. In one-file mode every log goes into one workbook with one
        /// save dialog. Otherwise each log gets its own workbook and dialog, numbered from 1 in
        /// list order.
        /// </summary>
        void ExportProfiles(List<EventLogsChecker> logs, bool inOneFile)
        {
            if (inOneFile)
            {
                var myMetteringBook = new Workbook();
                List<Worksheet> currentWorksheets = FillWorksheet(logs, myMetteringBook);
                ColoringSheet(currentWorksheets);
                SaveToFile(myMetteringBook, true, 1);
            }
            else
            {
                var index = 1;
                foreach (var log in logs)
                {
                    var myMetteringBook = new Workbook();
                    Worksheet currentWorksheet = FillWorksheet(log, myMetteringBook);
                    ColoringSheet(new List<Worksheet> { currentWorksheet });
                    SaveToFile(myMetteringBook, false, index++);
                }
            }
        }

        /// <summary>
        /// Clears the saved file names first, so Open only sees files from this run; this also
        /// happens when the click cancels a running export. The thread state then chooses the
        /// action, and states not listed, such as combined flag values, do nothing.
        /// </summary>
        void StartExport(bool inOneFile, List<EventLogsChecker> logs)
        {
            if (this.DataContext is Melnoro.ViewModel.DialogViewModels.EventExportViewModel eventExportViewModel)
            {
                eventExportViewModel.ClearSavedFileNames();
            }
            if (_exportThread == null)
            {
                // Created only while the field is null, and then started by the Unstarted case
                // below. The delegate captures this call's logs and inOneFile.
                _exportThread = new System.Threading.Thread(delegate ()
                {
                    ExportProfiles(logs, inOneFile);
                });
            }
            switch (_exportThread.ThreadState)
            {
                case ThreadState.Unstarted:
                    _exportThread.Start();
                    ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        BarExport.Value = 0;
                        ButtonExport.Content = global::Common.Strings.Properties.Resources.Cancel;
                    }));
                    break;
                case ThreadState.Stopped:
                case ThreadState.Aborted:
                    // A Thread cannot be started twice, so a finished or aborted worker is
                    // replaced by a new one that carries this click's arguments.
                    _exportThread = new System.Threading.Thread(delegate ()
                    {
                        ExportProfiles(logs, inOneFile);
                    });
                    _exportThread.Start();
                    ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        BarExport.Value = 0;
                        ButtonExport.Content = global::Common.Strings.Properties.Resources.Cancel;
                    }));
                    break;
                // A click while the worker runs, or waits on the dispatcher for the save dialog,
                // acts as Cancel: the UI reset is queued, then the thread is aborted.
                case ThreadState.Running:
                case ThreadState.WaitSleepJoin:
                    ButtonExport.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(delegate ()
                    {
                        BarExport.Value = 0;
                        ButtonExport.Content = global::Common.Strings.Properties.Resources.Export;
                    }));
                    _exportThread.Abort();
                    break;

            }
        }
        /// <summary>
        /// Needs ItemsSource to be an ObservableCollection&lt;EventLogsChecker&gt;, or it does
        /// nothing. One checked log exports to a single file. Several checked logs prompt for
        /// combining: Yes gives one workbook, No gives one file per log, and any other answer does
        /// nothing. With none checked nothing happens. While an export runs, the same path reaches
        /// StartExport, which cancels instead.
        /// </summary>
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            var items = ListExport.ItemsSource as ObservableCollection<EventLogsChecker>;
            if (items == null)
                return;
            int countExport = items.Count(x => x.IsCheck);
            if (countExport == 1)
            {
                // One log uses the single-file path, so only xlsx is offered and the default name
                // has no index.
                StartExport(true, items.Where(x => x.IsCheck).ToList());
            }
            if (countExport > 1)
            {
                var result = DialogServiceExtentions.MessageBox(global::Common.Strings.Properties.Resources.ExportToOneFile, string.Empty,
                    MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
                if (result == MessageBoxResult.Yes)
                {
                    StartExport(true, items.Where(x => x.IsCheck).ToList());
                }
                if (result == MessageBoxResult.No)
                {
                    StartExport(false, items.Where(x => x.IsCheck).ToList());
                }
            }
        }

        /// <summary>
        /// Opens each file recorded by SaveToFile that still exists, with Process.Start; names
        /// whose files are missing are skipped.
        /// </summary>
        private void ButtonOpen_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is EventExportViewModel eventExportViewModel)
            {
                foreach (var fileName in eventExportViewModel.SavedFileNames)
                {
                    if (File.Exists(fileName))
                    {
                        System.Diagnostics.Process.Start(fileName);
                    }
                }
            }
        }

        /// <summary>
        /// Copies the view model's ExportedFilePath to the clipboard; this does not read
        /// SavedFileNames.
        /// </summary>
        private void ButtonCopy_OnClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is EventExportViewModel eventExportViewModel)
            {
                System.Windows.Clipboard.SetText(eventExportViewModel.ExportedFilePath);
            }
        }
    }
}
