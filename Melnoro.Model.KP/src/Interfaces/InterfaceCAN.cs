/*
 * Wraps the controller's CAN communication-link object and exposes its activity flag, baud rate
 * and two mask settings as typed values over the link's properties. The base constructor finds or
 * creates the link object. This constructor then subscribes to device-list and baud-rate changes.
 * Adding or removing devices switches activity automatically. A baud-rate change raises
 * notifications for both the raw property and the kbit/s view, followed by the base
 * properties-changed event.
 */
namespace Melnoro.Model.KP.Interfaces
{
    using System;
    using System.Linq;
    using Grid;
	using Melnoro.Common;
	using Melnoro.IKPBasis;
	using Melnoro.IKPBasis.Interfaces;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Model.KP.Task.TM.Subblocks;

    public class InterfaceCAN : InterfaceKP
    {
        #region Ctor

        internal InterfaceCAN(Controller controller, KP_Interface ident)
            : base(controller, ident)
        {
			// Subscribed here so every later device registration or removal on this interface
			// re-evaluates Activity.
			DevicesChanged += Interface_DevicesChanged;

            if (BaudrateProperty != null)
                BaudrateProperty.Changed += PropOnChanged;

            // Stored values of 1000 or less are treated as kbit/s and scaled to bit/s, so 500
            // becomes 500000, while 1000000 is left unchanged.
            var b = Baudrate;
            if (b <= 1000)
                Baudrate = b * 1000;
        }

	    private void Interface_DevicesChanged(object sender, EventArgs e)
	    {
			// Если нет устройств не можем от них выключиться
			if(!ExtensionsInterface.ThereAreDevicesInTaskIU(this, out var devices))
			{
				// With no devices in the task the interface is turned off, and the return skips
				// the single-device check below.
				Activity = false;
				return;
			}

			// если завели устройство мы можем себя включить авто
			if(!devices.IsNullOrEmpty() && devices.Count() == 1)
				Activity = true;
	    }

		#endregion // Ctor
		// =================================================================

		#region Props

		/// <summary>
		/// Возвращает порядковый номер в схеме CAN соединения.
		/// </summary>
		/// <returns>Порядковый номер в схеме CAN соединения.</returns>
		public Int32 Number()
        {
            // The position comes from the selected interface identifier that the base class reads
            // from the link object.
            return SelectInterface.Number();
        }

        /// <returns>Состояние для кнопи активности посреднином реальной схемы КП.</returns>
        public Boolean Activity
        {
            get
            {
                // An unset property reads as active.
                return ActivityProperty.Get<Boolean>(defaultValue: true);
            }
            set
            {
                ActivityProperty.Set(value);
            }
        }

		public IPropertyBase ActivityProperty
        {
            get { return Object[PropertyType.ActivityInterface]; }
        }

		/// <returns>Свойство посреднином реальной схемы КП.</returns>
		public IPropertyBase BaudrateProperty
        {
            get
            {
                // The baud rate is stored under the IncomeIntEthernetLAN property type of this
                // link object.
                return Object[PropertyType.IncomeIntEthernetLAN];
            }
            set
            {
				ExtensionsInternal.SetProp(BaudrateProperty, value);
            }
        }

		/// <returns>Свойство маски разрешений интерфейса.</returns>
		public IPropertyBase MaskPermissionProperty
		{
			get
			{
				return Object[PropertyType.CAN__PermissionMask];
			}
		}

		public PossibilityInterfaceInOscillographyTask MaskPermission
		{
			get { return MaskPermissionProperty.Get(defaultValue: PossibilityInterfaceInOscillographyTask.None); }
			set { MaskPermissionProperty.Set(value); }
		}
		/// <returns>Свойство маски синхронной записи осциллограмм и огибающих.</returns>
		public IPropertyBase MaskSynchronousRecordingWaveformsAndEnvelopesProperty
		{
			get
			{
				return Object[PropertyType.CAN__SynchronousRecordingOfWaveformsAndEnvelopes];
			}
		}

		public CAN_MaskRecordingWaveformsAndEnvelopes MaskSynchronousRecordingWaveformsAndEnvelopes
		{
			get { return MaskSynchronousRecordingWaveformsAndEnvelopesProperty.Get(defaultValue: CAN_MaskRecordingWaveformsAndEnvelopes.None); }
			set { MaskSynchronousRecordingWaveformsAndEnvelopesProperty.Set(value); }
		}

		/// <returns>Скорость bit/sec на интерфейсе.</returns>
		public Int32 Baudrate
        {
            // An unset property reads as 1000000 bit/s.
            get { return BaudrateProperty.Get<Int32>(defaultValue: 1000000); }
            set { BaudrateProperty.Set(value); }
        }

        /// <returns>Скорость K bit/sec на интерфейсе.</returns>
        public Int32 BaudrateView
        {
            // Integer division truncates, so 125000 gives 125 and 1500 gives 1.
            get { return Baudrate / 1000; }
        }
        #endregion // Props
        // =================================================================

        #region Private Methods

        private void PropOnChanged(object sender, PropertyBaseChangedEventArg arg)
        {
            RaisePropertyChanged("BaudrateProperty");
            RaisePropertyChanged("BaudrateView");
            // Runs after both named notifications, so the base PropertiesChanged event fires last.
            SetPropertiesChangedEvent();
        }

        #endregion // Private Methods
    }
}
