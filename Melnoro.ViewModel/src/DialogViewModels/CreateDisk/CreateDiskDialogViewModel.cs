/*
 * Backs a paged dialog that uploads a system archive to a controller and then creates disk
 * partitions on a chosen USB device. Moving forward past page 1 reads device types from the
 * archive and uploads it. Moving past page 2 runs the partition script. Each run shows a modal
 * progress window around a CreateFlashDiskService. The archive path and USB device labels are
 * stored in the registry and reloaded on construction, while the selected USB entry and device
 * type sit in static fields that carry over to later instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Dialogs;
using GalaSoft.MvvmLight;
using Grid;
using CommonServiceLocator;
using Microsoft.Win32;
using Common.Strings;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.MelnoroProject;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Audit;
using Melnoro.Model.Services.Update;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels.Backup;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Properties;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.DialogViewModels.CreateDisk
{
    public class CreateDiskDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Device paths are DevUsb plus an index from 0 to cntDevUsb - 1, giving /dev/usb0 through
        /// /dev/usb9. The same index keys _usbDevicesInfo and gives the label's position in the
        /// registry string.
        /// </summary>
        private const string DevUsb = "/dev/usb";
        private const int cntDevUsb = 10;
        /// <summary>
        /// Separates the device labels in the registry string and the lines of the identification
        /// script output.
        /// </summary>
        private const char usbDevSep = '\n';
        /// <summary>
        /// Text looked for in the labels when the default USB entry is chosen after labels are
        /// loaded or identified.
        /// </summary>
        private const string usbDeviceNameDefault = "USB CF";

        /// <summary>
        /// One display string per device index. Each entry starts as the bare path and gains " -
        /// label" once UpdateDevUsbInfo runs. UsbSelect exposes this array directly, so it is
        /// changed in place.
        /// </summary>
        private readonly string[] _usb;
        /// <summary>
        /// Static, so the chosen USB entry and device type survive the dialog and are reused by the
        /// next instance.
        /// </summary>
        private static string _usbSelectItem;
        private static DeviceCodeViewModel _deviceSelectItem;
        /// <summary>
        /// Device labels by index, filled from the registry or from identification output. An index
        /// without a label has no key.
        /// </summary>
        private readonly IDictionary<int, string> _usbDevicesInfo;
        private ICommand _selectArchivePathCommand;
        private ICommand _usbSelectIdentificationCommand;
        private readonly IServiceLocator _service;
        private readonly AgentController _agent;
        private string _pathToSystemArchive;
        /// <summary>
        /// Set only when LoadControllersTypes reads the cached archive. OnPageChanged compares the
        /// chosen path with it to skip loading that archive again.
        /// </summary>
        private string _systemTarPathInCache;
        private int _selectedTabIndex;
        private readonly NLog.Logger _logger;
        private readonly IAudit _audit;

        public CreateDiskDialogViewModel(IServiceLocator service, AgentController agentController)
        {
            _audit = service.GetInstance<IAudit>();
            _logger = NLog.LogManager.GetCurrentClassLogger();
            Title = Resources.StateCreatePartitions;
            _service = service;
            _agent = agentController;
            // Both step states start as not executed, so the report has a value for each before
            // anything runs.
            UpdateState(Resources.StateNotExecuted, nameof(StateCreatingDiskPartitions));
            UpdateState(Resources.StateNotExecuted, nameof(StateLoadingSystemArchive));

            _usbDevicesInfo = new Dictionary<int, string>();
            _usb = new string[cntDevUsb];
            for (int i = 0; i < cntDevUsb; i++)
            {
                _usb[i] = $"{DevUsb}{i}";
            }
            // Falls back to /dev/usb1 only when no earlier instance left a selection in the static
            // field.
            if (string.IsNullOrWhiteSpace(_usbSelectItem))
            {
                _usbSelectItem = _usb[1];
            }

            // Reading the registry may relabel _usb and move the selection to an entry whose label
            // contains usbDeviceNameDefault.
            LoadSettingsFromRegistry();
            // Reads device types from the cached archive off the calling thread. A failure is only
            // logged, and the loading state keeps its not-executed value.
            Task.Factory.StartNew(()=>
            {
                try
                {
                    LoadControllersTypes();
                    UpdateState(Resources.StateLoadSystemArchiveFromCache, nameof(StateLoadingSystemArchive));
                }
                catch(Exception ex)
                {
                    _logger.Error(ex, Resources.StateLoadingSystemArchive + "... " + Resources.StateFail);
                }

            });
        }

        public void LoadSettingsFromRegistry()
        {
            // Registry.GetValue returns null when the key itself is absent, and returns the
            // supplied empty string when only the value is absent.
            object pathToKpLogArchive = Registry.GetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistrySystemArchFileName, string.Empty);
            if (pathToKpLogArchive != null)
                _pathToSystemArchive = pathToKpLogArchive.ToString();
            var res = Registry.GetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistryUsbDevicesDescription, string.Empty);
            if (res == null)
                return;

            // A piece's position is its device index, so the second piece labels /dev/usb1. Empty
            // pieces are skipped and pieces past index 9 are ignored.
            string[] strs = res.ToString().Split(usbDevSep);
            for (int i = 0; i < strs.Count() && i < cntDevUsb; i++)
            {
                var deviceMark = strs[i];
                if (!deviceMark.IsNullOrEmpty())
                {
                    _usbDevicesInfo[i] = deviceMark;
                }
            }
            // With no labels found, _usb keeps the bare paths and the selection is not touched.
            if(_usbDevicesInfo.Count > 0)
            {
                UpdateDevUsbInfo();
                SetSelectedUsbItemByDescription(usbDeviceNameDefault);
            }
        }

        /// <summary>
        /// Rebuilds every entry, so an index without a label shows Resources.Undefined: index 3
        /// becomes "/dev/usb3 - " followed by that text. Because the array is edited in place,
        /// UsbSelect is raised to make bound lists reread it.
        /// </summary>
        public void UpdateDevUsbInfo()
        {
            for (int i = 0; i < cntDevUsb; i++)
            {
                string info;

                if (_usbDevicesInfo.TryGetValue(i, out info))
                {
                    _usb[i] = $"{DevUsb}{i} - {info}";
                }
                else
                {
                    _usb[i] = $"{DevUsb}{i} - {Resources.Undefined}";
                }
            }
            RaisePropertyChanged(nameof(UsbSelect));
        }

        /// <summary>
        /// Writes exactly cntDevUsb pieces, each followed by a separator and empty where an index
        /// has no label, so each label keeps its index on reload. A label only at index 1 gives a
        /// separator, the label, then nine more separators. A failed registry write is logged, not
        /// thrown.
        /// </summary>
        public void SaveDevUsbInfoToRegistry()
        {
            string devDescriptons = string.Empty;
            for (int i = 0; i < cntDevUsb; i++)
            {
                string info;
                if(_usbDevicesInfo.TryGetValue(i, out info))
                {
                    devDescriptons += info;
                }
                devDescriptons += usbDevSep;
            }
            try
            {
                Registry.SetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistryUsbDevicesDescription, devDescriptons);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, Resources.ErrorMsgSaveInRegistry + "... " + ex.Message);
            }
        }

        /// <summary>
        /// Selects the first label found during enumeration that contains the text. The key range
        /// check keeps the _usb index valid. With no match the selection stays as it was.
        /// </summary>
        public void SetSelectedUsbItemByDescription(string description)
        {
            foreach (var usbInfo in _usbDevicesInfo)
            {
                if(usbInfo.Value.Contains(description) && usbInfo.Key >= 0 && usbInfo.Key < cntDevUsb)
                {
                    _usbSelectItem = _usb[usbInfo.Key];
                    RaisePropertyChanged(nameof(UsbSelectItem));
                    return;
                }
            }
        }

        public int SelectedPageIndex
        {
            get { return _selectedTabIndex; }
            // The step for the page being left runs before the index changes. If the step fails
            // the index stays, but both notifications are still raised, so a bound view rereads
            // the unchanged index and the Next state.
            set
            {
                if (_selectedTabIndex != value)
                {
                    if (OnPageChanged(_selectedTabIndex, value))
                    {
                        _selectedTabIndex = value;
                    }
                    RaisePropertyChanged(nameof(SelectedPageIndex));
                    RaisePropertyChanged(nameof(CanMoveNext));
                }
            }
        }

        public string Report
        {
            // Built fresh on each read. OnPageChanged raises it after partitioning so both step
            // states show.
            get { return GetReport(); }
        }

        public string ScriptReport { get; private set; }

        public bool ScriptReportVisible => !string.IsNullOrWhiteSpace(ScriptReport);

        public string Title { get; }

        public ICommand SelectArchivePathCommand
        {
            get { return _selectArchivePathCommand ?? (_selectArchivePathCommand = new MelnoroCommand(SelectArchivePath)); }
        }

        public ICommand USBSelectIdentificationCommand
        {
            get { return _usbSelectIdentificationCommand ?? (_usbSelectIdentificationCommand = new MelnoroCommand(USBSelectIdentification)); }
        }

        public IEnumerable<string> UsbSelect => _usb;

        /// <summary>
        /// Filled by LoadControllersTypes from the archive's device types, and null until a load
        /// succeeds.
        /// </summary>
        public IEnumerable<DeviceCodeViewModel> DeviceSelect { get; private set; } 

        public DeviceCodeViewModel DeviceSelectItem
        {
            get { return _deviceSelectItem; }
            set
            {
                // A null value is ignored, so the selection cannot be cleared here, not even by a
                // failed lookup in LoadControllersTypes.
                if (value == null || ReferenceEquals(_deviceSelectItem, value))
                    return;

                _deviceSelectItem = value;
                RaisePropertyChanged(nameof(DeviceSelectItem));
                RaisePropertyChanged(nameof(CanMoveNext));
            }
        }
        public string UsbSelectItem
        {
            get { return _usbSelectItem; }
            set
            {
                if (value == null || _usbSelectItem == value)
                    return;

                _usbSelectItem = value;
                RaisePropertyChanged(nameof(UsbSelect));
            }
        }

        public string StateCreatingDiskPartitions { get; private set; }
        public string StateLoadingSystemArchive { get; private set; }

        public string PathToSystemArchive
        {
            get { return _pathToSystemArchive; }
            // Each change is written to the registry at once. A failed write is logged and the new
            // path is kept anyway.
            set
            {
                if (_pathToSystemArchive == value) return;

                _pathToSystemArchive = value;
                try
                {
                    Registry.SetValue(Settings.Default.RegistryDiskPartParamsPath, Settings.Default.RegistrySystemArchFileName, _pathToSystemArchive);
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, Resources.ErrorMsgSaveInRegistry + "... " + ex.Message);
                }

                RaisePropertyChanged(nameof(PathToSystemArchive));
                RaisePropertyChanged(nameof(CanMoveNext));
            }
        }

        public bool CanMoveNext => CanNext();

        private KP_HotReserveType GetControllerType()
        {
            // Asks the shared controller list whether this agent is its selected reserve
            // controller. The result goes to each CreateFlashDiskService and picks the connection
            // string.
            return _service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_agent) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
        }

        private string GetConnectionStr(bool withName = true)
        {
            // Same reserve check as GetControllerType. withName false gives the shorter string
            // used in progress window titles.
            var isReserveController = _service.GetInstance<ControllersListViewModel>().IsSelectedReserveController(_agent);
            return _agent.GetConnectionString(isReserveController, withName);
        }

        /// <summary>
        /// Вернуть false - если переходить на новую страницу нельзя
        /// </summary>
        private bool OnPageChanged(int oldSelectedIndex, int newSelectedIndex)
        {
            // Only forward moves run a step. Moving back, or forward from page 0 or from a page
            // past 2, always returns true.
            string connectionString = _agent.GetConnectionString(GetControllerType().IsReserveController());
            bool result = true;
            if (oldSelectedIndex < newSelectedIndex)
            {
                switch (oldSelectedIndex)
                {
                    //Нажат Далее при загрузке архива
                    case 1:
                        _audit.AddRecord(Resources.DownloadingSystemSoftwareArchive, connectionString);
                        // A path equal to the cached archive's path skips LoadSystemArchive, so
                        // that archive is neither read again nor uploaded on this move.
                        if(PathToSystemArchive != _systemTarPathInCache)
                            result = LoadSystemArchive(PathToSystemArchive);
                        break;
                    //Нажат Далее при создании партиций.
                    case 2:
                        // A failed partitioning blocks the move. Report is still raised so the
                        // failure state appears.
                        _audit.AddRecord(Resources.StateCreatePartitions + " (" + GetConnectionStr() + ")", connectionString);
                        result = CreatePartitions();
                        RaisePropertyChanged(nameof(Report));
                        break;
                }
            }
            return result;
        }
        
        private void UpdateState(string state, string propertyStateName)
        {
            // Stores the text in the property named by propertyStateName and raises its change. A
            // name outside the three cases only raises the notification.
            switch (propertyStateName)
            {
                case nameof(StateCreatingDiskPartitions):
                    StateCreatingDiskPartitions = state;
                    break;
                case nameof(StateLoadingSystemArchive):
                    StateLoadingSystemArchive = state;
                    break;
                case nameof(ScriptReport):
                    ScriptReport = state;
                    RaisePropertyChanged(nameof(ScriptReportVisible));
                    break;
            }
            RaisePropertyChanged(propertyStateName);
        }

        private byte[] LoadControllersTypes(string pathToSystemArchive = null)
        {
            // With no path given, the agent's cached system.tar.gz is read. Recording its path
            // lets OnPageChanged recognise the cached archive later.
            if (pathToSystemArchive == null)
            {
                pathToSystemArchive = Path.Combine(FileCache.CachePath(_agent.Physical), @"system.tar.gz");
                _systemTarPathInCache = pathToSystemArchive;
            }

            Dictionary<string, string> res = null;
            byte[] systemTarContent = null;
            try
            {
                // Any read error is replaced by an exception with a generic failure message, so
                // the caller gets no detail. Empty content or an empty type list raises the same
                // message.
                res = CreateFlashDiskService.GetDeviceTypesFromArchive(pathToSystemArchive, out systemTarContent);
            }
            catch (Exception)
            {
                throw new Exception(Resources.StateLoadingSystemArchive + "... " + Resources.StateFail);
            }

            if(systemTarContent == null || systemTarContent.Length == 0 || !res.Any())
            {
                throw new Exception(Resources.StateLoadingSystemArchive + @"... " + Resources.StateFail);
            }
            // Going through the property also writes the path to the registry, the cache path
            // included.
            PathToSystemArchive = pathToSystemArchive;
            // Each key becomes a Name and each value a Code: an entry ("X", "1") gives device X
            // with code 1.
            DeviceSelect = res.Select(t => new DeviceCodeViewModel(t.Key, t.Value)).ToArray();
            RaisePropertyChanged(nameof(DeviceSelect));
            // An earlier choice is kept by matching Name. If the new list has no such name the
            // lookup gives null, which the setter ignores, so the old object stays selected.
            if (DeviceSelectItem == null)
            {
                DeviceSelectItem = DeviceSelect.FirstOrDefault();
            }
            else
            {
               DeviceSelectItem = DeviceSelect.FirstOrDefault(d => d.Name == _deviceSelectItem.Name);
            }
            return systemTarContent;
        }

        /// <summary>
        /// Runs the identification script, runs it once more when the output has no lun= line, then
        /// rebuilds the labels from the output and saves them.
        /// </summary>
        private void USBSelectIdentification()
        {
            string connectionString = _agent.GetConnectionString(GetControllerType().IsReserveController());
            _audit.AddRecord(@"Запущена идентификация флэш диска", connectionString);
            // A matching line gives the digit after lun= as the index and the text between Generic
            // and Rev: as the label. For example, "lun=1 x Generic USB CF Rev:" gives index 1 and
            // label "USB CF " with a trailing space.
            var regex = new Regex($@"lun=(\d)\s.*Generic\s(.*)Rev:");
            const string lunBeginLine = "lun=";
            var service = new CreateFlashDiskService(_agent, CreateFlashDiskService.ExtendedCommand.LoadUSBDeviceInfo, _service, GetControllerType());
            var isCanceled = ShowServiceProgressWindow(Resources.LoadUSBDeviceIdentifications, service);
            var result = service.ScriptOutput;
            if(!result.Contains(lunBeginLine))
            {
                // The same service object is shown again, and its new output replaces the first
                // one.
                isCanceled = ShowServiceProgressWindow(Resources.LoadUSBDeviceIdentifications, service);
            }
            result = service.ScriptOutput;
            if (service.Succeded && result.Contains(lunBeginLine))
            {
                result = service.ScriptOutput;
                // Old labels are cleared only when usable output arrived, so an unsuccessful run
                // keeps the previous labels and display strings.
                _usbDevicesInfo.Clear();
                var lines = result.Split(usbDevSep);
                foreach (var line in lines)
                {
                    if (regex.IsMatch(line))
                    {
                        var match = regex.Match(line);
                        if (match.Groups.Count >= 3)
                        {
                            var number = match.Groups[1].Value.GetTypedValue(0);
                            var description = match.Groups[2].Value.GetTypedValue<string>(null);
                            if (number >= 0)
                            {
                                _usbDevicesInfo[number] = description;
                            }
                        }
                    }
                }
                // Same order as on load: refresh the display strings, choose the default entry,
                // then persist.
                UpdateDevUsbInfo();
                SetSelectedUsbItemByDescription(usbDeviceNameDefault);
                SaveDevUsbInfoToRegistry();
            }
            else if(isCanceled)
            {
                _logger.Error(Resources.LoadUSBDeviceIdentifications+"...\t " + Resources.StateFail);
            }

            if (!service.Succeded || !result.Contains(lunBeginLine))
            {
                _audit.AddRecord(Resources.LoadUSBDeviceIdentifications + "..." + Resources.StateFail + " (" + GetConnectionStr() + ")", null);
            }
        }

        private void SelectArchivePath()
        {
            // Picking a file resets the loading state to not executed. A path that differs from
            // the cached one makes the next move past page 1 load and upload it.
            Service.FileDialogResult fileDialogResult = Service.OpenFileDialogService(Resources.SystemFileFilter, true, true, null, false, Resources.FirmwareChooseTitle, null);
            if (fileDialogResult.Confirmed)
            {
                PathToSystemArchive = fileDialogResult.FileName;
                UpdateState(Resources.StateNotExecuted, nameof(StateLoadingSystemArchive));
            }
        }

        private string GetReport()
        {
            // Two lines, one for archive loading and one for partitioning, each with a tab before
            // its current state text.
            var sb = new StringBuilder();
            sb.Append(Resources.StateLoadingSystemArchive);
            sb.Append("...\t");
            sb.Append(StateLoadingSystemArchive);
            sb.AppendLine();
            sb.Append(Resources.StateCreatePartitions);
            sb.Append("...\t");
            sb.Append(StateCreatingDiskPartitions);
            return sb.ToString();
        }

        private bool CanNext()
        {
            // Page 1 needs an archive path, page 2 needs a device code and a USB entry, and every
            // other page can be left freely.
            switch (_selectedTabIndex)
            {
                case 1:
                    return !string.IsNullOrWhiteSpace(PathToSystemArchive);
                case 2:
                    return CanCreatePartitions();
                default:
                    return true;
            }
        }

        private bool CanCreatePartitions()
        {
            // A device whose Code is empty blocks partitioning even when it is selected.
            return !string.IsNullOrWhiteSpace(_deviceSelectItem?.Code) 
                && !string.IsNullOrWhiteSpace(_usbSelectItem);
        }

        /// <summary>
        /// Works in two phases. First the archive is parsed in a modal slow-operation window, then
        /// its bytes are uploaded by a CreateFlashDiskService in a progress window. The result
        /// decides whether the page may advance.
        /// </summary>
        private bool LoadSystemArchive(string pathToSystemArchive)
        {
            UpdateState(Resources.StateLoadingSystemArchive, nameof(StateLoadingSystemArchive));
            byte[] systemTarContent = null;
            var slowOperationIndicatorViewModel = new SlowOperationIndicatorViewModel(StateLoadingSystemArchive, () =>
            {
                try
                {
                    systemTarContent = LoadControllersTypes(pathToSystemArchive);
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            });
            var result = Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, slowOperationIndicatorViewModel, slowOperationIndicatorViewModel.Title, MessageBoxButton.OK, new Config
            {
                AutoClosePropertyName = slowOperationIndicatorViewModel.AutoClosePropertyName,
                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                UseButtonOkAsCancel = true,
            });
            // When the user cancelled the parse, the state is left as it was instead of being
            // marked failed.
            if(slowOperationIndicatorViewModel.Succeeded == false)
            {
                if (result != MessageBoxResult.Cancel)
                {
                    UpdateState(Resources.StateFail, nameof(StateLoadingSystemArchive));
                }
                return false;
            }

            var service = new CreateFlashDiskService(_agent, systemTarContent, _service, GetControllerType());
            bool isCanceled = ShowServiceProgressWindow(Resources.StateLoadingSystemArchive, service);

            // For an unsuccessful upload, the progress window's error flag picks the wording. With
            // an error message the state is Fail and the error is logged; without one the step
            // shows as cancelled.
            if (service.Succeded)
            {
                UpdateState(Resources.StateSuccess, nameof(StateLoadingSystemArchive));
            }
            else
            {
                if(isCanceled)
                {
                    UpdateState(Resources.StateFail, nameof(StateLoadingSystemArchive));
                    _logger.Error(Resources.StateLoadingSystemArchive + "...\t " + Resources.StateFail);
                }
                else
                {
                    UpdateState(Resources.CommandIsCanceled, nameof(StateLoadingSystemArchive));
                }
            }
            if (!service.Succeded)
            {
                _audit.AddRecord(Resources.StateCreatePartitions + "..." + Resources.StateFail + " (" + GetConnectionStr() + ")", null);
            }
            return service.Succeded;
        }

        private bool CreatePartitions()
        {
            UpdateState(Resources.StateCreatePartitions, nameof(StateCreatingDiskPartitions));
            // Passes the USB entry exactly as it appears in the list, including any " - label"
            // suffix.
            var service = new CreateFlashDiskService(_agent, _service, DeviceSelectItem.Code, UsbSelectItem, GetControllerType());
            string scriptReport;
            bool isCancel = ShowServiceProgressWindow(Resources.StateCreatePartitions, service);
            // The script output becomes ScriptReport only on success; on failure it is dropped.
            scriptReport = service.ScriptOutput;

            if (service.Succeded)
            {
                UpdateState(Resources.StateSuccess, nameof(StateCreatingDiskPartitions));
                UpdateState(scriptReport, nameof(ScriptReport));
            }
            else
            {
                if (isCancel)
                {
                    UpdateState(Resources.StateFail, nameof(StateCreatingDiskPartitions));
                    _logger.Error(Resources.StateCreatePartitions + "...\t " + Resources.StateFail);

                }
                else
                {
                    UpdateState(Resources.CommandIsCanceled, nameof(StateCreatingDiskPartitions));
                }
            }
            // Unlike the other steps, this one writes an audit record for success as well as
            // failure.
            _audit.AddRecord(Resources.StateCreatePartitions + "..." + (service.Succeded ? Resources.StateSuccess : Resources.StateFail) + " (" + GetConnectionStr() + ")", null);
            return service.Succeded;
        }


        private bool ShowServiceProgressWindow(string title, CreateFlashDiskService service)
        {
            // Blocks in a modal window while the service runs, then cleans up the progress view
            // model and returns whether it ended with an error message. Callers then read Succeded
            // and ScriptOutput from the service.
            var serviceProgressViewModel = new ServiceWorkProgressViewModel(title + " " + GetConnectionStr(false), GetConnectionStr(), service, false);
            Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, serviceProgressViewModel, serviceProgressViewModel.Title, MessageBoxButton.OK, new Config
            {
                AutoClosePropertyName = serviceProgressViewModel.AutoClosePropertyName,
                ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel,
                UseButtonOkAsCancel = true,
            });
            serviceProgressViewModel.Cleanup();
            return serviceProgressViewModel.HasErrorMessage;
        }
    }
    /// <summary>
    /// A device type from the archive. Name is shown and used to keep a selection across reloads,
    /// and Code is what partitioning passes to the service.
    /// </summary>
    public class DeviceCodeViewModel
    {
        public DeviceCodeViewModel(string name, string code)
        {
            Code = code;
            Name = name;
        }
        public string Code { get; }

        public string Name { get; }
    }
}
