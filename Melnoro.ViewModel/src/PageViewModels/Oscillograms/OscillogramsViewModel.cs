/*
 * Runs the oscillogram page for the controller picked through messenger selection. It reads the
 * recording list as file 100 through the controller's IEC agent, builds .bin, .cfg and .dat paths
 * for each item under the configured folder, then downloads selected recordings and converts them
 * to COMTRADE. The list and download reads each run a service inside a modal progress dialog whose
 * Cancel button stops it, and their data is used only when the service reports success and the
 * dialog was not cancelled. Every command shares the list held by _parserOscList: RecieveOscList
 * refills it, item selection flags drive the download and open commands, and a controller change
 * empties it. Remote start commands go through TUWrite, which takes the hot-reserve role from the
 * controllers list.
 */
using Grid;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Model.Services.Oscillograms;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.Main;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Melnoro.Strings.Properties;
using Melnoro.IKPBasis.Oscillograms;
using System.IO;
using System.Text.RegularExpressions;
using Melnoro.CfgFiles.Common;
using Melnoro.ViewModel.Messages;
using Dialogs;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms
{
    /// <summary>
    /// Oscillogram page: reads the list, downloads selected recordings, converts them to COMTRADE,
    /// and sends the remote start commands.
    /// </summary>
    public class OscillogramsViewModel : PageViewModel
    {

        #region Constants

        /// <summary>
        /// The slots are source name, time, start cause, and recording type; unsafe characters are
        /// replaced later.
        /// </summary>
        private const string BinOscillogramFilename = "{0}_{1}_{2}_{3}.bin";      // $"{sourceName}_{time(без :)}_{причина пуска}_{тип осциллограммы}"
        /// <summary>
        /// The .bin, .cfg and .dat formats differ only in extension, so the three files of one
        /// recording share a stem and sit side by side in one folder.
        /// </summary>
        private const string CfgOscillogramFilename = "{0}_{1}_{2}_{3}.cfg";
        private const string DatOscillogramFilename = "{0}_{1}_{2}_{3}.dat";
        /// <summary>
        /// Every character that the pattern below matches is replaced by this string.
        /// </summary>
        private const string FileNameSymbol = "_";
        /// <summary>
        /// Matches the characters Windows does not allow in file names; each one is replaced by an
        /// underscore.
        /// </summary>
        private const string FileNameUnacceptableSymbolsPattern = @"[\\/:*?""<>|]{1}";

        #endregion



        #region Commands

        /// <summary>
        /// Each command field is created on the first read of its property and then reused, so
        /// bindings always get the same instance.
        /// </summary>
        private ICommand _recieveOscListCommand;
        private ICommand _recieveSelectedOscCommand;
        private ICommand _openSelectedOscCommand;
        private ICommand _openSourceOscCommand;
        private ICommand _changeSourceOscCommand;
        private ICommand _downloadAndViewSelectedOscCommand;
        private ICommand _tuOscExecuteCommand;
        private ICommand _tuRMSExecuteCommand;

        #endregion



        private readonly ComponentsConfigViewModel _components;
        /// <summary>
        /// Holds the listed items; the reference never changes, so disposing the list and refilling
        /// it later keeps OscillogramRecords pointing at the same parser.
        /// </summary>
        private readonly OscillogramsListViewModel _parserOscList;

        public OscillogramsViewModel(IServiceLocator serviceLocator, IMessenger messenger)
            : base(serviceLocator, messenger)
        {
            _components = Service.GetInstance<ComponentsConfigViewModel>();
            _parserOscList = new OscillogramsListViewModel();

            // OnSelectModule ignores module selections that are not a Controller, so the current
            // controller and its list stay in place.
            MessengerInstance.Register<SelectedModuleChangedMessage>(this, OnSelectModule);
        }



        internal override PageID ID
        {
            get { return PageID.Oscillograms; }
        }

        public override TagID Function
        {
            get { return TagID.MelnoroTabOscillograms; }
        }

        /// <summary>
        /// Null until the first controller selection arrives; while it is null, RecieveOscList
        /// returns early and IsSupportedOscillogramsByController reports false.
        /// </summary>
        public Controller SelectedController { get; private set; }

        #region Methods

        public override bool FunctionSupported(TagID tagID = default(TagID))
        {
            return tagID == Function;
        }


        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = new PropertyType?())
        {
            
        }

        #endregion


        #region Bindings

        public String ShortSourceOsc
        {
            // Read from the settings on every get, so the bound value updates only when
            // PropertyChanged is raised, as ChangeSourceOsc does after saving.
            get { return Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OscillogramPath; }
        }

        public ObservableCollection<OscillogramItemViewModel> OscillogramRecords
        {
            get { return _parserOscList.Records; }
        }

        public IEnumerable<OscillogramItemViewModel> SelectedOscillograms
        {
            get 
            {
                var oscillogramRecords = OscillogramRecords;
                if (oscillogramRecords == null)
                    return null;

                // A lazy query: each enumeration re-reads the IsSelected flags, so it reflects any
                // selection change made since the last enumeration, including changes made during
                // a download.
                return oscillogramRecords.Where(osc => osc.IsSelected); 
            }
        }

        public OscillogramItemViewModel SelectedOscillogram
        {
            get
            {
                var oscillogramRecords = OscillogramRecords;
                if (oscillogramRecords == null)
                    return null;

                // Gives the first selected item in list order; once CanOpenOscillogram has
                // confirmed a single selection, this is that item.
                return oscillogramRecords.FirstOrDefault(osc => osc.IsSelected);
            }
        }

        #endregion

        #region Commands

        private void OnSelectModule(SelectedModuleChangedMessage msg)
        {
            Controller contr = msg.SelectedModule as Controller;
            if (contr != null)
                SetSelectedController(contr);
        }

        /// <summary>
        /// Changing the controller empties the list, so its items cannot be downloaded against a
        /// different device.
        /// </summary>
        private void SetSelectedController(Controller controller)
        {
            // Reselecting the same controller keeps the current list and its selection.
            if (SelectedController == controller)
                return;

            SelectedController = controller;

            _parserOscList.Dispose();
            // Raised so bindings re-read the items after the list is disposed.
            RaisePropertyChanged(() => OscillogramRecords);
        }

        #region OpenSourceOscCommand

        public ICommand OpenSourceOscCommand
        {
            get
            {
                return _openSourceOscCommand ??
                       (_openSourceOscCommand = new MelnoroCommand(OpenSourceOsc, CanOpenSourceOsc));
            }
        }

        void OpenSourceOsc()
        {
            // Passing a folder path to Process.Start opens it in the shell; the command is enabled
            // only while that folder exists.
            Process.Start(Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OscillogramPath);
        }

        bool CanOpenSourceOsc()
        {
            return Directory.Exists(Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OscillogramPath);
        }

        #endregion


        #region ChangeSourceOscCommand

        public ICommand ChangeSourceOscCommand
        {
            get
            {
                return _changeSourceOscCommand ??
                       (_changeSourceOscCommand = new MelnoroCommand(ChangeSourceOsc));
            }
        }

        void ChangeSourceOsc()
        {
            var sourceOsc = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OscillogramPath;
            var dialog = new FolderBrowserDialog
            {
                ShowNewFolderButton = true,
                SelectedPath = sourceOsc,
                Description = Resources.SelectingOscillogramDirectory
            };

            // Closing the dialog without OK leaves both the setting and the saved config
            // untouched.
            if (dialog.ShowDialog() != DialogResult.OK)
                return;

            var newPath = dialog.SelectedPath;

            // The new folder is written to the settings and saved to the project config file at
            // once.
            Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OscillogramPath = newPath;
            Melnoro.CfgFiles.Common.Extensions.Settings().Save(Melnoro.CfgFiles.Common.Extensions.PathConfigProject);

            RaisePropertyChanged(() => ShortSourceOsc);
        }

        #endregion


        #region OpenSelectedOscCommand

        public ICommand OpenSelectedOscCommand
        {
            get
            {
                return _openSelectedOscCommand ??
                       (_openSelectedOscCommand = new MelnoroCommand(OpenOscillogram, CanOpenOscillogram));
            }
        }

        /// <summary>
        /// Opens the .cfg with the shell's associated viewer; there must be exactly one selection,
        /// as CanOpenOscillogram checks.
        /// </summary>
        private void OpenOscillogram()
        {
            Process.Start(SelectedOscillogram.CfgComtradeFilePath);
        }

        private bool CanOpenOscillogram()
        {
            // The checks run in order, so SelectedOscillogram is read only after exactly one
            // selection is confirmed, and File.Exists then tests that item's .cfg path.
            return IsSupportedOscillogramsByController() &&
                   !SelectedOscillograms.IsNullOrEmpty() &&
                   SelectedOscillograms.Count() == 1 &&
                   File.Exists(SelectedOscillogram.CfgComtradeFilePath);
        }

        private bool IsSupportedOscillogramsByController()
        {
            // Reports false when no controller is selected or when its probed capabilities lack
            // the oscillogram function.
            return SelectedController != null && SelectedController.ProbeCapabilities().FunctionOscillogram();
        }

        #endregion


        #region DownloadAndViewSelectedOscCommand

        public ICommand DownloadAndViewSelectedOscCommand
        {
            get
            {
                return _downloadAndViewSelectedOscCommand ??
                       (_downloadAndViewSelectedOscCommand = new MelnoroCommand(DownloadAndViewSelectedOsc));
            }
        }

        #endregion


        #region RecieveOscListCommand

        public ICommand RecieveOscListCommand
        {
            get
            {
                return _recieveOscListCommand ??
                       (_recieveOscListCommand = new MelnoroCommand(RecieveOscList));
            }
        }

        private ICommand IdentificationCommand
        {
            get
            {
                // Looked up from the ConfigViewModel instance on every read rather than cached.
                return Service.GetInstance<ConfigViewModel>().IdentificationCommand;
            }            
        }

        /// <summary>
        /// Identifies the controller first when its capabilities are still unknown, so the later
        /// capability checks mean something.
        /// </summary>
        private void IdentificateIfNeed()
        {
            // SelectedController is non-null here because RecieveOscList checks it first;
            // identification runs only when the command exists and can execute now.
            if (SelectedController.ProbeCapabilities().IsEmpty() && IdentificationCommand != null &&
                IdentificationCommand.CanExecute(null))
            {
                IdentificationCommand.Execute(null);
            }            
        }

        /// <summary>
        /// Reads the list, which the controller exposes as file number 100, then rebuilds the items
        /// and their target file paths.
        /// </summary>
        private void RecieveOscList()
        {
            AgentControllerIEC agentControllerIEC;
            // A controller counts as readable only if OnLinux yields a non-null IEC agent;
            // otherwise the command does nothing.
            if (SelectedController == null || !SelectedController.OnLinux(out agentControllerIEC) ||
                agentControllerIEC == null)
                return;

            IdentificateIfNeed();

            // This single file number serves both as the request list and as the key looked up in
            // ReadedByNumbersData after the read.
            var oscNumbers = new List<int> { 100 };
            var svc = new FileReaderIEC(agentControllerIEC, Service, oscNumbers, oscNumbers.Count);

            var controllersList = Service.GetInstance<ControllersListViewModel>();
            bool blockedIfBackup = false;
            // The flag is always false here, while TUWrite sets it from the controller's
            // hot-reserve role.
            string connectionString = agentControllerIEC.GetConnectionString(blockedIfBackup);

            var vm = new ServiceWorkProgressViewModel(Resources.ReadingListWaveforms, connectionString, svc);

            // The dialog's only button is labelled Cancel and acts as cancel, its handler stops
            // the service, and the dialog is tied to the view model's auto-close property; a
            // Cancel result marks the read as cancelled.
            var isCanceled = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm,
                vm.Title, MessageBoxButton.OK, new Config()
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true,
                    CancelHandler = () => vm.StopService()
                }) == MessageBoxResult.Cancel;
            // Success needs both the service result and the dialog not having been cancelled.
            bool succcessed = svc.Succeded && !isCanceled;

            // Runs on every path, before the result is checked.
            vm.Cleanup();

            Byte[] oscListData;
            // A successful read that lacks entry 100 is treated as a failure, and the current list
            // stays as it was.
            if (isCanceled || !succcessed || !svc.ReadedByNumbersData.TryGetValue(100, out oscListData))
                return;

            // The same device name goes to the parser and to the file names built next, so each
            // saved file carries the name of the device it came from.
            _parserOscList.RefreshData(oscListData, agentControllerIEC.Name);

            // Paths are built from the settings folder at read time; changing the folder later
            // does not move items already listed.
            InitDefaultFilePath(agentControllerIEC.Name);


            RaisePropertyChanged(() => OscillogramRecords);
        }

        /// <summary>
        /// Builds matching .bin, .cfg, and .dat paths for each item from device name, time, cause,
        /// and type.
        /// </summary>
        private void InitDefaultFilePath(string deviceName)
        {
            // Nothing is done for an empty list.
            if (OscillogramRecords.IsNullOrEmpty())
                return;

            string oscillogramPath = Melnoro.CfgFiles.Common.Extensions.Settings().AppConfig_OscillogramPath;

            foreach (OscillogramItemViewModel osc in OscillogramRecords)
            {
                // Example: device "Dev/1" with cause "Start" gives "Dev/1_<time>_Start_<type>.bin"
                // here, and the replacement below turns it into "Dev_1_<time>_Start_<type>.bin".
                string binFileName = string.Format(
                    BinOscillogramFilename,
                    deviceName,
                    osc.Time.ToString(IKPBasis.CommonExtensions.DateFormat.Type.File),
                    osc.StartCauseName,
                    osc.Type.ToStringTypeEN(true));

                string cfgFileName = string.Format(
                    CfgOscillogramFilename,
                    deviceName,
                    osc.Time.ToString(IKPBasis.CommonExtensions.DateFormat.Type.File),
                    osc.StartCauseName,
                    osc.Type.ToStringTypeEN(true));

                string datFileName = string.Format(
                    DatOscillogramFilename,
                    deviceName,
                    osc.Time.ToString(IKPBasis.CommonExtensions.DateFormat.Type.File),
                    osc.StartCauseName,
                    osc.Type.ToStringTypeEN(true));

                // Only the file names are cleaned, before they are combined with the folder, so
                // the folder path keeps its own backslashes and colon.
                binFileName = Regex.Replace(binFileName, FileNameUnacceptableSymbolsPattern, FileNameSymbol);
                cfgFileName = Regex.Replace(cfgFileName, FileNameUnacceptableSymbolsPattern, FileNameSymbol);
                datFileName = Regex.Replace(datFileName, FileNameUnacceptableSymbolsPattern, FileNameSymbol);

                osc.BinFilePath = Path.Combine(oscillogramPath, binFileName);
                osc.CfgComtradeFilePath = Path.Combine(oscillogramPath, cfgFileName);
                osc.DatComtradeFilePath = Path.Combine(oscillogramPath, datFileName);
            }
        }

        #endregion


        #region RecieveSelectedOscCommand

        public ICommand RecieveSelectedOscCommand
        {
            get
            {
                return _recieveSelectedOscCommand ??
                       (_recieveSelectedOscCommand = new MelnoroCommand(() => RecieveSelectedOsc(), CanRecieveSelectedOsc));
            }
        }

        private bool CanRecieveSelectedOsc()
        {
            // Needs a capable controller and at least one selected item; unlike opening, several
            // selections are allowed.
            return IsSupportedOscillogramsByController() &&
                   !SelectedOscillograms.IsNullOrEmpty();
        }

        /// <summary>
        /// When onlyFirst is set, just the first selected recording is requested and saved, and it
        /// stays selected so it can then be opened.
        /// </summary>
        private void RecieveSelectedOsc(bool onlyFirst = false)
        {
            AgentControllerIEC agentControllerIEC;

            // Returns when nothing is selected or the controller gives no IEC agent.
            if (SelectedOscillograms.IsNullOrEmpty() ||
                !SelectedController.OnLinux(out agentControllerIEC) || agentControllerIEC == null)
                return;

            List<OscillogramCommonInformation> listOscID = new List<OscillogramCommonInformation>();
            foreach (OscillogramItemViewModel osc in SelectedOscillograms)
            {
                // Stops after one entry in onlyFirst mode.
                if (onlyFirst && !listOscID.IsNullOrEmpty())
                    break;

                // The OscID and type identify the recording to the reader, and the same OscID is
                // later the key of its data in the result.
                OscillogramCommonInformation id = new OscillogramCommonInformation(osc.OscID, osc.Type);

                listOscID.Add(id);
            }
                
            OscillogramsReader svc = new OscillogramsReader(agentControllerIEC, Service, listOscID);

            var controllersList = Service.GetInstance<ControllersListViewModel>();
            bool blockedIfBackup = false;
            string connectionString = agentControllerIEC.GetConnectionString(blockedIfBackup);

            // The title shows the total size of the requested items, summed as long: three items
            // of 1000, 2000 and 3000 bytes give 6000, while in onlyFirst mode Take(1) counts only
            // the first 1000.
            ServiceWorkProgressViewModel vm = new ServiceWorkProgressViewModel(string.Format(Resources.ReadingSelectedWaveform, SelectedOscillograms.Take(listOscID.Count).Sum(osc => (long)osc.FileSize)), connectionString, svc);

            bool isCanceled = Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vm,
                vm.Title, MessageBoxButton.OK, new Config()
                {
                    AutoClosePropertyName = vm.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true,
                    CancelHandler = () => vm.StopService()
                }) == MessageBoxResult.Cancel;
            bool succcessed = svc.Succeded && !isCanceled;

            vm.Cleanup();

            // Nothing is saved when the read fails, is cancelled or returns no data.
            if (isCanceled || !succcessed || svc.ReadedByNumbersData.IsNullOrEmpty())
                return;

            // Enumerates the live selection query; setting IsSelected inside the loop changes item
            // flags but not the collection, so the enumeration carries on.
            foreach (OscillogramItemViewModel osc in SelectedOscillograms)
            {
                // SelectedOscillogram is the first selected item, so in onlyFirst mode only that
                // item is handled.
                if (onlyFirst && osc != SelectedOscillogram)
                    break;

                Byte[] oscillogramData;
                // Items whose data did not come back are skipped and keep their selection, so they
                // stay marked for another attempt.
                if (svc.ReadedByNumbersData.TryGetValue(osc.OscID, out oscillogramData))
                {
                    SaveDataForOscillogramRecord(osc, oscillogramData);

                    // Items that were downloaded in bulk are deselected; the single item of a
                    // download-and-view stays selected.
                    osc.IsSelected = onlyFirst;
                }
            }
        }

        /// <summary>
        /// Writes the raw .bin first, so it is kept even when conversion fails; the .cfg and .dat
        /// are written only if conversion succeeds.
        /// </summary>
        private void SaveDataForOscillogramRecord(OscillogramItemViewModel oscillogram, byte[] oscillogramData)
        {
            // All three paths share this folder, which is created here if missing, so it also
            // serves the .cfg and .dat writes.
            string dir = Path.GetDirectoryName(oscillogram.BinFilePath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            File.WriteAllBytes(oscillogram.BinFilePath, oscillogramData);

            DateTime startTimeOsc = oscillogram.Time;
            OscillogramToComtradeKPR converter = new OscillogramToComtradeKPR();
            Byte[] cfgData, datData;
            try
            {
                // startTimeOsc is passed by ref; only ArgumentOutOfRangeException is caught, and
                // any other exception from the converter reaches the caller.
                converter.ToComtrade(oscillogramData, out cfgData, out datData, string.Empty,
                    oscillogram.StartCauseName, ref startTimeOsc);
            }
            catch (ArgumentOutOfRangeException)
            {
                // The user is told of the failure, and the item is not marked as downloaded.
                Dialogs.Service.MessageBox(Resources.FailedToRecognizeWaveform,
                    Resources.DownloadingSelectedWaveform,
                    MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
                return;
            }

            File.WriteAllBytes(oscillogram.CfgComtradeFilePath, cfgData);
            File.WriteAllBytes(oscillogram.DatComtradeFilePath, datData);

            // Called only after both COMTRADE files have been written.
            oscillogram.CheckIsDownloaded();
        }

        /// <summary>
        /// Downloads only when the single selection cannot already be opened, then opens it if the
        /// files now exist.
        /// </summary>
        private void DownloadAndViewSelectedOsc()
        {
            // With no selection, RecieveSelectedOsc returns at once; with several, only the first
            // is downloaded, and since the selection count stays above one, nothing is opened.
            if (!CanOpenOscillogram())
                RecieveSelectedOsc(true);

            // Checked again so the viewer opens only if the download produced the .cfg file.
            if (CanOpenOscillogram())
                OpenOscillogram();
        }

        #endregion


        #region TUOscExecuteCommand

        public ICommand TUOscExecuteCommand
        {
            get
            {
                return _tuOscExecuteCommand ??
                       (_tuOscExecuteCommand = new MelnoroCommand(TUOscExecute, IsSupportedOscillogramsByController));
            }
        }

        /// <summary>
        /// Sends the remote command at address 1520 to start a waveform recording.
        /// </summary>
        private void TUOscExecute()
        {
            TUWrite(1520, true, Resources.RunningWaveform);
        }
        #endregion


        #region TURMSExecuteCommand

        public ICommand TURMSExecuteCommand
        {
            get
            {
                return _tuRMSExecuteCommand ??
                       (_tuRMSExecuteCommand = new MelnoroCommand(TURMSExecute, IsSupportedOscillogramsByController));
            }
        }

        /// <summary>
        /// Sends the remote command at address 1521 to start an envelope recording.
        /// </summary>
        void TURMSExecute()
        {
            TUWrite(1521, true, Resources.RunningEnvelope);
        }
        #endregion


        #region TU Write

        /// <summary>
        /// Writes one remote command to the selected controller. When the reserve controller of a
        /// hot pair is selected, the connection is opened with blocking for the backup.
        /// </summary>
        void TUWrite(uint iecAddress, bool value, string tuName)
        {
            AgentControllerIEC agentControllerIEC;
            // Does nothing when the controller gives no IEC agent.
            if (!SelectedController.OnLinux(out agentControllerIEC) || agentControllerIEC == null)
                return;

            var controllersList = Service.GetInstance<ControllersListViewModel>();
            // Example: for the reserve controller, hotReserve is Reserve and blockedIfBackup
            // becomes true; for any other controller they are MainController and false.
            var hotReserve = controllersList.IsSelectedReserveController(agentControllerIEC)
                ? IKPBasis.KP.KP_HotReserveType.Reserve
                : IKPBasis.KP.KP_HotReserveType.MainController;
            var blockedIfBackup = hotReserve == IKPBasis.KP.KP_HotReserveType.Reserve;

            string connectionString = agentControllerIEC.GetConnectionString(blockedIfBackup);

            // The writer receives the same hot-reserve role that set the connection string.
            TUWriter tuWriter = new TUWriter(agentControllerIEC, iecAddress, value, Service, IKPBasis.CommonExtensions.ExtensionsBool.ValueT, hotReserve);

            ServiceWorkProgressViewModel vmTUWriter = new ServiceWorkProgressViewModel(string.Format(Resources.TUEntryTemplate, tuName), connectionString, tuWriter);

            // The dialog result is not checked here, and the view model is cleaned up afterwards
            // in every case.
            Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, vmTUWriter,
                vmTUWriter.Title, MessageBoxButton.OK, new Config()
                {
                    AutoClosePropertyName = vmTUWriter.AutoClosePropertyName,
                    ConfirmButtonTitle = global::Common.Strings.Properties.Resources.Cancel, UseButtonOkAsCancel = true,
                    CancelHandler = () => vmTUWriter.StopService()
                });

            vmTUWriter.Cleanup();
        }

        #endregion

        #endregion // Commands
    }
}
