/*
 * Wraps one channel configuration object as a typed set of settings. Most members pair an
 * IPropertyBase looked up from the object by PropertyType with a typed accessor that reads through
 * Get with a fallback default and writes through Set. The constructor subscribes to Changed on the
 * server-type, addressing and protocol properties, and Dispose detaches the same three handlers. A
 * server-type change resets a group of dependent settings through OnChangeTypeServer, an
 * addressing change is re-raised as AddressingTypeChanged, and a protocol change raises a
 * PropertyChanged notification for NameProtocol. Several boolean flags are single bits of an
 * integer mask property, read and written through read-modify-write helpers.
 */
using System;
using System.Collections;

using Grid;
using Grid.Logic;

using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.PU;


using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Abstract channel base that also implements IDisposable; subclasses may override
    /// OnChangeTypeServer to extend the reset applied when the server type changes.
    /// </summary>
    public abstract class ChannelPU : ChannelKP, IDisposable
    {
        /// <summary>
        /// Marker for "no base channel": it is BaseNumberChannel's default, IsReserve's setter
        /// stores it for false, and its -1 is the fallback cast to ProtocolChannelCommon in
        /// TypeChannel.
        /// </summary>
        internal const int DisableBaseChannel = -1;
        /// <summary>
        /// Raised from AddressingType_Changed only when the old and new values differ; the sender
        /// is this channel, not the property.
        /// </summary>
        public event EventHandler<PropertyBaseChangedEventArg> AddressingTypeChanged;
        /// <summary>
        /// Queue is built from the same channel object before any subscription; each subscription
        /// is null-checked because the object's indexer can return null for a property the channel
        /// lacks, and the handlers keep this channel reachable until Dispose detaches them.
        /// </summary>
        internal ChannelPU(Controller controller, IObjectBase channel)
            : base(controller, channel)
        {
            this.Queue = new QueueConfig(channel);

            if(this.TypeServerProp != null)
                this.TypeServerProp.Changed += TypeServer_Changed;
            if(this.AddressingType != null)
                this.AddressingType.Changed += AddressingType_Changed;
            if(this.NameProtocolProp != null)
                this.NameProtocolProp.Changed += NameProtocolProp_Changed;
        }

        /// <summary>
        /// Reads each property through the indexer again and removes the handler added in the
        /// constructor, with the same null guards; without this call the property objects keep
        /// invoking this channel's handlers.
        /// </summary>
        public void Dispose()
        {
            if(this.TypeServerProp != null)
                this.TypeServerProp.Changed -= TypeServer_Changed;
            if(this.AddressingType != null)
                this.AddressingType.Changed -= AddressingType_Changed;
            if(this.NameProtocolProp != null)
                this.NameProtocolProp.Changed -= NameProtocolProp_Changed;
        }

        /// <summary>
        /// Lists and bindings that call ToString show the center-formatted NameView rather than the
        /// raw Name.
        /// </summary>
        public override string ToString()
        {
            return this.NameView;
        }

        /// <summary>
        /// Returns null instead of throwing when Parent is not a Controller, so callers must check
        /// the result.
        /// </summary>
        public Controller Controller
        {
            get
            {
                Controller controller;
                if(this.Parent.IsController(out controller))
                    return controller;
                return null;
            }
        }

        /// <summary>
        /// The setter writes the underlying object first and only then calls RaiseChangeName, so
        /// listeners read the new name.
        /// </summary>
        public override string Name
        {
            get { return Object.Name; }
            set
            {
                this.Object.Name = value;
                this.RaiseChangeName();
            }
        }

        public string NameImport
        {
            get
            {
                // Unlike the Controller property this is a direct cast, so a non-null Parent of
                // another type throws InvalidCastException; only a null Parent takes the
                // no-interface path.
                var controller = (Controller)this.Parent;

                // Looks up the interface by SelectInterface; for example, NameView "K1" with an
                // interface named "COM2" yields "K1 на COM2", and with no interface found it
                // yields just "K1".
                var kpInterface = controller == null ? null : controller.InterfaceByIndex(this.SelectInterface);
                return this.NameView + (kpInterface != null ? " на " + kpInterface.Name : string.Empty);
            }
        }

        public string NameProtocol
        {
            // Text description of the static TypeChannel property, the same key NameProtocolProp
            // exposes; its Changed event is what refreshes this value in bindings.
            get { return Object.PropertyStaticByType(PropertyType.TypeChannel).GetValueDescription(); }
        }

        public IPropertyBase NameProtocolProp
        {
            get { return Object[PropertyType.TypeChannel]; }
        }

        public ProtocolChannelCommon TypeChannel
        {
            // Reads the static TypeChannel property as ProtocolChannelCommon, falling back to
            // DisableBaseChannel (-1) cast to the enum.
            get { return FnProperty.GetPropStatic<ProtocolChannelCommon>(Object, PropertyType.TypeChannel, (ProtocolChannelCommon)DisableBaseChannel); }
        }

        public string NameType
        {
            // Unlike the constructor this has no null guard, so it relies on the channel having
            // the TYPE_PU property.
            get { return this.TypeServerProp.GetValueDescription(); }
        }

        public TypeServer TypeServer
        {
            // Falls back to TypeServer.PU; a write that changes the value triggers
            // TypeServer_Changed, which runs OnChangeTypeServer and rewrites several other
            // settings.
            get { return this.TypeServerProp.Get<TypeServer>(TypeServer.PU); }
            set { this.TypeServerProp.Set(value); }
        }

        public IPropertyBase TypeServerProp
        {
            get { return this.Object[PropertyType.TYPE_PU]; }
        }

        /// <summary>
        /// Host maps to the reserve host key while Host2 maps to TCP_HOST, so the numbering of
        /// Host2 to Host5 is one ahead of the key suffixes.
        /// </summary>
        public IPropertyBase Host
        {
            get { return this.Object[PropertyType.TCP_HOST_RESERVE]; }
        }

        public IPropertyBase Host2
        {
            get { return this.Object[PropertyType.TCP_HOST];}
        }

        public IPropertyBase Host3
        {
            get { return this.Object[PropertyType.TCP_HOST_2];}
        }

        public IPropertyBase Host4
        {
            get { return this.Object[PropertyType.TCP_HOST_3];}
        }

        public IPropertyBase Host5
        {
            get { return this.Object[PropertyType.TCP_HOST_4];}
        }

        /// <summary>
        /// Backed by the MODIBUS_TABLE_ID property; its Changed event is forwarded as
        /// AddressingTypeChanged.
        /// </summary>
        public IPropertyBase AddressingType
        {
            get { return this.Object[PropertyType.MODIBUS_TABLE_ID]; }
        }

        public IPropertyBase SelectedInterface
        {
            get { return Object[PropertyType.SELECT_PORT]; }
        }

        /// <summary>
        /// Возвращает адресацию для канала, что была назначена по умолчанию
        /// </summary>
        public int AddressingTypeFixedValue
        {
            // Differs from AddressingTypeValue only in the argument passed to
            // GetDefaultAddressingTableID: -1 here, 0 there.
            get { return this.GetDefaultAddressingTableID(-1); }
        }

        public int AddressingTypeValue
        {
            // Reads the stored table id, with GetDefaultAddressingTableID(0) as the fallback; the
            // setter writes the raw int, so AddressingType_Changed fires when it changes.
            get { return this.AddressingType.Get<int>(this.GetDefaultAddressingTableID(0)); }
            set { this.AddressingType.Set(value); }
        }

        public DefaultProtoAddresing AddressingTypeEValue
        {
            // Casts the current int table id to KP_AddresingTable and maps it to a
            // DefaultProtoAddresing value.
            get { return ((KP_AddresingTable)this.AddressingTypeValue).ToDefaultAddressing(); }
        }

        public Parameter FilteredIoaIntoChannel
        {
            // Built on every access from GROUP_FLAGS2 with the default value transform;
            // OnChangeTypeServer sets it to false for PU and true for any other server type.
            get { return this.GetParameter(PropertyType.GROUP_FLAGS2, TypeTransformOfValue.Default); }
        }

        /// <summary>        
        /// Формирует описнаие канала 
        /// </summary>
        public override string NameView
        {
            // The getter formats Name through NameCenter; the setter normalizes the value through
            // NameType and assigns base.Name, which calls ChannelKP's setter non-virtually and so
            // skips the RaiseChangeName call in this class's Name override.
            get { return ExtensionsInternal.NameCenter(this.Name, this); }
            set { base.Name = ExtensionsInternal.NameType(value); }
        }

        public string NameID
        {
            get { return ExtensionsInternal.NameID(this); }
        }

        /// <summary>
        /// Флаг доступности ресурса
        /// Если базовый канал = -1 , то это основной канал
        /// Если базовый номер равно NumberSection, то это рукожатая
        /// Иначе - резервный
        /// </summary>
        public bool IsReserve
        {
            get
            {
                // Reserve means the base number lies in 0..MaxChannels and differs from
                // NumberSection; for example, NumberSection 3 with base 1 gives true, while base
                // -1 or base 3 gives false.
                Int32 n = this.BaseNumberChannel;

                // Because && short-circuits, a negative base number returns false without touching
                // Controller.
                return n >= 0 && n <= this.Controller.MaxChannels() && n != this.NumberSection;


            }
            // True stores a base number derived from whether NumberSection is nonzero, passed
            // through ToInt, rather than a chosen channel; false stores DisableBaseChannel, so the
            // getter's n >= 0 test fails.
            set { this.BaseNumberChannel = value ? (this.NumberSection != 0).ToInt(true) : ChannelPU.DisableBaseChannel; }
        }

        public bool LogServerData
        {
            get { return LogServerDataProp.Get<bool>(false); }
            set { LogServerDataProp.Set(value); }
        }

        public IPropertyBase LogServerDataProp
        {
            get { return Object[PropertyType.RJOURNAL_ON]; }
        }

        public bool MonitorConnection
        {
            get { return MonitorConnectionProp.Get<bool>(false); }
            set { MonitorConnectionProp.Set(value); }
        }

        public IPropertyBase MonitorConnectionProp
        {
            get { return Object[PropertyType.MONITORCONNECTION_ON]; }
        }

        public int ShiftTimeZoneFromLocal
        {
            // Offset from local time, 0 when unset; the unit is whatever the
            // CHANNEL_TIMEZONE_SHIFT property holds.
            get { return ShiftTimeZoneFromLocalProp.Get(0); }
            set { ShiftTimeZoneFromLocalProp.Set(value); }
        }

        public IPropertyBase ShiftTimeZoneFromLocalProp
        {
            get { return Object[PropertyType.CHANNEL_TIMEZONE_SHIFT]; }
        }

        public int PeriodForIssuingStatistics
        {
            get { return PeriodForIssuingStatisticsProperty.Get(0); }
            set { PeriodForIssuingStatisticsProperty.Set(value); }
        }

        public IPropertyBase PeriodForIssuingStatisticsProperty
        {
            get { return Object[PropertyType.STATISTICS_PERIOD_ISSUE]; }
        }

        /// <summary>
        /// Свойства приоретизации
        /// </summary>
        public QueueConfig Queue { get; private set; }

        public int BaseNumberChannel
        {
            // Defaults to DisableBaseChannel, which IsReserve treats as a main channel.
            get { return BaseNumberChannelProp.Get(DisableBaseChannel); }
            set { BaseNumberChannelProp.Set(value); }
        }

        public int RemoteControlPUType
        {
            // Falls back to -1 when the property has no value.
            get { return RemoteControlPUTypeProp.Get(-1); }
            set
            {
                // An invalid value is not rejected with an exception: the property's own
                // definition validates it, and anything other than Valid is replaced by the
                // definition's DefaultValue before returning.
                if(RemoteControlPUTypeProp.Definition.ValidateValue(value) != ValidationResult.Valid)
                {
                    RemoteControlPUTypeProp.Set(RemoteControlPUTypeProp.Definition.DefaultValue);
                    return;
                }
                RemoteControlPUTypeProp.Set(value);
            }
        }

        public IPropertyBase BaseNumberChannelProp
        {
            get { return Object[PropertyType.INDEX_S]; }
        }

        public IPropertyBase RemoteControlPUTypeProp
        {
            get { return Object[PropertyType.GENERAL_TK_KPU_DKU_EVM]; }
        }

        public IPropertyBase MaxFrameSize
        {
            get { return Object[PropertyType.BUFFERSIZE4APDU]; }
        }

        public int ASDU
        {
            // Falls back to 1 when unset.
            get { return ASDUProperty.Get(1); }
            set { ASDUProperty.Set(value); }
        }

        public IPropertyBase ASDUProperty
        {
            get { return Object[PropertyType.ASDU]; }
        }

        public IPropertyBase LogsModem
        {
            get { return Object[PropertyType.PU_LOGS]; }
        }

        public IPropertyBase LogsChannel
        {
            get { return Object[PropertyType.LOGS_CHANNEL]; }
        }

        public IPropertyBase LogsMessage
        {
            get { return Object[PropertyType.LOG_MESSAGE]; }
        }

        public IPropertyBase MonStateProperty
        {
            get { return Object[PropertyType.MonState]; }
        }

        public IPropertyBase GiveStateProperty
        {
            get { return Object[PropertyType.GiveState]; }
        }

        public IPropertyBase DiagChannelsProperty
        {
            get { return Object[PropertyType.DiagChannels]; }
        }

        public int DiagChannels
        {
            // Integer diagnostics setting, 0 when unset; OnChangeTypeServer forces it to 0 for any
            // non-PU server type.
            get { return DiagChannelsProperty.Get(0); }
            set { DiagChannelsProperty.Set(value); }
        }

        /// <summary>
        /// Флаг Разрешить контрольные передачи
        /// </summary>
        public bool MonState
        {
            // Falls back to false; unlike GiveState it is not touched by OnChangeTypeServer.
            get { return MonStateProperty.Get(false); }
            set { MonStateProperty.Set(value); }
        }

        /// <summary>
        /// Флаг Разрешить спорадические передачи
        /// </summary>
        public bool GiveState
        {
            // Falls back to false; OnChangeTypeServer clears it for non-PU server types, but the
            // PU branch does not restore it.
            get { return GiveStateProperty.Get(false); }
            set { GiveStateProperty.Set(value); }
        }

        public int CurrStat
        {
            // Falls back to 2, the same value the PU branch of OnChangeTypeServer writes; non-PU
            // types write 0.
            get { return CurrStatProp.Get(2); }
            set { CurrStatProp.Set(value); }
        }

        public IPropertyBase CurrStatProp
        {
            get { return Object[PropertyType.CurrStat]; }
        }

        /// <summary>
        /// Не выдавать текущее время при достижении истечения таймаута
        /// Если истек таймаут ответа на команду смещения времени - будет выставлен признак отказа (если интерфейс 5 а, то времени применения не будет выставлено)
        /// Если Контроллер бездействует в течении таймаута, то ему будет отправлена спонтанная телеграмма
        /// </summary>
        public bool NotifyAbsentTime
        {
            // Read and written directly on the object by key with a default of true, matching the
            // PU branch of OnChangeTypeServer; non-PU types set it to false.
            get { return Object.Get(PropertyType.TIME_NOTIC, true); }
            set { Object.Set(PropertyType.TIME_NOTIC, value); }
        }

        public bool ReportTU
        {
            get { return Object.Get(PropertyType.TELECTRL, false); }
            set { Object.Set(PropertyType.TELECTRL, value); }
        }

        public bool AllwaysAckSync
        {
            // Defaults to false; OnChangeTypeServer sets it true for non-PU types and false for
            // PU.
            get { return Object.Get(PropertyType.ALL_ACK, false); }
            set { Object.Set(PropertyType.ALL_ACK, value); }
        }

        /// <summary>
        /// Копировать буфер 137 в буфер 30,31
        /// </summary>
        public IPropertyBase Numero137Buffs
        {
            get { return this.Object[PropertyType.ONLY_BUF_137]; }
        }

        public bool PermitClockSync
        {
            // Each Permit flag defaults to true; OnChangeTypeServer clears ClockSync, CmdTU,
            // Config and System for non-PU types but leaves Query and Setting as they are.
            get { return this.PermitClockSyncProp.Get<bool>(true); }
            set { this.PermitClockSyncProp.Set(value); }
        }
        public IPropertyBase PermitClockSyncProp
        {
            get { return this.Object[PropertyType.PERMIT_CLOCK_SYNC_FR_CONTROL_CENTR]; }
        }

        public bool PermitCmdTU
        {
            get { return this.PermitCmdTUProp.Get<bool>(true); }
            set { this.PermitCmdTUProp.Set(value); }
        }
        public IPropertyBase PermitCmdTUProp
        {
            get { return this.Object[PropertyType.PERMIT_CMD_TU_FR_CONTROL_CENTR]; }
        }

        public bool PermitQuery
        {
            get { return this.PermitQueryProp.Get<bool>(true); }
            set { this.PermitQueryProp.Set(value); }
        }
        public IPropertyBase PermitQueryProp
        {
            get { return this.Object[PropertyType.PERMIT_QUERY_DATA_FR_CONTROL_CENTR]; }
        }

        public bool PermitConfig
        {
            get { return this.PermitConfigProp.Get<bool>(true); }
            set { this.PermitConfigProp.Set(value); }
        }
        public IPropertyBase PermitConfigProp
        {
            get { return this.Object[PropertyType.PERMIT_CONFIGURATION_FR_CONTROL_CENTR]; }
        }

        public bool PermitSetting
        {
            get { return this.PermitSettingProp.Get<bool>(true); }
            set { this.PermitSettingProp.Set(value); }
        }
        public IPropertyBase PermitSettingProp
        {
            get { return this.Object[PropertyType.ADJUSTMENT_EXPREGUL_CONTROL_CENTR]; }
        }

        public bool PermitSystem
        {
            get { return this.PermitSystemProp.Get<bool>(true); }
            set { this.PermitSystemProp.Set(value); }
        }
        public IPropertyBase PermitSystemProp
        {
            get { return this.Object[PropertyType.PERMIT_SYSTEM_FR_CONTROL_CENTR]; }
        }

        public int EventsIVKE
        {
            // Falls back to 1 when unset.
            get { return EventsIVKEProperty.Get(1); }
            set { EventsIVKEProperty.Set(value); }
        }
        public IPropertyBase EventsIVKEProperty
        {
            get { return this.Object[PropertyType.EVENT_ONLY_IVKE_S_AND3]; }
        }

        public bool BackgroundScanFlag
        {
            get { return BackgroundScanFlagProperty.Get(false); }
            set { BackgroundScanFlagProperty.Set(value); }
        }
        public IPropertyBase BackgroundScanFlagProperty
        {
            get { return this.Object[PropertyType.BACKSCAN_ON]; }
        }

        public int BackgroundScanFrequency
        {
            // Falls back to 1 when unset; it is independent of BackgroundScanFlag here.
            get { return BackgroundScanFrequencyProperty.Get(1); }
            set { BackgroundScanFrequencyProperty.Set(value); }
        }
        public IPropertyBase BackgroundScanFrequencyProperty
        {
            get { return this.Object[PropertyType.BACKSCAN_FREQUENCY]; }
        }
        /// <summary>
        /// Маскирование групп
        /// </summary>
        public IPropertyBase MaskGroupsProperty
        {
            // Integer bit mask: MaskGroup1 to MaskGroup3 use bits 0 to 2, MaskGroup10 uses bit 9
            // and MaskGroup11 uses bit 10 inverted; other bits are not exposed here.
            get { return this.Object[PropertyType.MASKGROUP]; }
        }

        /// <summary>
        /// 1 группа в маске
        /// </summary>
        public bool MaskGroup1
        {
            get
            {
                // Each getter and setter re-reads the whole mask, so consecutive setters each see
                // the previous write and bits they don't touch are preserved.
                object val = this.MaskGroupsProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 0);
            }
            set
            {
                object val = this.MaskGroupsProperty.GetValueAsObject();
                int maskValue = GetUpdatedMask(val, 0, value);
                this.MaskGroupsProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// 2 группа в маске
        /// </summary>
        public bool MaskGroup2
        {
            get
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 1);
            }
            set
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 1, value);
                this.MaskGroupsProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// 3 группа в маске
        /// </summary>
        public bool MaskGroup3
        {
            get
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 2);
            }
            set
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 2, value);
                this.MaskGroupsProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// 10 группа в маске
        /// </summary>
        public bool MaskGroup10
        {
            get
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 9);
            }
            set
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 9, value);
                this.MaskGroupsProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// 11 группа в маске
        /// </summary>
        public bool MaskGroup11
        {
            get
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                // Inverted: true means bit 10 is clear, so a stored mask of 0x400 reads as false
                // and setting true clears that bit.
                return !GetItemValueFromMask(val, 10);
            }
            set
            {
                var val = this.MaskGroupsProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 10, !value);
                this.MaskGroupsProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// В маске "Маска автоматической выдачи для канала"
        /// </summary>
        public IPropertyBase MaskAutomaticIssuanceProperty
        {
            // Integer bit mask: bit 1 is time-correction journals, bit 2 event journals, bit 3 ЦЭС
            // data and bit 4 УСПД functions; bit 0 has no accessor here.
            get { return this.Object[PropertyType.AUTO_DATA_TRANS_MASK]; }
        }

        /// <summary>
        /// Выдавать журналов событий
        /// </summary>
        public bool MaskAutomaticIssuanceJournalEvents
        {
            get
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 2);
            }
            set
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 2, value);
                this.MaskAutomaticIssuanceProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// Выдавать журналов корректировки времени
        /// </summary>
        public bool MaskAutomaticIssuanceJournalTimeCorrect
        {
            get
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 1);
            }
            set
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 1, value);
                this.MaskAutomaticIssuanceProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// Выдавать данные из ЦЭС
        /// </summary>
        public bool MaskAutomaticIssuanceDataCEE
        {
            get
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 3);
            }
            set
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 3, value);
                this.MaskAutomaticIssuanceProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// Видимость признака "И данные ЦЭС"
        /// </summary>
        public bool MaskAutomaticIssuanceDataCEEVisibility
        {
            get
            {
                Controller controller;
                // True only when Parent is a Controller and its probed capabilities report an ADE
                // module type other than UNDEFINED; it controls visibility only and does not
                // change the mask.
                return this.Parent.IsController(out controller) && controller.ProbeCapabilities().TypeModuleADE() != ADE.UNDEFINED;
            }
        }

        /// <summary>
        /// Выдавать данные о функциях УСПД
        /// </summary>
        public bool MaskAutomaticIssuanceFunctionsUSPD
        {
            get
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                return GetItemValueFromMask(val, 4);
            }
            set
            {
                var val = this.MaskAutomaticIssuanceProperty.GetValueAsObject();
                var maskValue = GetUpdatedMask(val, 4, value);
                this.MaskAutomaticIssuanceProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// В маске "Маска доступа к линии связи ТУ"
        /// </summary>
        public IPropertyBase MaskAccessChannelProperty
        {
            // Unlike the other masks, its bits are read and written through the
            // GetItemValueFromMasks and GetUpdatedMasks extensions, with positions taken from
            // CH_PERMISSIONS_MASK_INDEX rather than numeric literals.
            get { return this.Object[PropertyType.ACCESS_MASK_LINES_TU]; }
        }

        public bool MaskAccessTUExecute
        {
            get
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                return val.GetItemValueFromMasks(
                    CH_PERMISSIONS_MASK_INDEX.PermitCmdTU);
            }
            set
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                // Read-modify-write: the current mask is read as an object, one permission
                // position is updated, and the whole value is written back, so the other
                // permission bits are kept.
                var maskValue = val.GetUpdatedMasks(
                    value,
                    CH_PERMISSIONS_MASK_INDEX.PermitCmdTU);
                this.MaskAccessChannelProperty.Set(maskValue);
            }
        }

        public bool MaskAccessSetPoint
        {
            get
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                return val.GetItemValueFromMasks(
                    CH_PERMISSIONS_MASK_INDEX.PermitSetPoint);
            }
            set
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                var maskValue = val.GetUpdatedMasks(
                    value,
                    CH_PERMISSIONS_MASK_INDEX.PermitSetPoint);
                this.MaskAccessChannelProperty.Set(maskValue);
            }
        }

        public bool MaskAccessFileT
        {
            get
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                return val.GetItemValueFromMasks(
                    CH_PERMISSIONS_MASK_INDEX.PermitFileT);
            }
            set
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                var maskValue = val.GetUpdatedMasks(
                    value,
                    CH_PERMISSIONS_MASK_INDEX.PermitFileT);
                this.MaskAccessChannelProperty.Set(maskValue);
            }
        }

        public bool MaskAccessFileR
        {
            get
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                return val.GetItemValueFromMasks(
                    CH_PERMISSIONS_MASK_INDEX.PermitFileR);
            }
            set
            {
                var val = this.MaskAccessChannelProperty.GetValueAsObject();
                var maskValue = val.GetUpdatedMasks(
                    value,
                    CH_PERMISSIONS_MASK_INDEX.PermitFileR);
                this.MaskAccessChannelProperty.Set(maskValue);
            }
        }

        /// <summary>
        /// Активность выдачи спорадической в заданную очередь
        /// </summary>
        public bool EventQueueActivity
        {
            // Reads true only when both the high- and low-priority queues are active, so a mixed
            // state reads as false; the setter always writes the same value to both.
            get { return this.EventQueue_HP_Activity.Get(false) && this.EventQueue_LP_Activity.Get(false); }
            set
            {
                this.EventQueue_HP_Activity.Set(value);
                this.EventQueue_LP_Activity.Set(value);
            }
        }

        /// <summary>
        /// Размер очереди выдачи спорадической
        /// </summary>
        public int EventQueueValue
        {
            // The getter reads only the high-priority size, falling back to 40000; the setter
            // writes both sizes, so a low-priority size changed elsewhere is not reflected here.
            get { return this.EventQueue_HP_Value.Get(40000); }
            set
            {
                this.EventQueue_HP_Value.Set(value);
                this.EventQueue_LP_Value.Set(value);
            }
        }

        public IPropertyBase EventQueue_HP_Activity
        {
            get { return this.Object[PropertyType.EVENT_QUEUE_HP_ACT]; }
        }
        public IPropertyBase EventQueue_LP_Activity
        {
            get { return this.Object[PropertyType.EVENT_QUEUE_LP_ACT]; }
        }
        public IPropertyBase EventQueue_HP_Value
        {
            get { return this.Object[PropertyType.EVENT_QUEUE_HP_SIZE]; }
        }
        public IPropertyBase EventQueue_LP_Value
        {
            get { return this.Object[PropertyType.EVENT_QUEUE_LP_SIZE]; }
        }

        //Вычислим значение выбранного бита или значение по умолчанию и вернем его из функции
        private bool GetItemValueFromMask(object maskValue, int index)
        {
            // Only the upper bound is checked here; a negative index reaches the BitArray indexer,
            // which throws ArgumentOutOfRangeException.
            if(index >= 32)
                throw new ArgumentException("index out of range 32bit");
            // Convert.ToUInt32 turns a null mask into 0 and throws OverflowException for a
            // negative value; the four bytes from BitConverter follow machine byte order, so on
            // little-endian hardware bit i of the array is numeric bit i, and mask 5 reads true at
            // 0 and 2 and false at 1.
            var bits = new BitArray(BitConverter.GetBytes(Convert.ToUInt32(maskValue)));
            //Для расчетов оперделим битовый массив
            var value = bits[index];
            //Вернем его
            return value;
        }

        //Вычислим и вернем новое значение маски с учетом заданного бита
        private int GetUpdatedMask(object maskValue, int index, bool itemMaskValue)
        {
            // Uses the same bounds check and byte conversion as GetItemValueFromMask, so bit
            // positions agree between reads and writes.
            if(index >= 32)
                throw new ArgumentException("index out of range 32bit");
            //Определим битовый массив
            var bits = new BitArray(BitConverter.GetBytes(Convert.ToUInt32(maskValue)));
            //Обновим его значением
            bits[index] = itemMaskValue;
            //Приведем к численному значению и вернем значение
            return bits.ToNumeral();
        }

        /// <summary>
        /// PU restores PU defaults for four settings; any other server type forces a fixed profile,
        /// and the PU branch does not undo the GiveState, DiagChannels or Permit changes. Each
        /// assignment writes a property and may raise that property's own Changed event.
        /// </summary>
        protected virtual void OnChangeTypeServer(TypeServer type)
        {
            switch(type)
            {
                case TypeServer.PU:
                    this.FilteredIoaIntoChannel.Set(false);
                    this.AllwaysAckSync = false;
                    this.NotifyAbsentTime = true;
                    this.CurrStat = 2;
                    break;
                default:
                    this.FilteredIoaIntoChannel.Set(true);
                    this.AllwaysAckSync = true;
                    this.NotifyAbsentTime = false;
                    this.CurrStat = 0;
                    this.GiveState = false;
                    this.DiagChannels = 0;
                    // The chained assignment stores false in all four Permit properties;
                    // PermitQuery and PermitSetting keep their values.
                    this.PermitClockSync = this.PermitCmdTU = this.PermitConfig = this.PermitSystem = false;
                    break;
            }
        }

        #region Handlers

        private void TypeServer_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Acts only on a real change, compared with Equals, so rewriting the same server type
            // does not reset the dependent settings.
            if(e.OldValue.Equals(e.NewValue) == false)
                OnChangeTypeServer((TypeServer)e.NewValue);
        }

        private void AddressingType_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Forwards only real changes, and only when AddressingTypeChanged has subscribers.
            if(e.OldValue.Equals(e.NewValue) == false)
                if(this.AddressingTypeChanged != null)
                    this.AddressingTypeChanged(this, e);
        }

        private void NameProtocolProp_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // Raised on every Changed event without comparing values, so anything bound to
            // NameProtocol re-reads the description.
            this.RaisePropertyChanged("NameProtocol");
        }

        #endregion
    }
}
