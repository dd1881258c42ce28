/*
 * Holds in-memory per-kit state: connection availability with its timestamp, the IEC version, and
 * DHCP IP addresses for three LAN interfaces. For availability, kits for which IsSecond is true
 * use the reserve fields and others use the main fields. The IEC version and DHCP lookups instead
 * test explicit KitNumber values. SaveConnectionAvailabilityFor raises
 * ConnectionAvailabilityChanged when the value or time differs. Whenever that event goes out with
 * any state other than Available, the kit's IEC version is reset first.
 */
using System;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Common;
using Melnoro.IKPBasis.KP;
using Melnoro.Function.KP;

namespace Melnoro.Model.KP.Controllers
{
    public class TemporaryData
    {
		public TemporaryData()
		{
			// Starts as Unavailable with DateTime.MinValue, which is what the getters report when
			// nothing has been saved yet.
			ConnectionAvailability = ConnectionAvailability.Unavailable;
			ConnectionAvailabilityDateTime = DateTime.MinValue;
			ReserveConnectionAvailability = ConnectionAvailability.Unavailable;
			ReserveConnectionAvailabilityDateTime = DateTime.MinValue;
		}

		#region ---------- Connection Availability ----------
		/// <summary>
		/// <para>Наличие подключения к Devices</para>
		/// <para>false в случае не инициализации</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		public bool ThereIsConnectionFor(KitNumber kit)
		{
			return ConnectionAvailabilityFor(kit) == ConnectionAvailability.Available;
		}

		/// <summary>
		/// <para>Наличие подключения к Devices</para>
		/// <para>Unavailable в случае не инициализации</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		public ConnectionAvailability ConnectionAvailabilityFor(KitNumber kit)
		{
			// Kits where IsSecond is true read the reserve field, and every other kit reads the
			// main one.
			return kit.IsSecond() ? ReserveConnectionAvailability : ConnectionAvailability;

		}

		/// <summary>
		/// <para>Время установления Наличия подключения к Devices</para>
		/// <para>DateTime.MinValue в случае не инициализации</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		public DateTime ConnectionAvailabilityDateTimeFor(KitNumber kit)
		{
			return kit.IsSecond() ? ReserveConnectionAvailabilityDateTime : ConnectionAvailabilityDateTime;
		}

		/// <summary>
		/// <para>Сохранение наличия подключения к Devices</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		public void SaveConnectionAvailabilityFor(KitNumber kit, ConnectionAvailability availabilityInfo, DateTime dateTimeInfo)
		{
			// The old values are captured before each write so the event can carry both the
			// previous and the new pair.
			var oldAvailability = kit.IsSecond() ? ReserveConnectionAvailability : ConnectionAvailability;
			if (kit.IsSecond())
			{
				ReserveConnectionAvailability = availabilityInfo;
			}
			else
			{
				ConnectionAvailability = availabilityInfo;
			}
			
			var oldDateTime = kit.IsSecond() ? ReserveConnectionAvailabilityDateTime : ConnectionAvailabilityDateTime;
			if (kit.IsSecond())
			{
				ReserveConnectionAvailabilityDateTime = dateTimeInfo;
			}
			else
			{
				ConnectionAvailabilityDateTime = dateTimeInfo;
			}
			// Both checks must pass. With no subscribers there is no event and no IEC reset on
			// this path. Unchanged values raise nothing, for example saving Available with the
			// same time twice.
			if (ConnectionAvailabilityChanged != null)
			{
				if (oldAvailability != availabilityInfo || oldDateTime != dateTimeInfo)
				{
					ConnectionAvailabilityEventArgs args = new ConnectionAvailabilityEventArgs(kit, availabilityInfo, dateTimeInfo, oldAvailability, oldDateTime);
					OnConnectionAvailabilityChanged(args);

				}
			}
		}

		/// <summary>
		/// <para>Сбросить Наличие подключения к Devices</para>
		/// <para>Сбрасывает: DateTimeConnectionAvailability, IsConnectionAvailability и Версию IEC</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		public void ClearConnectionAvailabilityFor(KitNumber kit)
		{
			// Saving may already reset the IEC version through the event path. The direct call
			// afterwards makes the reset happen even with no subscribers, or when the kit was
			// already cleared.
			SaveConnectionAvailabilityFor(kit, ConnectionAvailability.Unavailable, DateTime.MinValue);
			OnClearConnectionAvailabilityFor(kit);
		}

		public event EventHandler<ConnectionAvailabilityEventArgs> ConnectionAvailabilityChanged;
		protected virtual void OnConnectionAvailabilityChanged(ConnectionAvailabilityEventArgs e)
		{
            // A non-Available state, such as Unavailable, clears the IEC version before handlers
            // run, so handlers already see NotInicialized.
            if (e != null && e.Availability != ConnectionAvailability.Available)
			{
				OnClearConnectionAvailabilityFor(e.Kit);
			}
            if (ConnectionAvailabilityChanged != null)
				ConnectionAvailabilityChanged(this, e);
		}
		/// <summary>
		/// The only state reset on clearing beyond availability itself. DHCP addresses are left as
		/// they are.
		/// </summary>
		private void OnClearConnectionAvailabilityFor(KitNumber kit)
		{
			SetIECVersionFor(kit, KP_VerIEC.NotInicialized);			
		}
		private ConnectionAvailability ConnectionAvailability { get; set; }
		private DateTime ConnectionAvailabilityDateTime { get; set; }
		private ConnectionAvailability ReserveConnectionAvailability { get; set; }
		private DateTime ReserveConnectionAvailabilityDateTime { get; set; }

		#endregion ---------- Connection Availability ----------

		#region ---------- Версия IEC ----------

		/// <summary>
		/// <para>Версия IEC подключения к Devices</para>
		/// <para>KP_VerIEC.NotInicialized в случае не инициализации или отсутствия подключения</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		public KP_VerIEC VersionIECFor(KitNumber kit)
		{
			// Only FirstDevice and SecondDevice have stored versions, and any other kit reads
			// NotInicialized. This test differs from the IsSecond test used for availability.
			switch (kit)
			{
				case KitNumber.FirstDevice:
					return FirstDeviceIECVer;
				case KitNumber.SecondDevice:
					return SecondDeviceIECVer;
			}

            return KP_VerIEC.NotInicialized;
		}

		/// <summary>
		/// <para>Установить Версию IEC подключения к Devices</para>
		/// </summary>
		/// <param name="kit">Номер Devices</param>
		/// <param name="version">Версия IEC</param>
		public void SetIECVersionFor(KitNumber kit, KP_VerIEC version)
		{
			// Kits other than the two named devices are ignored silently.
			switch (kit)
			{
				case KitNumber.FirstDevice:
					FirstDeviceIECVer = version;
					break;
				case KitNumber.SecondDevice:
					SecondDeviceIECVer = version;
					break;
			}
		}

		/// <summary>
		/// Hold the enum's default value until SetIECVersionFor or a reset assigns them.
		/// </summary>
		private KP_VerIEC FirstDeviceIECVer { get; set; }
		private KP_VerIEC SecondDeviceIECVer { get; set; }

        #endregion ---------- Версия IEC ----------

        #region ---------- dhcp ----------
        
        /// <summary>
        /// Адреса устройств для Dhcp
        /// </summary>
        public string DhcpIPAddress
        {
            get
            {
                return _dhcpIPAddress;
            }
            set
            {
                // An invalid string is dropped silently and the previous address is kept.
                if (!FunctionNetwork.IsValidIPAddress(value))
                {
                    return;
                }
                _dhcpIPAddress = value;
            }
        }
        public string GetDHCPIPAddressFor(KP_Interface @interface, KitNumber kit)
        {
            // Only SecondDevice uses the second-device fields, and all other kits use the first
            // set. Interfaces other than LAN1 to LAN3 return an empty string, while a slot that
            // was never set returns null.
            if (kit == KitNumber.SecondDevice)
            {
                switch (@interface)
                {
                    case KP_Interface.LAN1: return _dhcpIPAddressLAN1_SecondDevice;
                    case KP_Interface.LAN2: return _dhcpIPAddressLAN2_SecondDevice;
                    case KP_Interface.LAN3: return _dhcpIPAddressLAN3_SecondDevice;
                }
            }
            else
            {
                switch (@interface)
                {
                    case KP_Interface.LAN1: return _dhcpIPAddressLAN1;
                    case KP_Interface.LAN2: return _dhcpIPAddressLAN2;
                    case KP_Interface.LAN3: return _dhcpIPAddressLAN3;
                }
            }
            return string.Empty;
        }
        public void SetDHCPIPAddressFor(KP_Interface @interface, KitNumber kit, string ipAddress)
        {
            // Validated the same way as DhcpIPAddress, so invalid input changes nothing. An
            // unknown interface is also ignored.
            if (!FunctionNetwork.IsValidIPAddress(ipAddress))
            {
                return;
            }
            if (kit == KitNumber.SecondDevice)
            {
                switch (@interface)
                {
                    case KP_Interface.LAN1: _dhcpIPAddressLAN1_SecondDevice = ipAddress; break;
                    case KP_Interface.LAN2: _dhcpIPAddressLAN2_SecondDevice = ipAddress; break;
                    case KP_Interface.LAN3: _dhcpIPAddressLAN3_SecondDevice = ipAddress; break;
                }
            }
            else
            {
                switch (@interface)
                {
                    case KP_Interface.LAN1: _dhcpIPAddressLAN1 = ipAddress; break;
                    case KP_Interface.LAN2: _dhcpIPAddressLAN2 = ipAddress; break;
                    case KP_Interface.LAN3: _dhcpIPAddressLAN3 = ipAddress; break;
                }
            }
        }

        /// <summary>
        /// The backing field for DhcpIPAddress is separate from the six per-interface, per-kit
        /// slots below, so setting one does not affect the others.
        /// </summary>
        private string _dhcpIPAddress;
        private string _dhcpIPAddressLAN1;
        private string _dhcpIPAddressLAN2;
        private string _dhcpIPAddressLAN3;
        private string _dhcpIPAddressLAN1_SecondDevice;
        private string _dhcpIPAddressLAN2_SecondDevice;
        private string _dhcpIPAddressLAN3_SecondDevice;

        #endregion ---------- dhcp ----------        
    }
}
