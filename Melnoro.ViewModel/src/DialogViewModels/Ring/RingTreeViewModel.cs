/*
 * Lists the devices of a controller's ring, read from ring.xml in the controller's local file
 * cache. An update requests the file through FileService.RecieveFiles and rebuilds ElementsRing
 * with one RingInfoViewModel per device. It then checks that there is exactly one master and that
 * no device runs an old ring version. In auto-update mode, fetching and rebuilding repeat every
 * three seconds on the calling thread. The loop stops when the cancel command runs or a fetch
 * fails, and the check runs once after it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Melnoro.CfgFiles.RAY.Ring;
using Melnoro.IKPBasis.CommonExtensions.EnumerableExtensions;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Strings;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Utils;
using Thread.Utils;

namespace Melnoro.ViewModel.DialogViewModels.Ring
{
    public class RingTreeViewModel : ViewModelBase
    {
        /// <summary>
        /// After SetController this array always holds a single path, and only its first element is
        /// parsed.
        /// </summary>
        private string[] _filePathsToRead;
        private const string TitleTemplate = "ID Списка устройств = {0}";
        private const string WARNING_NOT_EXIST_MASTER = "В списке устройств не найдено ни одного мастера!";
        private const string WARNING_NOT_ALONE_MASTER = "В списке устройств обнаружено несколько мастеров!";
        private const string WARNING_OLD_VER_RING = "Обнаружена старая версия кольца!";

        private const string WARNING_NOT_EXIST_ANY_DEVICES =
            "В списке устройств не обнаружено других устройств!";

        private bool _autoUpdateCommandStarted;
        private CancellationTokenSource _cancel;
        private ICommand _updateTreeCommand;
        private ICommand _cancelUpdateTreeCommand;
        private Controller _kp;

        public RingTreeViewModel(Controller kp)
        {
            ElementsRing = new ObservableCollectionEx<RingInfoViewModel>();
            // Shared by the polling loop and CancelUpdate. It is replaced after every loop because
            // a cancelled source cannot be reset.
            _cancel = new CancellationTokenSource();
            SetController(kp);
            Title = Resources.DeviceList;
        }

        public string Title { get; private set; }

        public bool AutoUpdateMode { get; set; }

        public bool AutoUpdateCommandStarted
        {
            get { return _autoUpdateCommandStarted; }

            set
            {
                // Starting or stopping also sets AutoUpdateMode, so after CancelUpdate auto mode
                // stays off until the view turns it on again.
                _autoUpdateCommandStarted = value;
                AutoUpdateMode = value;
                RaisePropertyChanged(() => AutoUpdateMode);
                RaisePropertyChanged(() => AutoUpdateCommandStarted);
                RaisePropertyChanged(() => AutoUpdateCommandCancelled);
            }
        }

        public bool AutoUpdateCommandCancelled
        {
            get { return !AutoUpdateCommandStarted; }
        }

        public ObservableCollectionEx<RingInfoViewModel> ElementsRing { get; private set; }

        public ICommand UpdateTreeCommand
        {
            get { return _updateTreeCommand ?? (_updateTreeCommand = new MelnoroCommand(UpdateData)); }
        }

        public ICommand CancelUpdateTreeCommand
        {
            get { return _cancelUpdateTreeCommand ?? (_cancelUpdateTreeCommand = new MelnoroCommand(CancelUpdate)); }
        }

        private void CancelUpdate()
        {
            AutoUpdateCommandStarted = false;
            _cancel.Cancel();
        }

        private bool ReadedData()
        {
            bool isOffline;
            var readed = FileService.RecieveFiles(out isOffline, false, _filePathsToRead);
            // Succeeds only when the files were received and the service is not offline.
            return readed && !isOffline;
        }

        private void UpdateData()
        {
            // With AutoUpdateMode on, the command starts the polling loop; otherwise it loads the
            // data once.
            if (AutoUpdateMode)
            {
                StartToLoadingData();
                return;
            }

            LoadData();
        }

        public void StartToLoadingData()
        {
            // Guards against re-entry: a second start while the loop is running returns at once.
            if (AutoUpdateCommandStarted)
                return;
            AutoUpdateCommandStarted = true;

            // Each pass checks the token before and after the fetch. A cancel, or a failed fetch
            // (which calls CancelUpdate), therefore ends the loop before RefreshView parses the
            // file again. Sleep blocks the calling thread for 3000 ms between passes.
            while (AutoUpdateCommandStarted && AutoUpdateMode)
            {
                if (_cancel.Token.IsCancellationRequested)
                    break;

                if (!ReadedData())
                    CancelUpdate();

                if (_cancel.Token.IsCancellationRequested)
                    break;

                RefreshView();
                System.Threading.Thread.Sleep(3000);
            }

            // Called again so both flags are off even when the loop ended because AutoUpdateMode
            // was cleared.
            CancelUpdate();

            _cancel = new CancellationTokenSource();

            ValidateRingTree();
        }

        public void LoadData()
        {
            bool isOffline;
            // Only the offline flag is checked here. A receive that fails without going offline
            // still leads to the cached file being parsed and validated.
            FileService.RecieveFiles(out isOffline, false, _filePathsToRead);
            if (isOffline)
                return;
            
            RefreshView();
            ValidateRingTree();
        }

        private void RefreshView()
        {
            if (_filePathsToRead == null || _filePathsToRead.Length == 0)
                return;

            // The parser also returns the ring id, which is put into Title. Only the first file
            // path is used.
            var asz = RingTreeXmlParser.LoadRingInfo(_filePathsToRead[0], out int pkRingId);
            Title = String.Format(TitleTemplate, pkRingId);

            // Cleared before refilling, so a file without devices leaves the collection empty, and
            // ValidateRingTree then reports that no devices were found.
            ElementsRing.Clear();
            if (asz.Count() > 0)
            {
                foreach (var asu in asz)
                {
                    var ringInfoViewModel = new RingInfoViewModel();
                    ringInfoViewModel.IsMaster = asu.IsMaster();
                    ringInfoViewModel.IsLastRingVersion = asu.IsLastVerRing();
                    ringInfoViewModel.IP = asu.IP;
                    ringInfoViewModel.MAC = asu.MAC;
                    ringInfoViewModel.IsConnectedEth1Eth2 = asu.Eth1Eth2;
                    ringInfoViewModel.Eth1 = asu.Eth1;
                    ringInfoViewModel.Eth2 = asu.Eth2;
                    ringInfoViewModel.VerRing = asu.VerRing.ToString();
                    ringInfoViewModel.DateTime = asu.Time;
                    ringInfoViewModel.IsUTC = asu.IsUTC;
                    ringInfoViewModel.IsSummer = asu.IsSummer;

                    ElementsRing.Add(ringInfoViewModel);
                }
            }
        }

        private void ValidateRingTree()
        {
            if (ElementsRing.IsNullOrEmpty())
            {
                DialogServiceExtentions.ShowError(WARNING_NOT_EXIST_ANY_DEVICES, Title);
                return;
            }

            bool existOneMaster = false; //только одно уст-во должно быть Master (1 уст-во на КП)
            bool doubleMaster = false; //если нашли больше 1 Master 
            bool currentVersionRing = false; //если есть старая версия устройства кольца

            // Example: for devices [master, slave, master], existOneMaster becomes true at the
            // first device and doubleMaster at the third. Any device without the last ring version
            // sets currentVersionRing.
            foreach (var item in ElementsRing)
            {
                if (existOneMaster && item.IsMaster)
                    doubleMaster = true;
                else if (item.IsMaster)
                    existOneMaster = true;

                if (!item.IsLastRingVersion)
                    currentVersionRing = true;
            }

            var message = "";
            // At most one master warning is added, and a missing master takes precedence over
            // several. The old-version warning is appended directly after it with no separator.
            if (!existOneMaster)
                message += WARNING_NOT_EXIST_MASTER;
            else if (doubleMaster)
                message += WARNING_NOT_ALONE_MASTER;

            if (currentVersionRing)
                message += WARNING_OLD_VER_RING;

            if (!existOneMaster | doubleMaster | currentVersionRing) 
                DialogServiceExtentions.ShowError(message, Title);
        }

        private void SetController(Controller kp)
        {
            _kp = kp;
            if (_filePathsToRead == null || _filePathsToRead.Length == 0)
                _filePathsToRead = new string[1];
            // The single slot is overwritten with /KPR/BASE/CFG/ring.xml under this controller's
            // cache folder.
            _filePathsToRead[0] = FileCache.CachePath(_kp).CombineWin("/KPR/BASE/CFG/ring.xml");
        }

        private delegate void SimpleAction();
    }
}
