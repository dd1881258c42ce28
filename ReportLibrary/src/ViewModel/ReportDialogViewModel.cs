/*
 * Backs the report dialog. It holds the current report handler, the checkable object tree, the
 * generated workbook, and the recent and favourite report lists, exposing them through
 * change-notifying properties and lazily created relay commands. Generating a report starts in
 * DoReport, which stamps the handler with the time, the checked objects and the accuracy. It then
 * starts a BackgroundWorker: DoWork builds the workbook, and the completion handler publishes it
 * as ReportSource and appends a memento to LastReports. Both lists are loaded lazily from
 * serialized storage, capped at ten entries by CountedAdd, and written back by Closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using Grid;
using Microsoft.Win32;
using Valnevia.Controls;
using ReportLibrary.Properties;
using ReportLibrary.Tree;
using Telerik.Windows;
using Telerik.Windows.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Collections.ObjectModel;
using Telerik.Windows.Data;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.OpenXml.Xlsx;
using Telerik.Windows.Documents.Spreadsheet.FormatProviders.TextBased.Csv;
using Timer = System.Timers.Timer;
using Workbook = Telerik.Windows.Documents.Spreadsheet.Model.Workbook;

namespace ReportLibrary.ViewModel
{
    public partial class ReportDialogViewModel : ViewModelBase
    {
        #region Fields

        private bool _isRibbonVisible;
        private bool _isLoading;
        private bool _isReportSelectorVisible; // Признак видимости боковой панели выбора отчета;
        /// <summary>
        /// Mirrors Settings.Default.Accuracy: read once in the constructor and written back on
        /// every NumericAccuracy assignment.
        /// </summary>
        private int _numericAccuracy;
   
        /// <summary>
        /// Null until a report is published; the ReportSource getter substitutes a one-sheet
        /// workbook when it is null.
        /// </summary>
        private Workbook _reportSource;
        private ReportHandler _currentHandler;
        
        /// <summary>
        /// One worker is shared by all generation runs, with its handlers attached once in the
        /// constructor.
        /// </summary>
        private BackgroundWorker _reportWorker;
        private Theme _currentTheme;
        private IEnumerable<EnumMemberViewModel> _reportTypesSource;
        private IEnumerable<IObjectBase> _selectedObjects;
        private IEnumerable<IObjectBase> _checkedObjects;
        /// <summary>
        /// Built lazily by the TreeRoot getter from the current report's object filter.
        /// </summary>
        private ReportObjectWrapper _treeRoot;

        private RelayCommand _viewReportCommand;
        private RelayCommand _loadReportCommand;
        private RelayCommand _closedCommand;
        private RelayCommand _clearStorageCommand;
        private RelayCommand _exportReportCommand;
        private RelayCommand _visReportCommand;
        private RelayCommand<ReportHandler> _doReportCommand;
        private RelayCommand<ReportHandlerMemento> _selectReportCommand;
        private RelayCommand<ReportHandlerMemento> _deleteFromFavoriteCommand;
        /// <summary>
        /// Null until LastReports is first read, which loads it from storage.
        /// </summary>
        private ObservableCollection<ReportHandlerMemento> _lastReports;
        private ObservableCollection<ReportHandlerMemento> _favoriteReports;

        #endregion

        #region Constructors

        public ReportDialogViewModel()
        {
            _isRibbonVisible = true;
            _isReportSelectorVisible = true;
            _numericAccuracy = Settings.Default.Accuracy;
            // Starts as an empty handler, so code can read CurrentHandler.Report before any report
            // is chosen.
            _currentHandler = new ReportHandler();
            _reportWorker = new BackgroundWorker();
            // Subscribing here once lets DoReport call RunWorkerAsync repeatedly without
            // re-attaching handlers.
            _reportWorker.DoWork += WorkerDoBlackWork;
            _reportWorker.RunWorkerCompleted += WorkerDoneBlackWork;
        }

        #endregion

        #region Properties
        public List<ReportExtended> ReportList { get; set; }
        /// <summary>
        /// Последние отчеты;
        /// </summary>
        public ObservableCollection<ReportHandlerMemento> LastReports
        {
            get
            {
                // In the designer, a new empty collection is returned on each read, so storage is
                // never touched.
                if (IsInDesignMode)
                {
                    return new ObservableCollection<ReportHandlerMemento>();
                }
                if (_lastReports == null)
                {
                    // Storage is read only on the first access, and a null result is replaced by
                    // an empty collection so CountedAdd can always add to it.
                    _lastReports = ReportSerializeHelper.GetLastReports() ?? new ObservableCollection<ReportHandlerMemento>();
                }
                return _lastReports;
            }
            set
            {
                _lastReports = value;
            }
        }

        /// <summary>
        /// Избранные отчеты;
        /// </summary>
        public ObservableCollection<ReportHandlerMemento> FavoriteReports
        { 
            get
            {
                if (IsInDesignMode)
                {
                    return new ObservableCollection<ReportHandlerMemento>();
                }
                if (_favoriteReports == null)
                {
                    // Same lazy load as LastReports, with a null result from storage becoming an
                    // empty collection.
                    _favoriteReports = ReportSerializeHelper.GetFavoritesReports() ?? new ObservableCollection<ReportHandlerMemento>();
                }
                return _favoriteReports;
            }
            set
            {
                _favoriteReports = value;
            }
        }
        /// <summary>
        /// Получает или задает текущую тему;
        /// </summary>
        public Theme CurrentTheme
        {
            get
            {
                return _currentTheme;
            }
            set
            {
                _currentTheme = value;
                RaisePropertyChanged(() => CurrentTheme);
            }
        }

        /// <summary>
        /// Определяет видимость рибона;
        /// </summary>
        public bool IsRibbonVisible
        {
            get
            {
                return _isRibbonVisible;
            }
            set
            {
                _isRibbonVisible = value;
                RaisePropertyChanged(() => IsRibbonVisible);
            }
        }

        /// <summary>
        /// Отмечает состояние отчета;
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }
            set
            {
                _isLoading = value;
                RaisePropertyChanged(() => IsLoading);
            }
        }

        /// <summary>
        /// Получает или задает ресурс рабочей книги;
        /// </summary>
        public Workbook ReportSource
        {
            get
            {
                // An unset or null-assigned source becomes a new workbook with one worksheet, so
                // bound views always get a workbook.
                if (_reportSource == null)
                {
                    _reportSource = new Workbook();
                    _reportSource.Sheets.Add(Telerik.Windows.Documents.Spreadsheet.Model.SheetType.Worksheet);
                }
                // Every read protects any unprotected worksheet, so a workbook assigned through
                // the setter is protected the first time it is read; ExportReport lifts this
                // protection before writing.
                foreach (var telerikSheet in _reportSource.Worksheets)
                {
                    if (!telerikSheet.IsProtected)
                    {
                        telerikSheet.Protect("valnevia", Telerik.Windows.Documents.Spreadsheet.Model.Protection.WorksheetProtectionOptions.Default);
                    }
                }
                return _reportSource;
            }
            set
            {
                _reportSource = value;
                RaisePropertyChanged(() => ReportSource);
            }
        }

        /// <summary>
        /// Получает или ставит активный обработичк отчета;
        /// </summary>
        public ReportHandler CurrentHandler
        {
            get
            {
                return _currentHandler;
            }
            set
            {
                _currentHandler = value;
                // Notification comes first. Then, when both the handler and the tree exist, the
                // handler's stored checked objects are applied to the tree. The TreeRoot getter
                // may build the tree at this point if the new handler has a report.
                NotifyHandlerChanged();
                if (_currentHandler != null && TreeRoot != null)
                {
                    SelectFromRoot(_currentHandler);         
                }
            }
        }

        /// <summary>
        /// Получает/ставит точность округления;
        /// </summary>
        public int NumericAccuracy
        {
            get
            {
                return _numericAccuracy;
            }
            set
            {
                _numericAccuracy = value;
                // Each assignment is saved to the application settings at once, so the value is
                // read back by the constructor next time.
                Settings.Default.Accuracy = value;
                Settings.Default.Save();
                RaisePropertyChanged("NumericAccuracy");
            }
        }

        /// <summary>
        /// Получает список перечислимых типов отчета;
        /// </summary>
        public IEnumerable<EnumMemberViewModel> ReportTypesSource
        {
            get
            {
                if (_reportTypesSource == null)
                {
                    // Built from the ReportsTypes enum on the first read and cached afterwards.
                    _reportTypesSource = EnumDataSource.FromType<ReportsTypes>();
                }
                return _reportTypesSource;
            }
        }

        /// <summary>
        /// Выбранные объекты
        /// </summary>
        public IEnumerable<IObjectBase> SelectedObjects
        {
            get
            {
                return _selectedObjects;
            }
            set
            {
                _selectedObjects = value;
                RaisePropertyChanged("SelectedObjects");
            }
        }

        /// <summary>
        /// Команда создания отчета;
        /// </summary>
        public RelayCommand<ReportHandler> DoReportCommand
        {
            get
            {
                if (_doReportCommand == null)
                {
                    _doReportCommand = new RelayCommand<ReportHandler>(DoReport);
                }
                return _doReportCommand;
            }
        }

        /// <summary>
        /// Определяет видимость боковой панели выбора отчета;
        /// </summary>
        public bool IsReportSelectorVisible
        {
            get
            {
                return _isReportSelectorVisible;
            }
            set
            {
                _isReportSelectorVisible = value;
                RaisePropertyChanged("IsReportSelectorVisible");
            }
        }

        public IEnumerable<IObjectBase> CheckedObjects
        {
            get
            {
                return _checkedObjects;
            }
            set
            {
                _checkedObjects = value;
                RaisePropertyChanged("CheckedObjects");
            }
        }

        /// <summary>
        /// Дерево выбираемых объектов;
        /// </summary>
        public ReportObjectWrapper TreeRoot
        {
            get
            {
                // Stays null while the current handler has no report. After that, the tree is
                // built with that report's object filter and cached, so the getter does not
                // rebuild it when the report changes later.
                if (_treeRoot == null && CurrentHandler.Report != null)
                {
                    _treeRoot = new ReportObjectWrapper(ReportStorage.ReportAddressSpace, CurrentHandler.Report.ObjectFilter);        
                }
                return _treeRoot;
            }
            set
            {
                _treeRoot = value;
                RaisePropertyChanged(() => TreeRoot);
            }
        }

        /// <summary>
        /// Команда просмотра отчета;
        /// </summary>
        public RelayCommand ViewReportCommand
        {
            get
            {
                if (_viewReportCommand == null)
                {
                    // Enabled only while CurrentHandler.Report is set; ViewReport asks for a name
                    // and stores the handler as a favourite.
                    _viewReportCommand = new RelayCommand(ViewReport, CanViewReport);
                }
                return _viewReportCommand;
            }
        }

        /// <summary>
        /// Команда загрузки отчета;
        /// </summary>
        public RelayCommand LoadReportCommand
        {
            get
            {
                if (_loadReportCommand == null)
                {
                    _loadReportCommand = new RelayCommand(LoadReport);
                }
                return _loadReportCommand;
            }
        }

        /// <summary>
        /// Команда закрытия;
        /// </summary>
        public RelayCommand ClosedCommand
        {
            get
            {
                if (_closedCommand == null)
                {
                    _closedCommand = new RelayCommand(Closed);
                }
                return _closedCommand;
            }
        }

        /// <summary>
        /// Очищает все отчеты;
        /// </summary>
        public RelayCommand ClearStorageCommand
        {
            get
            {
                if (_clearStorageCommand == null)
                {
                    _clearStorageCommand = new RelayCommand(ClearStorage);
                }
                return _clearStorageCommand;
            }
        }

        /// <summary>
        /// Команда удаления из избранного;
        /// </summary>
        public RelayCommand<ReportHandlerMemento> DeleteFromFavoriteCommand
        {
            get
            {
                if (_deleteFromFavoriteCommand == null)
                {
                    _deleteFromFavoriteCommand = new RelayCommand<ReportHandlerMemento>(DeleteFromFavorite);
                }
                return _deleteFromFavoriteCommand;
            }
        }

        /// <summary>
        /// Выбрать отчет из коллекции
        /// </summary>
        public RelayCommand<ReportHandlerMemento> SelectReportCommand
        {
            get
            {
                if (_selectReportCommand == null)
                {
                    _selectReportCommand = new RelayCommand<ReportHandlerMemento>(SelectReport);
                }
                return _selectReportCommand;
            }
        }

        /// <summary>
        /// Команда Экспорта;
        /// </summary>
        public RelayCommand ExportReportCommand
        {
            get
            {
                if (_exportReportCommand == null)
                {
                    // CanExport enables export only when the current handler has a report.
                    _exportReportCommand = new RelayCommand(ExportReport, CanExport);
                }
                return _exportReportCommand;
            }
        }

        /// <summary>
        /// Рефрешит отчет;
        /// </summary>
        public RelayCommand visReportCommand
        {
            get
            {
                if (_visReportCommand == null)
                {
                    // Dovis only re-raises notifications for the two capability flags of the
                    // handler.
                    _visReportCommand = new RelayCommand(Dovis);
                }
                return _visReportCommand;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Создает отчет;
        /// </summary>
        public void DoReport(ReportHandler reportHandler)
        {
            try
            {
                // Without a report, nothing runs and IsLoading stays false.
                if (CurrentHandler.Report == null)
                {
                    return;
                }
                // Set before the worker starts and cleared in WorkerDoneBlackWork, including when
                // generation fails.
                IsLoading = true;
                CurrentHandler.GenerationTime = DateTime.Now;
                // The checked wrappers are unwrapped to their base objects and materialized into a
                // list, so the worker reads a fixed set instead of querying the tree.
                var checket = TreeRoot.GetChecked();
                var objChecked = checket.Select(obj => obj.BaseObject);
                CurrentHandler.CheckedObjects = objChecked.ToList();
                CurrentHandler.Accuracy = NumericAccuracy;

                // WorkerDoBlackWork builds the workbook from CurrentHandler rather than from this
                // argument. If the worker is still busy, RunWorkerAsync throws
                // InvalidOperationException, which the catch below shows as an alert.
                _reportWorker.RunWorkerAsync(reportHandler);
            }
            catch (Exception ex)
            {
                // Any exception is shown with its full text in a wrapping text box, owned by the
                // storage's active window.
                RadWindow.Alert(new DialogParameters
                {
                    Content = new TextBox { TextWrapping = TextWrapping.Wrap, Text = ex.ToString() },
                    Header = "Ошибка создания отчета",
                    Owner = ReportStorage.ActiveWindow
                });
            }
        }
        /// <summary>
        /// A synchronous variant that builds the workbook from a caller-supplied DataTable on the
        /// calling thread. It sets neither IsLoading nor the checked objects. The result is
        /// published and recorded in LastReports just as on background completion.
        /// </summary>
        public void DoReport(ReportHandler currentHandler, System.Data.DataTable table)
        {
            try
            {
                if (currentHandler.Report == null)
                {
                    return;
                }

                ReportSource = CurrentHandler.Report.GetData(CurrentHandler, table);
                CountedAdd(LastReports, CurrentHandler.GetMemento());
            }
            catch (Exception ex)
            {
                RadWindow.Alert(new DialogParameters
                {
                    Content = new TextBox { TextWrapping = TextWrapping.Wrap, Text = ex.ToString() },
                    Header = "Ошибка создания отчета",
                    Owner = ReportStorage.ActiveWindow
                });
            }
        }
        /// <summary>
        /// Добавляет отчет в избранные;
        /// </summary>
        public void ViewReport()
        {
            // Shows a modal name prompt. Only an explicit confirmation (DialogResult true) stores
            // anything; cancelling leaves the handler's name unchanged.
            NamePrompt prompt = new NamePrompt();
            prompt.ShowDialog();
            if (prompt.DialogResult == true)
            {
                // The name is set on the handler before the memento is taken, so the favourite
                // carries it.
                CurrentHandler.Name = prompt.ReportName;
                CountedAdd(FavoriteReports, CurrentHandler.GetMemento());
            }
        }

        /// <summary>
        /// Выполняет действия при закрытии окна;
        /// </summary>
        public void Closed()
        {
            
            // Unregistering and re-registering ReportViewDlg drops the container's cached
            // instance, so the next resolve creates a new dialog.
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Unregister<ReportViewDlg>();
            GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.Register<ReportViewDlg>();
            // Both lists are persisted only here at close; reading the properties loads them from
            // storage first if they were never touched.
            ReportSerializeHelper.SaveToXML(ReportStorage.FavoritReportSaveName,  FavoriteReports);
            ReportSerializeHelper.SaveToXML(ReportStorage.LastReportSaveName, LastReports);
        }

        /// <summary>
        /// Обработчик, действия, которые выполняет background-process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="doWorkEventArgs"></param>
        public void WorkerDoBlackWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Runs on a pool thread. The workbook becomes e.Result in WorkerDoneBlackWork, and an
            // exception here arrives there as e.Error rather than being thrown.
            doWorkEventArgs.Result = CurrentHandler.Report.GetData(CurrentHandler);
        }

        /// <summary>
        /// Обработичк, действия после окончания работы background-process
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WorkerDoneBlackWork(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cleared first, so the busy state ends on error and on cancellation as well as on
            // success.
            IsLoading = false;
            if (e.Error != null)
            {
                RadWindow.Alert(new DialogParameters
                {
                    Content =new TextBox { TextWrapping = TextWrapping.Wrap, Text = e.Error.ToString() },
                    Header = "Ошибка создания отчета",
                    Owner = ReportStorage.ActiveWindow
                });
                return;
            }
            // A cancelled run leaves the previous ReportSource and the history unchanged.
            if (e.Cancelled)
            {
                return;
            }

            // A result that is not a Workbook becomes null here, and the ReportSource getter then
            // substitutes an empty one-sheet workbook.
            ReportSource = e.Result as Workbook;
            CountedAdd(LastReports, CurrentHandler.GetMemento());
        }

        /// <summary>
        /// Может ли отображать отчет;
        /// </summary>
        /// <returns></returns>
        private bool CanViewReport()
        {
            return CurrentHandler.Report != null;
        }
        /// <summary>
        /// Удаляет из избранного;
        /// </summary>
        /// <param name="memento"></param>
        private void DeleteFromFavorite(ReportHandlerMemento memento)
        {
            // Removal is by equality; a memento not in the list is ignored.
            FavoriteReports.Remove(memento);
        }
        /// <summary>
        /// Очищает хранилище;
        /// </summary>
        private void ClearStorage()
        {
            // Storage is cleared first, then the in-memory lists, so the next Closed writes empty
            // lists.
            ReportSerializeHelper.ClearStorage();
            LastReports.Clear();
            FavoriteReports.Clear();
        }

        private bool CanExport()
        {
            return _currentHandler.Report != null ;
        }

        /// <summary>
        /// Экспортирует отчет книги в excel;
        /// </summary>
        private void ExportReport()
        {
            var xlsxFormatProvider = new XlsxFormatProvider();
            var csvFormatProvider = new CsvFormatProvider();

            // The providers are registered on every export; the Export calls below find them by
            // the "xlsx" and "csv" extensions.
            WorkbookFormatProvidersManager.RegisterFormatProvider(xlsxFormatProvider);
            WorkbookFormatProvidersManager.RegisterFormatProvider(csvFormatProvider);

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = "xlsx";
            // Expands to three choices: Excel-файл (*.xlsx), CSV-файл (*.csv) and Все Файлы (*.*).
            // FilterIndex 1 is the xlsx entry.
            dialog.Filter = String.Format("{1}-файл (*.{0})|*.{0}|{3}-файл (*.{2})|*.{2}|Все Файлы (*.*)|*.*", "xlsx", "Excel", "csv", "CSV");
            dialog.FilterIndex = 1;
            // The default name is the report type's description followed by the current time in
            // parentheses, formatted as day.month.two-digit year and 12-hour hour.minute.
            dialog.FileName = _currentHandler.ReportType.Description() + "(" + DateTime.Now.ToString("dd.MM.yy hh.mm") + ")";
      
            if (dialog.ShowDialog() == true)
            {
                try
                {
                    var wb = ReportSource;

                    // Reading ReportSource has just protected every sheet, so each is unprotected
                    // before writing; the sheets stay unprotected until ReportSource is read
                    // again.
                    foreach (var telerikSheet in wb.Worksheets)
                    {
                        if (telerikSheet.IsProtected)
                        {
                            telerikSheet.Unprotect("valnevia");
                        }
                    }
                    using (var stream = dialog.OpenFile())
                    {
                        // Only the first filter writes xlsx; both the CSV and the all-files
                        // choices write CSV, whatever extension the chosen file has.
                        if (dialog.FilterIndex == 1)
                        {
                        WorkbookFormatProvidersManager.Export(wb, "xlsx", stream);
                        }
                        else
                        {
                            WorkbookFormatProvidersManager.Export(wb, "csv", stream);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown, with advice to close the program and
                    // save again.
                    MessageBox.Show("Ошибка: \"" +
                                    ex.Message.ToString(System.Globalization.CultureInfo.InvariantCulture) +
                                    "\"\n Закройте программу и повторите попытку сохранения", "АРМ ПК ЗАРЯ",
                                    MessageBoxButton.OK);
                }
            }
        }

        private void Dovis()
        {
            // Unlike NotifyHandlerChanged, this raises only the two capability flags.
            RaisePropertyChanged(() => CurrentHandler.IsReportHaveCheckableObjects);
            RaisePropertyChanged(() => CurrentHandler.IsReportHaveParametrs);
        }

        /// <summary>
        /// Выбрать отчет из коллекции
        /// </summary>
        /// <param name="memento"></param>
        private void SelectReport(ReportHandlerMemento memento)
        {
            // The memento is restored into the existing handler object rather than assigned
            // through CurrentHandler, so the setter does not run; the tree check and notifications
            // are therefore done explicitly here.
            CurrentHandler.SetMemento(memento);
            SelectFromRoot(CurrentHandler);
            NotifyHandlerChanged();
        }

        /// <summary>
        /// Добавляет в коллекцию, но не больше 10;
        /// </summary>
        /// <param name="queue"></param>
        /// <param name="memento"></param>
        private void CountedAdd(ObservableCollection<ReportHandlerMemento> queue, ReportHandlerMemento memento)
        {
            // The list grows at the end and the oldest entries at index 0 are dropped. For
            // example, adding an eleventh memento to a list of 10 removes the first, leaving the
            // 10 newest; duplicates are kept.
            queue.Add(memento);
            while (queue.Count > 10)
            {
                queue.RemoveAt(0);
            }
            // Both lists are announced whichever one was passed in.
            RaisePropertyChanged(()=>LastReports);
            RaisePropertyChanged(()=>FavoriteReports);
        }

        /// <summary>
        /// Ищет CurrentHanler в дереве;
        /// </summary>
        private void SelectFromRoot(ReportHandler handler)
        {
            // Checks in the tree the objects stored on the handler; re-raising TreeRoot makes
            // bindings read it again.
            TreeRoot.CheckObject(handler.CheckedObjects);
            RaisePropertyChanged(()=>TreeRoot);
        }

        /// <summary>
        /// Информирует об изменениях свойств
        /// </summary>
        private void NotifyHandlerChanged()
        {
            // Refreshes bindings after the handler's contents change in place. With MvvmLight's
            // expression overload, the final member name of each lambda (for example
            // IsHaveParameters) is raised as a property name on this view model.
            RaisePropertyChanged(() => CurrentHandler);
            RaisePropertyChanged(() => CurrentHandler.DateHandler);
            RaisePropertyChanged(() => CurrentHandler.Report);
            RaisePropertyChanged(() => CurrentHandler.Report.IsHaveParameters);
            RaisePropertyChanged(()=>CurrentHandler.Report.ObjectFilter);
            RaisePropertyChanged(() => CurrentHandler.MeterProfiles);
            RaisePropertyChanged(() => CurrentHandler.IsReportHaveCheckableObjects);
            RaisePropertyChanged(() => CurrentHandler.IsReportHaveParametrs);
        }

        #endregion
    }
}
