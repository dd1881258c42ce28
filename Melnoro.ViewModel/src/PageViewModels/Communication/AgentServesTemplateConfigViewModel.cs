/*
 * Runs the settings page for one agent server's channel. It reads Server.Channel as a ChannelPU
 * and, in Update, rebuilds four property lists: permissions, link, link mode and hot reserve.
 * Their rows depend on the concrete channel class and on whether the controller runs on Linux or
 * is otherwise treated as QNX, and many visibility flags read the same two facts. EventChannel
 * attaches handlers to the current channel's properties and UnEventChannel detaches them. The
 * constructor runs Update then EventChannel, and changing NameProtocolListSelect runs
 * UnEventChannel, stores the value, then runs Update and EventChannel, so handlers move with the
 * selection. Property-change handlers re-raise dependent flags or rebuild the link mode list, a
 * ReadCompletedMessage triggers Update, and Cleanup detaches both the channel handlers and the
 * messenger registration.
 */
#region ?

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Grid;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Logic.KP;
using Melnoro.Logic.KP.Channels.AddressingTables;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.Services;
using Melnoro.Strings;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Messages;

#endregion

namespace Melnoro.ViewModel.PageViewModels.Communication
{
	public class AgentServesTemplateConfigViewModel : PageViewModel
	{
		#region Команды
		/// <summary>
		/// Created lazily by TableSetupCommand and cached, so the addressing row in
		/// UpdateLinkProperties always receives the same command instance.
		/// </summary>
		private ICommand _tableSetupCommand;
		#endregion

		#region myRegion

		/// <summary>
		/// Builds the empty lists first so bindings never see null lists, even for a channel that
		/// is not a ChannelPU.
		/// </summary>
		public AgentServesTemplateConfigViewModel(AgentServer server)
		{
			Server = server;
			LinkProperties = new PropertyListViewModel(server);
			PermitProperties = new PropertyListViewModel(server);
			HotReserveProperties = new CheckBoxPropertyListViewModel(server);
			ModemProperties = new PropertyListViewModel(server);
			TuModemProperties = new PropertyListViewModel(server);
			LinkModeProperties = new PropertyListViewModel(server);

			// When Server.Channel is not a ChannelPU, construction stops here: the two choice
			// collections stay null, Update and EventChannel never run and no message registration
			// is made. Cleanup still runs without error then, because UnEventChannel guards each
			// step against a null or mismatched channel.
			if (Channel == null)
				return;

		    // Queue sizes offered in the selector, in ascending order from 100 to 40000.
		    EventQueueValuesList = new ObservableCollection<int>();
            EventQueueValuesList.Add(100);
            EventQueueValuesList.Add(200);
            EventQueueValuesList.Add(500);
            EventQueueValuesList.Add(1000);
            EventQueueValuesList.Add(2000);
            EventQueueValuesList.Add(5000);
            EventQueueValuesList.Add(10000);
            EventQueueValuesList.Add(20000);
            EventQueueValuesList.Add(40000);

            // Keys are seconds and values are the labels shown, e.g. key 60 displays as one minute
            // and key 300 as five minutes. Dictionary.Add throws on a repeated key, so each key
            // here must stay unique.
            BackgroundScanFrequencyList = new Dictionary<int, string>();
		    BackgroundScanFrequencyList.Add(1, "1 с");
		    BackgroundScanFrequencyList.Add(2, "2 с");
		    BackgroundScanFrequencyList.Add(3, "3 с");
		    BackgroundScanFrequencyList.Add(4, "4 с");
		    BackgroundScanFrequencyList.Add(5, "5 с");
		    BackgroundScanFrequencyList.Add(10, "10 с");
		    BackgroundScanFrequencyList.Add(15, "15 с");
		    BackgroundScanFrequencyList.Add(20, "20 с");
		    BackgroundScanFrequencyList.Add(30, "30 с");
		    BackgroundScanFrequencyList.Add(60, "1 мин");
		    BackgroundScanFrequencyList.Add(120, "2 мин");
		    BackgroundScanFrequencyList.Add(180, "3 мин");
		    BackgroundScanFrequencyList.Add(300, "5 мин");

            // Update must run before EventChannel. UpdateLinkModeProperties already attaches the
            // MI120 subtype handler, and EventChannel's remove-then-add keeps that at a single
            // subscription.
            Update();
			EventChannel();
            // Every completed configuration read rebuilds the lists through OnConfigReaded;
            // Cleanup removes this registration.
            MessengerInstance.Register<ReadCompletedMessage>(this, OnConfigReaded);
		}
	    /// <summary>
	    /// Alias that returns the same list as LinkModeProperties; UpdateLinkModeProperties raises
	    /// its change notification under this name.
	    /// </summary>
	    public PropertyListViewModel lpLinkModeProperties {get {return LinkModeProperties;}}

		/// <summary>
		/// Очистка ViewModel.
		/// </summary>
		public override void Cleanup()
		{
			// The channel's property events reference this view model through the attached
			// handlers, so they are detached before the base cleanup.
			UnEventChannel();
            MessengerInstance.Unregister<ReadCompletedMessage>(this, OnConfigReaded);
			base.Cleanup();
		}

		/// <summary>
		/// Идентификатор страницы.
		/// </summary>
		internal override PageID ID
		{
			get
			{
				return PageID.AgentServesTemplateConfig;
			}
		}

		/// <summary>
		/// Перейти к свойству объекта конфигурации.
		/// </summary>
		/// <param name="object">Объект конфигурации (канал, контроллер).</param>
		/// <param name="propertyType">Тип свойства объекта конфигурации.</param>
		public override void NavigateTo(Grid.IObjectBase @object, PropertyType? propertyType = null)
		{
        }
		#endregion


		#region Поддержка функции

		/// <summary>
		/// Указывает, поддерживается ли страницей функция тегом.
		/// </summary>
		/// <param name="tagID">Тег функции.</param>
		/// <returns>true, если поддерживается; иначе - false.</returns>
		public override bool FunctionSupported(TagID tagID = TagID.AllTag)
		{
			// Only the exact tag held in Function counts as supported; the default AllTag argument
			// gets no special treatment here.
			return tagID == Function;
		}

		/// <summary>
		/// Функция, связанная с контентом.
		/// </summary>
		public override TagID Function
		{
			get
			{
				return TagID.AgentServesTemplateConfig;
			}
		}
		#endregion

		/// <summary>
		/// Возможные значения размера очереди событий. 
		/// </summary>
		public ObservableCollection<int> EventQueueValuesList { get; private set; }

        /// <summary>
        /// Значения, возможные для настройки периодичности фонового сканирования ТИ. 
        /// </summary>
        public IDictionary<int, string> BackgroundScanFrequencyList { get; private set; }

		/// <summary>
		/// Replaced by a new instance on each UpdatePermitProperties call; the view picks up the
		/// new list through the raised change.
		/// </summary>
		public PropertyListViewModel PermitProperties { get; private set; }

		public PropertyListViewModel LinkProperties { get; private set; }

        public PropertyListViewModel LinkModeProperties { get; private set; }

		public PropertyListViewModel HotReserveProperties { get; private set; }

		/// <summary>
		/// Assigned only as a side effect of reading TuModemPropertiesList: null until that getter
		/// has run for an RS channel, and set to the RS channel's modem, possibly null, on each
		/// read. For a non-RS channel the getter returns early and the previous value stays in
		/// place.
		/// </summary>
		public Modem Modem { get; private set; }

		public PropertyListViewModel ModemProperties { get; private set; }

		public PropertyListViewModel TuModemProperties { get; private set; }

		public AgentServer Server { get; private set; }

		/// <summary>
		/// Recomputed on every read from Server.Channel, so it reflects whatever that holds now;
		/// null when the server's channel is not a ChannelPU.
		/// </summary>
		public ChannelPU Channel { get { return Server.Channel as ChannelPU; } }

        /// <summary>
        /// Reads the SelectModem command entry for the current modem type from the cached Modem and
        /// writes the parsed list back under that type's key. While Modem is null the getter yields
        /// null and the setter is ignored.
        /// </summary>
        public string UserSetText
        {
            get
            {
                return (Modem != null) ? Modem.GetCommand(ModemCommandFile.SelectModem, ModemTypeVal) : null;
            }
            set
            {
				if (Modem != null)
					Modem.SelectModem[ModemTypeVal] = ModemCommandFile.SetList(value);
            }
        }

        public string ModemExtParametrs
        {
            get
            {
                return Melnoro.Strings.Properties.Resources.ModemExtParametrs + (IsUserSet ? " [RO]" : string.Empty);
            }
        }
        public bool ModemParamsRS232QNXVisible
        {
            get
            {
                // All three must hold: an RS channel on a non-Linux controller, a selected
                // interface whose group value converts to 200, and either a radio line or a
                // configurable modem.
                return IsChannelRSQNX 
                    && ((int)ExtensionsKP.Group(Channel.SelectInterface) == 200) 
					&& (IsRadioLine || ModemSetVisible);
            }
        }

        public bool IsRadioLine
        {
            get
            {
                return ModemTypeVal == Melnoro.IKPBasis.ModemType.RadioLine;
            }
        }

        public IPropertyBase ModemType
        {
			get { return (Channel as ChannelPU_RS)?.ModemTypeProperty; }
        }

        public bool IsChannelRSQNX
        {
            get
            {
                // False for every class except ChannelPU_RS, and for any controller running on
                // Linux.
                return Channel is ChannelPU_RS && DeviceOnQNX;
            }
        }

        public bool IsChannelIecQNX
        {
            get
            {
                // True only for the 101 and 104 channel classes on a non-Linux controller.
                return (Channel is ChannelPU_101 || Channel is ChannelPU_104) && DeviceOnQNX;
            }
        }

        public bool IsChannelDLMS
        {
            get
            {
                return Channel is ChannelPU_DLMS_TCP;
            }
        }

        public bool ModemGroupsVisible
        {
            get
            {
                return ModemTypeVal != Melnoro.IKPBasis.ModemType.NoModem;
            }
        }

        public bool HotReserveGroupsOnLinuxVisible
        {
            get
            {
                // This flag and HotReserveGroupsOnQNXVisible split HotReserveGroupsVisible by OS.
                // At most one is true, because DeviceOnQNX is the negation of DeviceOnLinux.
                return HotReserveGroupsVisible && DeviceOnLinux;
            }
        }

        public bool HotReserveGroupsOnQNXVisible
        {
            get
            {
                return HotReserveGroupsVisible && DeviceOnQNX;
            }
        }
        public bool HotReserveGroupsVisible
        {
            get
            {
                // An Agent channel leaves HotReserveProperties empty (see
                // UpdateHotReserveProperties), which hides these groups even when hot reserve is
                // active. DLMS channels are hidden regardless.
                return Server.Controller.HotReserveActive && !IsChannelDLMS && !PropertyListViewModel.IsNullOrEmpty(HotReserveProperties);
            }
        }

		public bool AllowModemTU
		{
			// Combines the controller version test with ModemSetVisible, so it is false for
			// NoModem and RadioLine types.
			get { return (Server.Controller.IsNewQnxVersion14() && ModemSetVisible); }
		}

        public bool ModemSetVisible
        {
            get
            {
				// A radio line passes ModemGroupsVisible but is excluded here, so the modem set-up
				// rows show for every type except NoModem and RadioLine.
				return ModemGroupsVisible && !IsRadioLine;
            }
        }

        public bool ModemExtParametrsVisible
        {
            get
            {
                // Requires a type other than NoModem, RadioLine and RG500, on a non-Linux
                // controller.
                return ModemGroupsVisible && !IsRadioLine && ModemTypeVal != Melnoro.IKPBasis.ModemType.RG500  && DeviceOnQNX;
            }
        }

        public bool IsUserSet
        {
            get
            {
                // Despite its name, this is true for every type except UserSet. In that case the
                // extended parameters caption is marked as read-only.
                return ModemTypeVal != Melnoro.IKPBasis.ModemType.UserSet;
            }
        }

        /// <summary>
        /// Набор резервных протоколов для выбранного канала
        /// </summary>
        public int NameProtocolListSelect
        {
            get
            {
                return Server.NameProtocolListSelect;
            }
            set
            {
                // Handlers are removed while Channel still returns the channel of the old
                // selection. If storing the new selection replaces Server.Channel, removing
                // afterwards would miss the old channel's properties and leave handlers attached
                // there.
                UnEventChannel();

                Server.NameProtocolListSelect = value;

                // Each flag below reads the channel or the selection, so all of them are
                // re-announced before the lists are rebuilt and handlers reattached.
                RaisePropertyChanged(() => ModemType);
                RaisePropertyChanged(() => NameProtocolList);
                RaisePropertyChanged(() => TypeChannelList);
                RaisePropertyChanged(() => TypeChannelSelectValue);
                RaisePropertyChanged(() => NameProtocolListSelect);
                RaisePropertyChanged(() => ServerTypeVisible);
                RaisePropertyChanged(() => ServerType);
                RaisePropertyChanged(() => HdlcSpecialVisible);
                RaisePropertyChanged(() => SpecTypeChannelVisible);
                RaisePropertyChanged(() => BackgroundScanVisible);
                RaisePropertyChanged(() => ChannelTypeVisible);
				RaisePropertyChanged(() => PermissionPULinuxVisible);
			    RaisePropertyChanged(() => AnyAddressingPermissionPULinuxVisible);
			    RaisePropertyChanged(() => AddressingUSPDPermissionPULinuxVisible);
				RaisePropertyChanged(() => PermissionPUQnxVisible);

                RaisePropertsModem();
                Update();

                EventChannel();
            }
        }

        /// <summary>
        /// Raises every modem-dependent binding. TuModemPropertiesList is raised before
        /// UserSetText, whose value depends on the Modem that this getter assigns.
        /// </summary>
        private void RaisePropertsModem()
        {
			RaisePropertyChanged(() => AllowModemTU);
            RaisePropertyChanged(() => ModemParamsRS232QNXVisible);
            RaisePropertyChanged(() => IsChannelRSQNX);
            RaisePropertyChanged(() => ModemGroupsVisible);
            RaisePropertyChanged(() => IsRadioLine);
            RaisePropertyChanged(() => TuModemPropertiesList);
            RaisePropertyChanged(() => ModemExtParametrs);
            RaisePropertyChanged(() => UserSetText);
            RaisePropertyChanged(() => IsUserSet);
            RaisePropertyChanged(() => ModemSetVisible);
            RaisePropertyChanged(() => ModemExtParametrsVisible);

        }

        /// <summary>
        /// Отображать ли опрос фонового сканирования
        /// </summary>
        public bool BackgroundScanVisible 
        {
            // Hidden for Agent and ControlTU channels and on any non-Linux controller; this is the
            // same test as PermissionPULinuxVisible.
            get { return DeviceOnLinux && (Channel.TypeChannel != ProtocolChannelCommon.Agent && Channel.TypeChannel != ProtocolChannelCommon.ControlTU); }
        }

        public bool ChannelTypeVisible
        {
            // Same channel-type test as BackgroundScanVisible, without the OS condition.
            get { return (Channel.TypeChannel != ProtocolChannelCommon.Agent && Channel.TypeChannel != ProtocolChannelCommon.ControlTU); }
        }

        public bool ServerTypeVisible
        {
            get
            {
                var list = NameProtocolList.ToArray();
                // The bound check rejects any index past the end. For example, with 3 entries
                // index 2 passes, because 3 > 3 is false, and index 3 returns false, because 4 >
                // 3.
                if (list == null || NameProtocolListSelect+1 > list.Length)
                    return false;

                // An Unknown protocol at the selected index hides the server type, and the row
                // also needs a non-Linux controller.
                return (list[NameProtocolListSelect].Protocol != ProtocolChannelCommon.Unknown) && DeviceOnQNX;
            }
        }

        /// <summary>
        /// Список значений Активный канал
        /// </summary>
        public IEnumerable<ChannelPuList> ActiveChannelList
        {
            get
            {
                return Server.ActiveChannelList;
            }
        }

        /// <summary>
        /// Значение типа канала агента
        /// </summary>
        public ChannelPuList ActiveChannelSelectValue
        {
            get
            {
                return Server.ActiveChannelSelectValue;
            }
            set
            {
                // Stores straight into the server without raising anything here; the dependent
                // bindings are re-announced only when NameProtocolListSelect changes.
                Server.ActiveChannelSelectValue = value;
            }
        }

        /// <summary>
        /// Список значений Типа канала агента
        /// </summary>
        public IEnumerable<ChannelPuList> TypeChannelList
        {
            get
            {
                return Server.TypeChannelList;
            }
        }

        /// <summary>
        /// Значение типа канала агента
        /// </summary>
        public ChannelPuList TypeChannelSelectValue
        {
            get
            {
                return Server.TypeChannelSelectValue;
            }
            set
            {
                Server.TypeChannelSelectValue = value;
            }
        }

        /// <summary>
        /// Тип отправки TCP/IP сообщений ПУ в ЦУ
        /// </summary>
        public IPropertyBase ServerType
        {
            // Reads Channel without a null check, so it assumes the page was built for a
            // ChannelPU.
            get { return Channel.TypeServerProp; }
        }

        public bool HdlcSpecialVisible
        {
            get { return Channel is ChannelPU_OM; }
        }

        public bool SpecTypeChannelVisible
        {
            // The short-circuit matters: TypeStation is read only when the channel is a
            // ChannelPU_OM, because for other classes it returns null. A TypeStation value of 0
            // hides the row.
            get { return HdlcSpecialVisible && TypeStation.Get(0) != 0; }
        }

        public bool ActiveChannelVisible
        {
            // Shown only when the controller's software type is KP_Software.IS.
            get{return Server.Controller.SoftwareType == KP_Software.IS;}
        }

        public IPropertyBase RSBaudrate
        {
            // Null for every class except ChannelPU_RS, as are RSParity and ModemType.
            get { return (Channel as ChannelPU_RS)?.Baudrate;}
        }

        public IPropertyBase RSParity
        {
            get { return (Channel as ChannelPU_RS)?.Parity; }
        }

        public IPropertyBase SpecTypeChannel
        {
            // Null unless the channel is a ChannelPU_OM; the same holds for TypeStation.
            get {return (Channel as ChannelPU_OM)?.PrimaryTaskNameProp;  }
        }

        public IPropertyBase TypeStation
        {
            get { return (Channel as ChannelPU_OM)?.TypeStationProp; }
        }

        public IEnumerable<ChannelProtList> NameProtocolList
        {
            get { return Server.NameProtocolList; }
        }

        /// <summary>
        /// Модем резервного канала
        /// </summary>
        public PropertyListViewModel TuModemPropertiesList
        {
            get
            {
                // This getter has side effects. For an RS channel it re-caches Modem, raises its
                // change, calls Cleanup on TuModemProperties and adds the four modem-reset rows to
                // that same instance. Any other channel class, or an RS channel without a modem,
                // gets the list back as it stands.
                var channelPu = Channel as ChannelPU_RS;
                if (channelPu == null)
                    return TuModemProperties;

                Modem = channelPu.Modem;

                RaisePropertyChanged(() => Modem);

                if (Modem == null) return TuModemProperties;

                TuModemProperties?.Cleanup();

                TuModemProperties.AddProperties(
                    new PropertyViewModel(Modem.ModemResetPort, Melnoro.Strings.Properties.Resources.ModemResetPort),
                    new PropertyViewModel(Modem.ModemResetActivity, Melnoro.Strings.Properties.Resources.ModemResetActivity),
                    new PropertyViewModel(Modem.ModemResetDuration, Melnoro.Strings.Properties.Resources.ModemResetDuration),
                    new PropertyViewModel(Modem.ModemResetTimeout, Melnoro.Strings.Properties.Resources.ModemResetTimeout));
   
                return TuModemProperties;
            }
        }

        /// <summary>
        /// Rebuilds the whole link mode list on any Changed event, without checking ValueChanged,
        /// so the MinCycCycle row follows a subtype switch to or from 1.
        /// </summary>
        private void LogicalSubtypeChanged(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            UpdateLinkModeProperties();
        }

        public bool IsMPOnLinux { get { return Server.Controller.IsMPControllerType() && DeviceOnLinux; } }
        public bool DeviceOnLinux { get { return Server.Controller.OnLinux(); } }
        /// <summary>
        /// Every non-Linux controller is handled as QNX throughout this class, because this is only
        /// the negation of OnLinux.
        /// </summary>
        public bool DeviceOnQNX { get { return !DeviceOnLinux; } }

        public bool PermissionPUQnxVisible
        {
            // The QNX permission group depends only on the OS, not on the channel type.
            get { return DeviceOnQNX; }
        }
        public bool PermissionPULinuxVisible
        {
            // Hidden for Agent and ControlTU channels; the two addressing variants below build on
            // this flag.
            get { return DeviceOnLinux && (Channel.TypeChannel != ProtocolChannelCommon.Agent && Channel.TypeChannel != ProtocolChannelCommon.ControlTU); }
        }

        public bool AddressingUSPDPermissionPULinuxVisible
        {
            get
            {
                // Given PermissionPULinuxVisible, this flag and
                // AnyAddressingPermissionPULinuxVisible are mutually exclusive, because the
                // default IEC addressing for the controller either is Uspd or is not.
                return PermissionPULinuxVisible && (Melnoro.Logic.KP.Possibility.DefaultAddressingIec(Server.Controller) == DefaultProtoAddresing.Uspd);
            }
        }

        public bool AnyAddressingPermissionPULinuxVisible
        {
            get
            {
                return PermissionPULinuxVisible && (Melnoro.Logic.KP.Possibility.DefaultAddressingIec(Server.Controller) != DefaultProtoAddresing.Uspd) ;
            }
        }

		public ICommand TableSetupCommand
		{
			// Built once on first access; later reads return the cached instance.
			get { return _tableSetupCommand ?? (_tableSetupCommand =new MelnoroCommand(AddressingTableSetting)); }
		}

		private void AddressingTableSetting()
		{
			// Resolves the content controller from the service container and does nothing when
			// none is registered.
			var content = Service.GetInstance<ContentControllerViewModel>();
		    if (content == null)
		        return;

			// Opens the addressing tables page for this server's controller object.
			content.NavigateTo(Server.Controller.Object, PropertyType.TypesAddressingPU);
		}



		/// <summary>
		/// Обновить параметры доступа из ПУ
		/// </summary>
		private void UpdatePermitProperties()
        {
            // Each call builds a fresh list and drops the previous one. An Agent channel gets no
            // permission rows at all, so the list stays empty.
            PermitProperties = new PropertyListViewModel(Server);
            if (Channel.TypeChannel != ProtocolChannelCommon.Agent)
            {
                    PermitProperties.AddProperties(
                        new PropertyViewModel(Channel.PermitClockSyncProp, Melnoro.Strings.Properties.Resources.PermitClockSyncProp, Melnoro.Strings.Properties.Resources.PermitClockSyncPropToolTip),
                        new PropertyViewModel(Channel.PermitCmdTUProp, Melnoro.Strings.Properties.Resources.PermitCmdTUProp, Melnoro.Strings.Properties.Resources.PermitCmdTUPropToolTip),
                        new PropertyViewModel(Channel.PermitSettingProp, Melnoro.Strings.Properties.Resources.PermitSettingProp, Melnoro.Strings.Properties.Resources.PermitSettingPropToolTip),
                        new PropertyViewModel(Channel.PermitConfigProp, Melnoro.Strings.Properties.Resources.PermitConfigProp, Melnoro.Strings.Properties.Resources.PermitConfigPropToolTip),
                        new PropertyViewModel(Channel.PermitSystemProp, Melnoro.Strings.Properties.Resources.PermitSystemProp, Melnoro.Strings.Properties.Resources.PermitSystemPropToolTip)
                    );

				// The remote control type row is added only for a non-Linux controller, after the
				// five permission rows.
				if (!DeviceOnLinux)
				{
					PermitProperties.AddProperties( new PropertyViewModel(Channel.RemoteControlPUTypeProp, Melnoro.Strings.Properties.Resources.RemoteControl));
				}
            }
            RaisePropertyChanged(() => PermitProperties);
        }

        /// <summary>
        /// Обновить параметры ГР
        /// </summary>
        private void UpdateHotReserveProperties()
        {
            // A fresh list each call. Only non-Agent channels get the connection monitor row, and
            // the two OS flags are re-raised afterwards because they test whether this list is
            // empty.
            HotReserveProperties = new CheckBoxPropertyListViewModel(Server);
            if (Channel.TypeChannel != ProtocolChannelCommon.Agent)
            {
                    HotReserveProperties.AddProperties( new PropertyViewModel(Channel.MonitorConnectionProp, Melnoro.Strings.Properties.Resources.MonitorConnection));
            }

            RaisePropertyChanged(() => HotReserveProperties);
            RaisePropertyChanged(() => HotReserveGroupsOnQNXVisible);
            RaisePropertyChanged(() => HotReserveGroupsOnLinuxVisible);
        }

        /// <summary>
        /// Обновить параметры быстрого доступа
        /// </summary>
        private void UpdateLinkProperties()
        {
            // The row order is the display order: ASDU first, then the rows for each matching
            // channel class, then the Linux-only common rows.
            LinkProperties = new PropertyListViewModel(Server);

            var channelPu104 = Channel as ChannelPU_104;
            var channelPu101 = Channel as ChannelPU_101;
            var channelPuModbus = Channel as ChannelPU_Modbus;
            var channelPuRs = Channel as ChannelPU_RS;
            var channelPu_DLMS = Channel as ChannelPU_DLMS_TCP;

            // Every channel gets the ASDU row; on Linux, edits to it are copied to sibling
            // channels by ASDU_Changed.
            LinkProperties.AddProperties(new PropertyViewModel(Channel.ASDUProperty, global::Common.Strings.Properties.Resources.AddressLPDU));

          
            if (channelPu104 != null)
            {
                LinkProperties.AddProperties(new PropertyViewModel(channelPu104.Host, global::Common.Strings.Properties.Resources.AddressIP_HostName));
                LinkProperties.AddProperties(new PropertyViewModel(channelPu104.Host2, global::Common.Strings.Properties.Resources.AddressIP_HostName));
                LinkProperties.AddProperties(new PropertyViewModel(channelPu104.Host3, global::Common.Strings.Properties.Resources.AddressIP_HostName));
                LinkProperties.AddProperties(new PropertyViewModel(channelPu104.Host4, global::Common.Strings.Properties.Resources.AddressIP_HostName));
                // A 104 channel gets a fifth host row only on Linux; the first four are always
                // shown.
                if (DeviceOnLinux)
                {
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.Host5, global::Common.Strings.Properties.Resources.AddressIP_HostName));
                }
                LinkProperties.AddProperties(new PropertyViewModel(channelPu104.TCPIPPortProp, Melnoro.Strings.Properties.Resources.TCPPort));

                // On QNX a 104 channel also gets the k and w window sizes and the T0 to T3
                // timeouts.
                if (!DeviceOnLinux)
                {
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.MaximumTransmitedKProp, Melnoro.Strings.Properties.Resources.MaximumTransmited));
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.MaximumAcceptedWProp, Melnoro.Strings.Properties.Resources.MaximumAccepted));
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.TimeoutT0Prop, Melnoro.Strings.Properties.Resources.TimeoutAckT0));
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.TimeoutT1Prop, Melnoro.Strings.Properties.Resources.TimeoutAckT1));
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.TimeoutT2Prop, Melnoro.Strings.Properties.Resources.TimeoutAckT2));
                    LinkProperties.AddProperties(new PropertyViewModel(channelPu104.TimeoutT3Prop, Melnoro.Strings.Properties.Resources.TimeoutAckT3));
                }
            }
            if (channelPu_DLMS != null)
            {
                LinkProperties.AddProperties(new PropertyViewModel(channelPu_DLMS.TCPIPPortProp, Melnoro.Strings.Properties.Resources.TCPPort));
            }
            if (channelPuRs != null)
            {
                LinkProperties.AddProperties(
                    new PropertyViewModel(channelPuRs.Host, global::Common.Strings.Properties.Resources.Interface),
                    new PropertyViewModel(channelPuRs.Baudrate, global::Common.Strings.Properties.Resources.Baudrate),
                    new PropertyViewModel(channelPuRs.Parity, global::Common.Strings.Properties.Resources.Parity));

                // An RS channel gets the frame size and time zone shift rows here only on QNX. On
                // Linux, the time zone shift comes from the common block at the end of this
                // method.
                if (!DeviceOnLinux)
                {
                    LinkProperties.AddProperties(new PropertyViewModel(channelPuRs.MaxFrameSize, global::Common.Strings.Properties.Resources.MaxFrameSize));
                    LinkProperties.AddProperties(new PropertyViewModel(channelPuRs.ShiftTimeZoneFromLocalProp, Melnoro.Strings.Properties.Resources.ShiftTimeZoneFromLocal));
                }
            }
            // 101-channel window and acknowledgement rows exist only on QNX.
            if (channelPu101 != null && !DeviceOnLinux)
            {
                LinkProperties.AddProperties(new PropertyViewModel(channelPu101.MaximumTransmitedKProp, Melnoro.Strings.Properties.Resources.MaximumTransmited));
                LinkProperties.AddProperties(new PropertyViewModel(channelPu101.MaximumAcceptedWProp, Melnoro.Strings.Properties.Resources.MaximumAccepted));
                LinkProperties.AddProperties(new PropertyViewModel(channelPu101.IECAckFormatProp, global::Common.Strings.Properties.Resources.IECAckFormat));
            }

            // Because && binds tighter than ||, this reads as (a ChannelPU_101 whose type is CDT)
            // or any ChannelPU_104. Even then, the addressing row is added only on Linux.
            if (channelPu101 != null && channelPu101.TypeChannel == ProtocolChannelCommon.CDT || channelPu104 != null)
            {
                if (DeviceOnLinux)
                {
					// Если поддерживаются таблицы
					if (Server.Controller.SupportAddressingTables())
                    {
						// With addressing tables, the row carries TableSetupCommand as its
						// command, which opens the addressing tables page, along with the OPC
						// value list built for this server.
						LinkProperties.AddProperties(new PropertyViewModel(Channel.AddressingType, Melnoro.Strings.Properties.Resources.IECAddressing, TypeCommand.Setting, true, TableSetupCommand, true, true, string.Empty, ChannelsLogic.GetAddressingTypeOPCValues(Server), Length.Normal));
                    }
					// Если таблицы не поддерживаются, но это мультипротокол - кнопка копировать для внутреннего назначения
					else if (IsMPOnLinux)
					{
						LinkProperties.AddProperties(new PropertyViewModel(Channel.AddressingType, Melnoro.Strings.Properties.Resources.IECAddressing, TypeCommand.Setting, false, null, true, true, string.Empty, ChannelsLogic.GetAddressingTypeOPCValues(Server), Length.Normal));
					}
					// Если таблиц нет и это не мульти - таблицу 2.104 рисуем только для отображения в режиме Monitor
					else
						LinkProperties.AddProperties(new PropertyViewModel(Channel.AddressingType, Melnoro.Strings.Properties.Resources.IECAddressing));
                }
            }

            // On Linux, every class except Modbus gets the statistics period and the time zone
            // shift taken from the base channel.
            if (DeviceOnLinux && (channelPuModbus == null))
            {
                LinkProperties.AddProperties(new PropertyViewModel(Channel.PeriodForIssuingStatisticsProperty, Melnoro.Strings.Properties.Resources.PeriodForIssuingStatistics));
                LinkProperties.AddProperties(new PropertyViewModel(Channel.ShiftTimeZoneFromLocalProp, Melnoro.Strings.Properties.Resources.ShiftTimeZoneFromLocal));
            }

            // The new instance replaces the old one, so the view learns of it only through this
            // notification.
            RaisePropertyChanged(() => LinkProperties);
        }

        /// <summary>
        /// Обработчик события изменения значения свойства ASDU.
        /// </summary>
        /// <param name="sender">Источник события для обработчика.</param>
        /// <param name="e">Параметр события.</param>
        private void ASDU_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            // Acts only on Linux, only on a real value change, and only when the channel belongs
            // to a controller.
            if (!(DeviceOnLinux && e.ValueChanged && Channel.Controller != null))
                return;

            int asdu = Channel.ASDU;

            // ControlTU channels form one group and all other types form another, and the new
            // address is copied to every other centre channel in the same group. Example: setting
            // an Agent channel's ASDU to 5 sets 5 on each other non-ControlTU centre channel and
            // leaves the ControlTU ones unchanged.
            bool cdt = Channel.TypeChannel == ProtocolChannelCommon.ControlTU;

            foreach (var channel in Channel.Controller.Channels.Centers)
            {
                // Skipping the edited channel avoids writing its own value back to it.
                if (channel != Channel)
                    if (!cdt && channel.TypeChannel != ProtocolChannelCommon.ControlTU || cdt && channel.TypeChannel == ProtocolChannelCommon.ControlTU)
                        channel.ASDU = asdu;
            }

            // For a ControlTU channel on a controller that supports DLMS channel setup, the DLMS
            // device address is kept equal to the ASDU.
            if (Channel.Controller.SupportSettingUpCommunicationChannelDLMS() && cdt)
                if (Channel.Controller?.DLMS != null)
                    Channel.Controller.DLMS.DeviceAddress = asdu;

        }

        /// <summary>
        /// Обновить параметры Режима связи
        /// </summary>
        private void UpdateLinkModeProperties()
        {
            // A fresh list each call. Only the 104, MI120 and 101 classes add rows, so any other
            // channel gets an empty link mode list.
            LinkModeProperties = new PropertyListViewModel(Server);

            var channelPu104 = Channel as ChannelPU_104;
            var channelPu101 = Channel as ChannelPU_101;
            var channelPuMi120 = Channel as ChannelPU_MI120;
            if (channelPu104 != null)
            {
                LinkModeProperties.AddProperties(
                    new PropertyViewModel(channelPu104.ShiftTimeZoneFromLocalProp, Melnoro.Strings.Properties.Resources.ShiftTimeZoneFromLocal),
                    new PropertyViewModel(channelPu104.IECGOSTCOTsProp, Melnoro.Strings.Properties.Resources.IECGOSTCOTs),
                    new PropertyViewModel(channelPu104.IECTitSVAProp, Melnoro.Strings.Properties.Resources.IECTitSVA),
                    new PropertyViewModel(channelPu104.LogicalSubtypeProp, Melnoro.Strings.Properties.Resources.LogicalSubtype),
                    new PropertyViewModel(channelPu104.TS3SPProp, "Тип кадра ТС3")
                    );

                // The MinCycCycle row is added only for logical subtype 1. LogicalSubtypeChanged
                // rebuilds this list, so the row appears or disappears when the subtype changes.
                if (channelPu104.LogicalSubtype == 1)
                {
                    LinkModeProperties.AddProperties(new PropertyViewModel(channelPu104.MinCycCycleProp, Melnoro.Strings.Properties.Resources.MinCycCycle));
                }
            }

            if (channelPuMi120 != null)
            {
                LinkModeProperties.AddProperties(
                    new PropertyViewModel(channelPuMi120.ShiftTimeZoneFromLocalProp, Melnoro.Strings.Properties.Resources.ShiftTimeZoneFromLocal),
                    new PropertyViewModel(channelPuMi120.IECGOSTCOTsProp, Melnoro.Strings.Properties.Resources.IECGOSTCOTs),
                    new PropertyViewModel(channelPuMi120.IECTitSVAProp, Melnoro.Strings.Properties.Resources.IECTitSVA),
                    new PropertyViewModel(channelPuMi120.LogicalSubtypeProp, Melnoro.Strings.Properties.Resources.LogicalSubtype)
                   );

                // После создания объекта изменять тип канала нельзя!
                // Иначе страницу надо заново всю пересоздавать.
                channelPuMi120.LogicalSubtypeProp.Changed -= LogicalSubtypeChanged;
                // The removal just before this line keeps a single subscription, even though this
                // method runs on every Update and EventChannel attaches the same handler.
                channelPuMi120.LogicalSubtypeProp.Changed += LogicalSubtypeChanged; 
            }

            //ФТ1.2       
            if (channelPu101 != null)
            {
                LinkModeProperties.AddProperties(
                    new PropertyViewModel(channelPu101.ShiftTimeZoneFromLocalProp, Melnoro.Strings.Properties.Resources.ShiftTimeZoneFromLocal),
                    new PropertyViewModel(channelPu101.IECGOSTCOTsProp, Melnoro.Strings.Properties.Resources.IECGOSTCOTs),
                    new PropertyViewModel(channelPu101.IECTitSVAProp, Melnoro.Strings.Properties.Resources.IECTitSVA),
                    new PropertyViewModel(channelPu101.LogicalSubtypeProp, Melnoro.Strings.Properties.Resources.LogicalSubtype),
                    new PropertyViewModel(channelPu101.TS3SPProp, "Тип кадра ТС3")
                    );

                // Same subtype rule as for the 104 channel: MinCycCycle appears only for subtype
                // 1.
                if (channelPu101.LogicalSubtype == 1)
                {
                    LinkModeProperties.AddProperties(new PropertyViewModel(channelPu101.MinCycCycleProp, Melnoro.Strings.Properties.Resources.MinCycCycle));
                }
            }

            // Announced under the lpLinkModeProperties alias, which returns this same list.
            RaisePropertyChanged(() => lpLinkModeProperties);
        }

        /// <summary>
        /// Обработчик события изменения значения свойства Тип обмена.
        /// </summary>
        /// <param name="sender">Источник события для обработчика.</param>
        /// <param name="e">Параметр события.</param>
        private void TypeStationChanged(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            // Only real value changes re-raise; SpecTypeChannelVisible depends on the TypeStation
            // value.
            if (e.ValueChanged)
            {
                RaisePropertyChanged(() => HdlcSpecialVisible);
                RaisePropertyChanged(() => SpecTypeChannelVisible);
            }
        }

        /// <summary>
        /// Тип модема
        /// </summary>
        private void ModemTypeChanged(object sender, Grid.PropertyBaseChangedEventArg e)
        {
            // Only a real change of modem type re-announces the modem bindings, which re-reads
            // TuModemPropertiesList and so refreshes Modem.
            if (e.ValueChanged)
            {
                RaisePropertsModem();
            }
        }

        /// <summary>
        /// Rebuilds all four lists in place of the old ones. It attaches no handlers except the
        /// MI120 subtype handler that UpdateLinkModeProperties re-attaches idempotently.
        /// </summary>
        private void Update()
        {
            RaisePropertyChanged(() => IsChannelRSQNX);
            RaisePropertyChanged(() => IsChannelIecQNX);
            RaisePropertyChanged(() => IsChannelDLMS);
 
            UpdatePermitProperties();
            UpdateLinkModeProperties();
            UpdateLinkProperties();
            UpdateHotReserveProperties();
        }

        /// <summary>
        /// After a configuration read, the lists are rebuilt from the channel's current values; the
        /// existing subscriptions are left unchanged.
        /// </summary>
        private void OnConfigReaded(ReadCompletedMessage obj)
        {
            Update();
        }

        /// <summary>
        /// If the channel is not RS, or the property holds no value, the modem type is NoModem. That
        /// hides all the modem groups.
        /// </summary>
        private ModemType ModemTypeVal { get { return ModemType.Get(Melnoro.IKPBasis.ModemType.NoModem); } }
        /// <summary>
        /// Each subscription here has a matching removal in UnEventChannel. Calling this twice
        /// without UnEventChannel in between would attach the non-MI120 handlers twice.
        /// </summary>
        private void EventChannel()
        {
            if (ModemType != null)
                ModemType.Changed += ModemTypeChanged;

            if (TypeStation != null)
                TypeStation.Changed += TypeStationChanged;

            var channelPu104 = Channel as ChannelPU_104;
            var channelPu101 = Channel as ChannelPU_101;
            var channelPuModbus = Channel as ChannelPU_Modbus;
            var channelPuMi120 = Channel as ChannelPU_MI120;

            if (channelPuMi120 != null)
            {
                // Remove-then-add, because UpdateLinkModeProperties may already have attached this
                // handler.
                channelPuMi120.LogicalSubtypeProp.Changed -= LogicalSubtypeChanged;
                channelPuMi120.LogicalSubtypeProp.Changed += LogicalSubtypeChanged;
            }

            if (channelPuModbus != null)
                channelPuModbus.LogicalSubtypeProp.Changed += LogicalSubtypeChanged;

            if (channelPu101 != null)
                channelPu101.LogicalSubtypeProp.Changed += LogicalSubtypeChanged;

            if (channelPu104 != null)
                channelPu104.LogicalSubtypeProp.Changed += LogicalSubtypeChanged;

            // Null-conditional checks let this run for a channel without these properties.
            if (Channel?.ASDUProperty != null)
                Channel.ASDUProperty.Changed += ASDU_Changed;

			if (Channel?.AddressingType != null)
				Channel.AddressingType.Changed += AddressingType_Changed;
        }

		/// <summary>
		/// Re-announces the two addressing-dependent permission flags on any Changed event of the
		/// addressing type.
		/// </summary>
		private void AddressingType_Changed(object sender, Grid.PropertyBaseChangedEventArg e)
		{
			RaisePropertyChanged(() => AddressingUSPDPermissionPULinuxVisible);
			RaisePropertyChanged(() => AnyAddressingPermissionPULinuxVisible);
		}

		/// <summary>
		/// Must run while Channel still returns the channel the handlers were attached to; each
		/// step tolerates a null channel or a non-matching class.
		/// </summary>
		private void UnEventChannel()
        {
            if (ModemType != null)
                ModemType.Changed -= ModemTypeChanged;

            if (TypeStation != null)
                TypeStation.Changed -= TypeStationChanged;

            var channelPu104 = Channel as ChannelPU_104;
            var channelPu101 = Channel as ChannelPU_101;
            var channelPuModbus = Channel as ChannelPU_Modbus;
            var channelPuMi120 = Channel as ChannelPU_MI120;

            // One removal is enough, because the MI120 handler is only ever added after a matching
            // removal.
            if (channelPuMi120 != null)
                channelPuMi120.LogicalSubtypeProp.Changed -= LogicalSubtypeChanged;

            if (channelPuModbus != null)
                channelPuModbus.LogicalSubtypeProp.Changed -= LogicalSubtypeChanged;

            if (channelPu101 != null)
                channelPu101.LogicalSubtypeProp.Changed -= LogicalSubtypeChanged;

            if (channelPu104 != null)
                channelPu104.LogicalSubtypeProp.Changed -= LogicalSubtypeChanged;

            if (Channel?.ASDUProperty != null)
                Channel.ASDUProperty.Changed -= ASDU_Changed;

			if (Channel?.AddressingType != null)
				Channel.AddressingType.Changed -= AddressingType_Changed;
        }

    }
}
