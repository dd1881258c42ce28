/*
 * Runs a UDP controller search on a background worker and turns the result into a list of found
 * devices that the user can check or uncheck. The search starts from the constructor and again
 * from the refresh command. The worker creates a KPUDPService, routes its transfer and discovery
 * events into a timestamped log, and returns the found InfoKP list. On success, the completion
 * handler builds one FoundedDeviceViewModel per controller that has a network address and drops
 * repeated MACs. CanFindController is false while a run is active, and it is set back after a
 * cancelled, failed or list-returning run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using Grid;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.UDPclient;
using Melnoro.ViewModel.DialogViewModels.ControllerSearch;
using Melnoro.ViewModel.Utils;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class ControllerSearchViewModel : ViewModelBase
    {
        private RelayCommand _refreshCommand;
        private RelayCommand _stopCommand;
        private RelayCommand _checkAllCommand;
        private RelayCommand _uncheckAllCommand;

        private readonly ObservableCollection<FoundedDeviceViewModel> _controllerList =
            new ObservableCollection<FoundedDeviceViewModel>();
        private readonly ObservableCollection<FoundedDeviceViewModel> _kprList =
            new ObservableCollection<FoundedDeviceViewModel>();
        private readonly ObservableCollection<string> _log = new ObservableCollection<string>();
        
        /// <summary>
        /// Cancellation is enabled in the constructor; StopSearch and Cleanup call its Abort.
        /// </summary>
        private readonly AbortableBackgroundWorker _searchWorker = new AbortableBackgroundWorker();
        /// <summary>
        /// Replaced on every worker run; the completion handler uses it to stop the service after a
        /// cancelled or failed run.
        /// </summary>
        private KPUDPService udp_service;

        /// <summary>
        /// True when no search is running; ShowSearchProgress is its inverse.
        /// </summary>
        private bool _canFindController = true;

        /// <summary>
        /// Time of the previous log entry; each WriteLog shows the gap since it in milliseconds.
        /// </summary>
        private DateTime _lastTime;

        public ControllerSearchViewModel()
        {
            // In the designer, the worker is not wired and no search starts, so no UDP traffic
            // happens at design time.
            if (IsInDesignMode)
            {
                return;
            }

            _searchWorker.WorkerSupportsCancellation = true;
            _searchWorker.DoWork += FindControllers;
            _searchWorker.RunWorkerCompleted += FindControllersEnded;

            // A search starts as soon as the view model is built.
            StartSearch();
        }

        public override void Cleanup()
        {
            StopSearch();

            base.Cleanup();
        }

        public RelayCommand RefreshCommand
        {
            get
            {
                return _refreshCommand ?? (_refreshCommand = new MelnoroCommand(StartSearch));
            }
            set { _refreshCommand = value; }
        }

        public RelayCommand StopCommand
        {
            get
            {
                return _stopCommand ?? (_stopCommand = new MelnoroCommand(StopSearch));
            }
            set { _stopCommand = value; }
        }

        public RelayCommand CheckAllCommand
        {
            get
            {
                return _checkAllCommand ?? (_checkAllCommand = new MelnoroCommand(CheckAll, CanCheckAll));
            }
            set { _checkAllCommand = value; }
        }

        public RelayCommand UncheckAllCommand
        {
            get
            {
                return _uncheckAllCommand ?? (_uncheckAllCommand = new MelnoroCommand(UncheckAll, CanUncheckAll));
            }
            set { _uncheckAllCommand = value; }
        }

        /// <summary>
        /// Enabled while at least one device is checked; CanCheckAll is the mirror case, and an
        /// empty list disables both.
        /// </summary>
        private bool CanUncheckAll()
        {
            return ControllerList.Any(device => device.IsChecked);
        }

        private void UncheckAll()
        {
            if (ControllerList.IsNullOrEmpty())
            {
                return;
            }

            foreach (var device in ControllerList)
            {
                device.IsChecked = false;
            }
        }

        private bool CanCheckAll()
        {
            return ControllerList.Any(device => !device.IsChecked);
        }

        private void CheckAll()
        {
            if (ControllerList.IsNullOrEmpty())
            {
                return;
            }

            foreach (var device in ControllerList)
            {
                device.IsChecked = true;
            }
        }

        private void StartSearch()
        {
            // Resets the log timer, so the first message of a run shows a gap measured from the
            // start of the run.
            _lastTime = DateTime.Now;
            CanFindController = false;
            WriteLog("Начинается поиск контроллеров");
            
            // Both lists are emptied on the calling thread before the worker starts, so results
            // from an earlier run never mix in.
            ControllerList.Clear();
            KPRList.Clear();
            _searchWorker.RunWorkerAsync();
        }

        //поиск ip адресов контроллеров
        private void FindControllers(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // Runs on the worker thread; the event handlers log through WriteLog, which posts to
            // the dispatcher.
            var controller_list = new List<InfoKP>();
            udp_service = new KPUDPService();
            udp_service.BytesTransfered += BytesTransfered;
            udp_service.NewKPToListAdded += NewKPToListAdded;
            // start findkp proccess
            controller_list = udp_service.FindAllKP().ToList();
            udp_service.StopService();
            // Read by FindControllersEnded once the worker completes.
            doWorkEventArgs.Result = controller_list;
        }

        private void NewKPToListAdded(object sender, InfoKPAddedArgs e)
        {
            // Uses the device name, or the MAC of its first IP parameter set when the name is
            // blank.
            WriteLog("Найден: " + (string.IsNullOrWhiteSpace(e.Infokp.Name) ? e.Infokp.ParamIP[0].MAC : e.Infokp.Name));
        }

        //обработка результатов
        private void FindControllersEnded(object sender, RunWorkerCompletedEventArgs e)
        {
            // Returning here also avoids reading e.Result, which throws for a failed or cancelled
            // run.
            if (e.Cancelled || e.Error != null)
            {
                if (udp_service != null && udp_service.IsConnected())
                {
                    udp_service.StopService();
                }
                WriteLog("Поиск прерван cancel=" + e.Cancelled + " error=" + (e.Error == null ? "false" : e.Error.ToString()));
                CanFindController = true;
                return;
            }

            //получить все ip адреса ПК
            var allIPv4 = Dns.GetHostEntry(Dns.GetHostName()).AddressList;

            //получить все сконфигурированные контроллеры
            var configuredControllers = CommonServiceLocator.ServiceLocator.Current
                .GetInstance<Workspace>().ModelsOfType<Model.KP.Controller>().ToList();
            
            var resultControllerList = e.Result as List<InfoKP>;
            // Nothing more is done when the worker result isn't a List<InfoKP>.
            if (resultControllerList == null)
            {
                return;
            }
            WriteLog("Поиск закончен, обработка результатов");
            // Only controllers with at least one IP parameter set holding a non-empty NetIPs list
            // are kept.
            foreach (var controller in resultControllerList.Where(c => c.ParamIP.Any(p => p.NetIPs.Count != 0)))
            {
                var founded = new FoundedDeviceViewModel(controller, allIPv4, configuredControllers);

                //проверить не содержит ли современный список контроллеров этот
                if (ControllerList.Any(c => c.CurrentInterface.MAC == founded.CurrentInterface.MAC))
                {
                    continue;
                }

                ControllerList.Add(founded);
            }
            // Counts only entries whose IsNew is true, not all listed devices.
            WriteLog("Найдено " + ControllerList.Count(cont => cont.IsNew));

            WriteLog("Подготовка результатов к выдаче");
            // Subscribing to each device lets CheckedMessage refresh when a checkbox changes.
            foreach (var device in ControllerList)
            {
                device.PropertyChanged += DevicePropertyChanged;
            }

            WriteLog("Поиск закончен");
            CanFindController = true;
        }

        private void StopSearch()
        {
            _searchWorker.Abort();
        }

        private void BytesTransfered(object sender, BytesTransferedArgs eventArgs)
        {
            DispatcherHelper.RunAsync(delegate()
            {
                var bytesCount = eventArgs.BytesCount;
                    
                // A negative count means bytes sent; Remove(0, 1) strips the minus sign, so -512
                // is logged as 512 sent, while zero or more is logged as received.
                if (bytesCount < 0)
                {
                    WriteLog("Отправлено " + bytesCount.ToString().Remove(0, 1) + " байт");
                }
                else
                {
                    WriteLog("Получено " + bytesCount.ToString() + " байт");
                }
            });
        }

        private void DevicePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes refresh the selection summary.
            if (e.PropertyName == "IsChecked")
            {
                RaisePropertyChanged(() => CheckedMessage);
            }
        }

        #region Properties

        public ObservableCollection<FoundedDeviceViewModel> ControllerList
        {
            get { return _controllerList; }
        }

        public ObservableCollection<FoundedDeviceViewModel> KPRList
        {
            get { return _kprList; }
        }

        public ObservableCollection<string> Log
        {
            get { return _log; }
        }

        private void WriteLog(string msg)
        {
            // Runs on the dispatcher, so Log changes happen on the UI thread and _lastTime updates
            // are serialised; an entry at 12:00:00.350 after one at 12:00:00.100 reads
            // "[12:00:00.350 (250)] msg".
            DispatcherHelper.RunAsync(() => {
                var newTime = DateTime.Now;
                var delta = (newTime - _lastTime).TotalMilliseconds;
                _lastTime = newTime;
                Log.Add("[" + newTime.ToString("HH:mm:ss.fff") + " (" + delta.ToString("0") + ")] " + msg);
                RaisePropertyChanged(() => Log);
            });
        }

        public bool CanFindController
        {
            get { return _canFindController; }
            set
            {
                // ShowSearchProgress is derived from this value, so it is raised as well.
                _canFindController = value;
                RaisePropertyChanged(() => CanFindController);
                RaisePropertyChanged(() => ShowSearchProgress);
            }
        }

        public bool ShowSearchProgress
        {
            get { return !CanFindController; }
        }

        public string CheckedMessage
        {
            // Built from the checked count and the total count, for example 2 checked out of 5
            // listed devices.
            get { return "Выделено устройств: " + ControllerList.Count(device => device.IsChecked) + " из " + ControllerList.Count; }
        }

        #endregion
    }
}
