using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Grid;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Utils;

namespace Melnoro.ViewModel.DialogViewModels.CheckConnection
{
    /// <summary> Представление проверки связи с IP-адресами </summary>
    public class ConnectionCheckIPAddressesViewModel : AutoCloseOperationViewModel
    {
        #region Приватные переменные
        private readonly List<IPAddressAvailabilityViewModel> _availabilityIpAddresses;

        private ICommand _checkConnectionCommand;
        private ICommand _closeWindowCommand;
        #endregion

        #region Конструктор

        /// <summary> Создание нового экземпляра объекта <see cref="ConnectionCheckIPAddressesViewModel"/> </summary>
        /// <param name="ipAddresses"> Адреса, на которых расположены устройства </param>
        public ConnectionCheckIPAddressesViewModel(IEnumerable<string> ipAddresses)
        {
            // Throws when there are no addresses or none passes validation; otherwise invalid
            // addresses are simply dropped.
            if (ipAddresses.IsNullOrEmpty() || !ipAddresses.Any(ip=>Function.KP.FunctionNetwork.IsValidIPAddress(ip)))
            {
                throw new ArgumentException("Проверка связи: Отсутсвуют IP-адреса, доступные для проверки");
            }
            _availabilityIpAddresses = new List<IPAddressAvailabilityViewModel>();
            // Only valid addresses are kept, in input order; duplicates stay as separate rows.
            foreach (var ip in ipAddresses.Where(ip => Function.KP.FunctionNetwork.IsValidIPAddress(ip)))
            {
                var item = new IPAddressAvailabilityViewModel(ip);
                _availabilityIpAddresses.Add(item);
            }

            // The first check starts as soon as the view model is created.
            CheckConnection();
        }

        #endregion

        #region Свойства

        /// <summary> Коллекция IP-адресов устройств с их доступностью по связи </summary>
        public List<IPAddressAvailabilityViewModel> AvailabilityIPAddresses
        {
            get { return _availabilityIpAddresses; }
        }
        #endregion

        #region Команды

        /// <summary> Проверить связь с устройствами </summary>
        public ICommand CheckConnectionCommand
        {
            get { return _checkConnectionCommand ?? (_checkConnectionCommand = new MelnoroCommand(CheckConnection)); }
        }

        /// <summary> Закрыть окно </summary>
        public ICommand CloseWindowCommand
        {
            get { return _closeWindowCommand ?? (_closeWindowCommand = new MelnoroCommand(CloseWindow)); }
        }

        /// <summary> Закрыть окно </summary>
        private void CloseWindow()
        {
            NeedClose = true;
            RaisePropertyChanged(() => NeedClose);
        }

        /// <summary> Проверка связи с устройствами </summary>
        private void CheckConnection()
        {
            if (_availabilityIpAddresses.IsNullOrEmpty())
                return;
            for (int i = 0; i < _availabilityIpAddresses.Count; i++)
            {
                // Each row is marked Processing before its ping is sent and shows that state until
                // its reply arrives.
                _availabilityIpAddresses[i].UpdateAvailability(ConnectionAvailability.Processing);
                // A per-iteration copy of the index is captured; capturing i directly would give
                // every callback the loop's final value of i.
                var posIP = i;
                ControllerUtils.PingAsync(_availabilityIpAddresses[i].IPAddress, (s, e) => OnPingCompleted(posIP, s, e));
            }
        }

        /// <summary> Ответ на проверку связи с устройством </summary>
        private void OnPingCompleted(int posIP, object sender, System.Net.NetworkInformation.PingCompletedEventArgs e)
        {
            // The captured index is checked against the list bounds before it is used.
            if (posIP < 0 || posIP >= _availabilityIpAddresses.Count)
                return;
            // Any reply status other than Success, or no reply (the ping completed with an error),
            // counts as not available.
            bool result = e.Reply != null && e.Reply.Status == System.Net.NetworkInformation.IPStatus.Success;
            _availabilityIpAddresses[posIP].UpdateAvailability(result ? ConnectionAvailability.Available : ConnectionAvailability.Unavailable);
        }


        #endregion

    }
}
