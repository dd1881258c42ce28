/*
 * Reads an archive file and the counter settings file cnt.cfg from the same folder, groups the
 * archive records by device number and shows them on three profile pages: interval, daily and
 * monthly. Load fills the counter list and the per-counter record map. Choosing a profile or a
 * counter calls RefreshUnits, which keeps that counter's records of the page's indication type,
 * orders them newest first and hands them to the selected page only. When the archive names
 * counters that the settings file lacks, the user may be offered a read of counter descriptions
 * from the controller, and the names read replace the shown names.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Grid;
using Melnoro.CfgFiles.CntCfg;
using Melnoro.CfgFiles.Common.CredentialArchive2arc;
using static Melnoro.CfgFiles.Common.IEDCsv.IEDDeviceCsv;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services.ConfigurationController;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels.DataViewers.CredentialArchive;
using Melnoro.ViewModel.PageViewModels;
using Dialogs;
using System.Windows;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Utils;
using CommonServiceLocator;
using Melnoro.Strings;

namespace Melnoro.ViewModel.DialogViewModels.DataViewers
{
    /// <summary>
    /// ВьюМодель доступа к файлам архива достоверности.
    /// </summary>
    public class CredentialArchiveViewModel : ViewModelBase
    {
        /// <summary>
        /// Шаблон записи в БД для описания счетчика.
        /// </summary>
        private const string TemplateCounterDescriptionTag = @".Счетчики_Э.Счетчик_{0:d3}.Описание";

        /// <summary>
        /// Список счётчиков, по которым есть записи в архиве.
        /// </summary>
        private readonly List<CounterViewModel> _counters;

        /// <summary>
        /// Список профилей.
        /// </summary>
        private readonly List<PageViewModel> _profiles;

        /// <summary>
        /// Выбранный профиль.
        /// </summary>
        private PageViewModel _selectedProfile;

        /// <summary>
        /// Выбранный счётчик.
        /// </summary>
        private CounterViewModel _selectedCounter;

        /// <summary>
        /// Файл с записями из архива достоверности.
        /// </summary>
        private readonly string _archiveFilePath;

        /// <summary>
        /// Файл настройки счётчиков.
        /// </summary>
        private readonly string _countersFilePath;

        /// <summary>
        /// Текст ошибки при загрузке файла первичного архива
        /// </summary>
        private readonly string _errors;

        /// <summary>
        /// Новый список Архива.
        /// </summary>
        private readonly Dictionary<int, List<AccountingUnitViewModel>> _units;

        /// <summary>
        /// Контроллер.
        /// </summary>
        private readonly AgentController _agent;

        public CredentialArchiveViewModel(AgentController agent, string archiveFilePath)
        {
            _agent = agent;
            _archiveFilePath = archiveFilePath;

            // файл настройки счётчиков ищем рядом с файлом архива
            _countersFilePath = Path.Combine(Path.GetDirectoryName(_archiveFilePath), @"cnt.cfg");

            _counters = new List<CounterViewModel>();
            _profiles = new List<PageViewModel>();
            // The pages are created once and reused; this order is the order of Profiles, and the
            // interval page, being first, becomes the selected one.
            _profiles.Add(new IntervalProfilePageViewModel());
            _profiles.Add(new DailyProfilePageViewModel());
            _profiles.Add(new MonthlyProfilePageViewModel());

            _units = new Dictionary<int, List<AccountingUnitViewModel>>();

            // Assigning through the setter runs RefreshUnits; no counter is selected yet, so the
            // interval page receives null.
            SelectedProfile = _profiles.First();
        }

        /// <summary>
        /// Загружает список Архива.
        /// </summary>
        public bool Load()
        {
            // Empties the per-counter record map so records from an earlier load do not mix with
            // this one.
            ClearData();
	        
            var counters = (new CntCfg()).LoadMainConfigurationFromFile(_countersFilePath, null);
            var records = (new CredentialArchive2arc()).GetRecords(_archiveFilePath);
            // Counters from the settings file are added first and keep their configured names.
            foreach (var counter in counters)
            {
                var counterViewModel = new CounterViewModel(counter.ID_CEE, counter.Name);
                _counters.Add(counterViewModel);
            }

            var isCountersListChanged = false;
            foreach (var record in records)
            {
                // A record whose device number matches no counter gets a counter with a generated
                // name, e.g. Devnum 7 gives "Счетчик ЭЭ №7", and the flag records that such names
                // were made.
                if (_counters.IsNullOrEmpty() || !_counters.Any(c => c.ID_CEE == record.Devnum))
                {
                    var newCountersViewModel = new CounterViewModel((int)record.Devnum, "Счетчик ЭЭ №" + record.Devnum);
                    _counters.Add(newCountersViewModel);
                    isCountersListChanged = true;
                }

                var vm = new AccountingUnitViewModel(record);
                // Groups records by device number: the list is created the first time a number
                // appears, and each record is appended in the order the archive returns them.
                if (!_units.TryGetValue((int)record.Devnum, out var countersUnits))
                {
                    _units.Add((int)record.Devnum, new List<AccountingUnitViewModel>());
                }
                _units[(int)record.Devnum].Add(vm);
            }

            // Only when a counter had to be generated from the records is the user offered a read
            // of descriptions.
            if (isCountersListChanged)
            {
                InterrogationOfMeterData();
            }

            // Pushes the newly loaded records of the selected counter to the selected page; Load
            // then returns true.
            RefreshUnits();
            return true;
        }

        /// <summary>
        /// Список профилей.
        /// </summary>
        public IEnumerable<PageViewModel> Profiles
        {
            get { return _profiles; }
        }

        /// <summary>
        /// Выбранный профиль.
        /// </summary>
        public PageViewModel SelectedProfile
        {
            get { return _selectedProfile; }
            set
            {
                if (_selectedProfile == value)
                    return;

                _selectedProfile = value;
                // RefreshUnits updates only the selected page, so switching pages must refresh the
                // newly chosen one.
                RefreshUnits();
                RaisePropertyChanged(() => SelectedProfile);
            }
        }

        /// <summary>
        /// Список Счётчиков
        /// </summary>
        public IEnumerable<CounterViewModel> Counters
        {
            get { return _counters; }
        }

        /// <summary>
        /// Выбранный счетчик.
        /// </summary>
        public CounterViewModel SelectedCounter
        {
            get { return _selectedCounter; }
            set
            {
                if (_selectedCounter == value)
                    return;

                _selectedCounter = value;
                // A different counter changes which record list the selected page shows.
                RefreshUnits();
                RaisePropertyChanged(() => SelectedCounter);
            }
        }

        /// <summary>
        /// Текст ошибки при загрузке файла первичного архива.
        /// </summary>
        public string Errors => _errors;

        /// <summary>
        /// Очищает список записей архива.
        /// </summary>
        private void ClearData()
        {
            if (_units != null && _units.Count != 0)
                _units.Clear();
        }

        /// <summary>
        /// Фильтрует список данных по выбранному счетчику для каждого профиля.
        /// </summary>
        private void RefreshUnits()
        {
            // Before any profile is selected there is no page to fill.
            if (SelectedProfile == null)
                return;


            // At most one of the three casts matches the selected page. The branches differ only
            // in the indication type they keep: Prof1 for interval, Day for daily, Month for
            // monthly.
            var intervalProfile = SelectedProfile as IntervalProfilePageViewModel;
            if (intervalProfile != null)
            {
                // No selected counter, no records for its number or an empty list all clear the
                // page with null.
                if (SelectedCounter == null || !_units.TryGetValue(SelectedCounter.ID_CEE, out var units) || units.IsNullOrEmpty())
                    intervalProfile.UpdateUnits(null);
                else
                {
                    var intervalUnits = units.Where(u => u.IndicationType == EIndicationType.Prof1);
                   
                    if (!intervalUnits.IsNullOrEmpty())
                    {
                        // Newest first; the interval page takes its start day from these records
                        // and keeps this order within a day.
                        intervalUnits = intervalUnits.OrderByDescending(u => u.Timestamp);
                    }

                    intervalProfile.UpdateUnits(intervalUnits);
                }
            }

            var dailyProfile = SelectedProfile as DailyProfilePageViewModel;
            if (dailyProfile != null)
            {
                if (SelectedCounter == null || !_units.TryGetValue(SelectedCounter.ID_CEE, out var units) || units.IsNullOrEmpty())
                    dailyProfile.UpdateUnits(null);
                else
                {
                    var dailyUnits = units.Where(u => u.IndicationType == EIndicationType.Day);

                    if (!dailyUnits.IsNullOrEmpty())
                    {
                        dailyUnits = dailyUnits.OrderByDescending(u => u.Timestamp);
                    }

                    dailyProfile.UpdateUnits(dailyUnits);
                }
            }

            var monthlyProfile = SelectedProfile as MonthlyProfilePageViewModel;
            if (monthlyProfile != null)
            {
                if (SelectedCounter == null || !_units.TryGetValue(SelectedCounter.ID_CEE, out var units) || units.IsNullOrEmpty())
                    monthlyProfile.UpdateUnits(null);
                else
                {
                    var monthlyUnits = units.Where(u => u.IndicationType == EIndicationType.Month);
                    if (!monthlyUnits.IsNullOrEmpty())
                    {
                        monthlyUnits = monthlyUnits.OrderByDescending(u => u.Timestamp);
                    }

                    monthlyProfile.UpdateUnits(monthlyUnits);
                }
            }
        }

        /// <summary>
        /// Опрашивает данные по счетчикам.
        /// </summary>
        private void InterrogationOfMeterData()
        {
            // Without an OPC connection nothing is asked or read, and the generated names stay.
            if (!_agent.HasOPCConnection())
                return;

            // Yes is the default button; any other answer leaves the names unchanged.
            var result = DialogServiceExtentions.MessageBox("Не найдены данные по счетчикам. Произвести опрос недостающих данных?",
                string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);

            if (result != MessageBoxResult.Yes)
                return;

            // One description tag is built per counter in the list, including those from the
            // settings file, so their configured names can be replaced too.
            var tags = new List<string>();
            foreach (var counter in _counters)
            {
                // The format pads the number to three digits, e.g. ID 7 gives
                // ".Счетчики_Э.Счетчик_007.Описание".
                tags.Add(string.Format(TemplateCounterDescriptionTag, counter.ID_CEE));
            }

            var controllersVM = ServiceLocator.Current.GetInstance<ControllersListViewModel>();

            // Whether the reserve controller is selected decides both the connection string and
            // the hot-reserve type passed to the reader.
            var controllerNum = controllersVM.IsSelectedReserveController(_agent) ? KitNumber.SecondDevice : KitNumber.FirstDevice;
            var connectionString = _agent.GetConnectionString(controllersVM.IsSelectedReserveController(_agent), true, true);
            // A one-stage reader for the tag paths above; its results are taken from ReadResultStr
            // after the dialog returns.
            var parameterReader = new ParametersReader(
                                    parameterPath: tags.ToArray(),
                                    controllerAgent: _agent,
                                    services: ServiceLocator.Current,
                                    stagesCount: 1,
                                    reserveType: controllerNum == KitNumber.FirstDevice ? KP_HotReserveType.MainController : KP_HotReserveType.Reserve);
            var workViewModel = new ServiceWorkProgressViewModel("Опрос данных счетчиков", connectionString, parameterReader, false);
            // The progress dialog is modal; its single button acts as cancel and stops the running
            // service.
            Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, workViewModel, workViewModel.Title, MessageBoxButton.OK,
                new Config
                {
                    AutoClosePropertyName = workViewModel.AutoClosePropertyName,
                    ConfirmButtonTitle = Resources.Cancel,
                    UseButtonOkAsCancel = true,
                    CancelHandler = () => workViewModel.StopService()
                });

            // Cleanup runs whether or not the read completed.
            workViewModel.Cleanup();

            // Names are applied only when the work completed; otherwise every counter keeps its
            // current name.
            if (workViewModel.Completed)
            {
                foreach (var result1 in parameterReader.ReadResultStr)
                {
                    // Null or blank values are skipped, so an empty description never overwrites a
                    // name.
                    var name = result1.Value?.ToString();
                    if (!string.IsNullOrWhiteSpace(name))
                    {
                        foreach (var counter in _counters)
                        {
                            var tag = string.Format(TemplateCounterDescriptionTag, counter.ID_CEE);
                            // Each result is matched to its counter by rebuilding the same tag
                            // string; the first match takes the name and the search stops.
                            if (tag != result1.Key)
                                continue;
                            counter.Name = name;
                            break;
                        }
                    }
                }
            }
        }
    }
}
