/*
 * Wraps one controller found by a network search for display and selection in a dialog. The
 * constructor builds a NetInterface for each IP section of the controller's info. It picks the
 * current interface by matching against the local host addresses. It marks the controller as new
 * when none of its interface MACs matches a known controller's configured MAC. Only new
 * controllers get the green background and can be checked; RAM and disk sizes are shown as short
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Media;
using GalaSoft.MvvmLight;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;

namespace Melnoro.ViewModel.DialogViewModels.ControllerSearch
{
    public class FoundedDeviceViewModel : ViewModelBase
    {
        // Инфрмация о Контроллере
        public readonly InfoKP Info;
        private NetInterface _currentInterface; // Текущий сетевой интерфейс контроллера

        private readonly SolidColorBrush _newBrush = new SolidColorBrush(Colors.PaleGreen);
        private readonly SolidColorBrush _oldBrush = new SolidColorBrush(Colors.LightGray);
        private readonly System.Net.IPAddress[] _localAddresses;

        public SolidColorBrush Background
        {
            // IsNew is set only in the constructor, so this value never changes afterwards and no
            // change notification is raised for it.
            get { return IsNew ? _newBrush : _oldBrush; }
        }


        // Список сетевых интерфейсов контроллера
        public List<NetInterface> NetInterfaces { get; private set; }

        public NetInterface CurrentInterface
        {
            get { return _currentInterface; }
            set
            {
                _currentInterface = value;
                RaisePropertyChanged(() => CurrentInterface);
            }
        }

        private bool _isChecked;

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                // For a known controller the setter ignores the value and raises no notification.
                if (IsNew)
                    _isChecked = value; // Старые контроллеры нельзя добавлять еще раз
                else return;

                RaisePropertyChanged(() => IsChecked);
            }
        }

        public FoundedDeviceViewModel(InfoKP info, System.Net.IPAddress[] localAddresses, List<Controller> controllers)
        {
            Info = info;
            _localAddresses = localAddresses;
            NetInterfaces = info.ParamIP.Select(sect => new NetInterface(sect)).ToList();
            // Must run after NetInterfaces is assigned, because the lookup iterates over that
            // list.
            CurrentInterface = GetCurrentInterface();
            // With an empty controllers list the controller counts as new.
            IsNew = !controllers.Any(device => NetInterfaces.Any(eth => eth.MAC.IsEqualMac(device.Config.MACAddress)));
        }

        public string Type { get { return Info.TypeController; } }
        public string Name { get { return Info.Name; } }
        public string RamCurrent { get { return KBytesToShort(Info.FreeRam); } }
        public string RamTotal { get { return KBytesToShort((Info.TotalRam)); } }
        public string DiskType { get { return Info.TypeDisk; } }
        public string DiskCurrent { get { return KBytesToShort(Info.FreeDisk); } }
        public string DiskTotal { get { return KBytesToShort(Info.TotalDisk); } }
        public bool IsNew { get; private set; }

        public IEnumerable<string> IpAddresses { get { return NetInterfaces.SelectMany(intf => intf.IPSection.NetIPs); }}
        public string IpAddress { get; set; }

        private NetInterface GetCurrentInterface()
        {
            foreach (var intf in NetInterfaces)
            {
                System.Net.IPAddress networkIP;
                // If CurrentIP does not parse, networkIP stays null and the interface is skipped.
                System.Net.IPAddress.TryParse(intf.CurrentIP, out networkIP);

                if (networkIP != null)
                    foreach (var localIP in _localAddresses)
                    {
                        var localB = localIP.GetAddressBytes();
                        var remoteB = networkIP.GetAddressBytes();
                        if (localB[0] == remoteB[0] && localB[1] == remoteB[1])
                        {
                            return intf;
                        }
                    }
            }
            // Falls back to the first interface, or null if the controller reported none.
            return NetInterfaces.FirstOrDefault();
        }

        /// <summary>
        /// Integer division truncates: 512 gives "512 Кб", 1536 gives "1 Мб", and 3145728 gives
        /// 3072 MB, which becomes "3 Гб".
        /// </summary>
        private static string KBytesToShort(int val)
        {
            const int KB = 1024;
            var res = val / KB;
            if (res <= 0) return val + " Кб";
            var res2 = res / KB;
            return (res2 <= 0) ? (res + " Мб") : (res2 + " Гб");
        }
    }
}
