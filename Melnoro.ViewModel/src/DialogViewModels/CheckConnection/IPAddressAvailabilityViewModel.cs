using Melnoro.IKPBasis.Common;

namespace Melnoro.ViewModel.DialogViewModels.CheckConnection
{
    /// <summary> Представление доступность IP-адреса устройства </summary>
    public class IPAddressAvailabilityViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        #region Конструктор

        /// <summary> Создание нового экземпляра объекта <see cref="IPAddressAvailabilityViewModel"/> </summary>
        /// <param name="ipAddress"> IP-адрес устройства </param>
        public IPAddressAvailabilityViewModel(string ipAddress)
        {
            IPAddress = ipAddress;
            // Every address starts in state None until a check sets it to Processing.
            IPAddressAvailability = ConnectionAvailability.None;
        }

        #endregion

        #region Свойства

        /// <summary> Адрес устройства </summary>
        public string IPAddress { get; private set;}

        /// <summary> Доступность IP-адреса </summary>
        public ConnectionAvailability IPAddressAvailability { get; private set; }

        /// <summary> Наименование состояния связи </summary>
        public string AvailabilityName { get { return IPAddressAvailability.ToName(); } }

        #endregion

        #region Открытые методы

        /// <summary> Обновить доступность IP-адреса </summary>
        public void UpdateAvailability(ConnectionAvailability availability)
        {
            // AvailabilityName is derived from IPAddressAvailability, so both are notified
            // together; otherwise the shown name would go stale.
            IPAddressAvailability = availability;
            RaisePropertyChanged(() => IPAddressAvailability);
            RaisePropertyChanged(() => AvailabilityName);
        }

        #endregion

    }
}
