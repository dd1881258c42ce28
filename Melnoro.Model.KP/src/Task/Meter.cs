/*
 * Models a metering device that can carry an accounting block (CEE) and an IED control block. From
 * which of the two exist, the station type and the telemechanics flags, it decides which polling
 * tasks, time-correction modes and child inputs and outputs apply. The constructor builds a
 * MeterProperties wrapper, creates CEE and IED from it, then subscribes to station-type changes;
 * setting Capabilities repeats that unsubscribe, rebuild and subscribe sequence. Most setters
 * write through the wrapper's parameters and raise PropertiesChanged. Link quality and CEE events
 * share a packed connection state: status events update the link bits and state fields, while
 * other events are stored separately, and each change is announced through
 * RaiseConnectStateChanged.
 */
using Grid;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Melnoro.Function.KP;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.ASUTP;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Model.KP.Task.Electricity;
using Melnoro.Model.KP.Task.IU;
using Thread.Utils;
using CEE = Melnoro.IKPBasis.CEE;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task
{
	public class Meter: Device
	{
        /// <summary>
        /// Событие связанные с свойствами счетчика
        /// </summary>
		public event EventHandler PropertiesChanged;

        /// <summary>
        /// Событие связанное с изменением типа опроса
        /// </summary>
        public event EventHandler ChangedTypeTask;

		/// <summary>
        /// Свойства счетчика
        /// </summary>		
        private MeterProperties _properties;

        /// <summary>
        /// Последнее вычисленное значение свойства LastTaskIsAccounting
        /// </summary>
        private bool _lastTaskIsAccounting;

        /// <summary>
        /// Последнее состояние счетчика
        /// </summary>
        private int _meterState;

        /// <summary>
        /// Метка времени последнего статуса счетчика
        /// </summary>
        private DateTime _meterStateTimestamp;

        /// <summary>
        /// Последнее событие счетчика
        /// </summary>  
        private int _meterEvent;

        /// <summary>
        /// метка времени последнего события счетчика
        /// </summary>
        private DateTime _meterEventTimestamp;

        /// <summary>
        /// Создает обьект "Счетчик"
        /// </summary>
        /// <param name="controller">Контроллер, которому принадлежит счетчик</param>
        /// <param name="device">Устройство, с которым связан этот счетчик</param>
        public Meter(Controller controller, IObjectBase device): base(controller, device)
        {
            // The wrapper must exist before UpdateObjects, because CEE and IED are both built from
            // it.
            _properties = new MeterProperties(this);
            // A zero connection state makes CEEState report LostADSCHE until a link quality is
            // set.
            _connectState = 0;

            UpdateObjects();
            // Subscribing after UpdateObjects matters because UpdateObjects may replace
            // _properties, and the handler has to sit on the current TypeStation property.
            Subscribe();
        }

        /// <summary>
        /// Возвращает свойства счетчика
        /// </summary>
        public MeterProperties Properties
        {
            get
            {
                return _properties;
            }
        }

        /// <summary>
        /// Идентификатор интеллектуального блока управления счетчиком электроэнергии - блока управления счетчиком, связанного с устройством
        /// </summary>
        public Task.Electricity.Electricity CEE
        {
            get;
            private set;
        }

        /// <summary>
        /// Блоков управления объектами связи счетчика, связанного с устройством
        /// </summary>
        public Melnoro.Model.KP.Task.IU.IEDevice IED
        {
            get;
            private set;
        }

        /// <summary>
        /// Возвращает строку с константами. 
        /// </summary>
        public string Constants
        {
            get
            {
                // With no IED there is nothing to ask for constants, so an empty string is
                // returned instead of dereferencing a null IED.
                if (!SupportIU)
                {
                    return string.Empty;
                }

                return IED.Constants();
            }
        }

        /// <summary>
        /// Возвращает версию констант счетчика с точкой слева и справа для упращения поиска
        /// </summary>
        public string TemplateCsv
        {
            get
            {
                // A missing parameter gives null, while an existing but unset one falls back to
                // the empty-string default passed to Get.
                var parameter = TemplateCsvParam;

                if (parameter == null)
                {
                    return null;
                }

                return parameter.Get(string.Empty);
            }
        }

        /// <summary>
        /// Возвращает версию констант счетчика на верхнем регистре с точкой слева и справа для упращения поиска
        /// </summary>
        public string TemplateCsvUpper
        {
            get
            {
                // The null from a missing parameter passes through unchanged rather than throwing.
                return TemplateCsv?.ToUpper();
            }
        }

        public string LoadedTemplateCsv
        {
            get
            {
                var parameter = LoadedTemplateCsvParam;

                if (parameter == null)
                {
                    return null;
                }

                return parameter.Get(string.Empty);
            }
        }

        public string LoadedTemplateCsvUpper
        {
            get
            {
                return LoadedTemplateCsv?.ToUpper();
            }
        }

        /// <summary>
        /// Статус ИБУ сч.э.
        /// </summary>
        public int CEEState
        {
            get
            {
                // A zero connection state means no link has been recorded, so the stored state is
                // replaced by LostADSCHE.
                return _connectState != 0 ? _meterState : (int)EventsCEE.LostADSCHE;
            }
        }

        public int CEEConnectState
        {
            get
            {
                // Takes bits 8–9 of the packed state, which is the part of the CEE link byte that
                // SetQualityLink fills with link << 8.
                return (_connectState & 0x0300) >> 8;
            }
        }

        /// <summary>
        /// Дата последнего обнолвения статуса ИБУ сч.э. в метриках
        /// </summary>
        public DateTime CEEStateTimestamp
        {
            get
            {
                return _meterStateTimestamp;
            }
        }

        /// <summary>
        /// Возвращает текстовое представление статуса ИБУ сч.э.
        /// </summary>
        public string CEEStateText
        {
            get
            {
                return CEEState.GetCEEStatusTextByEvent();
            }
        }

        /// <summary>
        /// Событие ИБУ сч.э.
        /// </summary>
        public int CEEEvent
        {
            get
            {
                return _meterEvent;
            }
        }

        /// <summary>
        /// Дата последнего обнолвения события ИБУ сч.э. в метриках
        /// </summary>
        public DateTime CEEEventTimestamp
        {
            get
            {
                return _meterEventTimestamp;
            }
        }

        /// <summary>
        /// Возвращает текстовое представление события ИБУ сч.э.
        /// </summary>
        public string CEEEventText
        {
            get
            {
                return _meterEvent.GetCEEEventTextByEvent();
            }
        }

        /// <summary>
        /// Устанавлирвает значение состояния связи ИБУ сч.э.
        /// </summary> 
        public void SetQualityLink(int qualityLink, bool isCEE)
        {
            // Only the sign of the argument matters: any positive value means received and
            // anything else means off.
            int link = qualityLink > 0 ? (int)Function.KP.Status.StatusReceived : (int)Function.KP.Status.Off;
            
            // When both blocks exist, their links are kept side by side: the IED link in the low
            // byte and the CEE link in bits 8–15.
            if (SupportAccounting && SupportIU)
            {
                if (isCEE)
                {
                    // Clears bits 8–15, writes the link there and sets bit 15 as a marker that a
                    // CEE link has been recorded; the low IED byte is kept. For link value L the
                    // result is (old & 0x00FF) | (L << 8) | 0x8000.
                    _connectState = (_connectState & ~0xFF00) | (link << 8) | 0x8000;
                }
                else
                {
                    // Replaces only the low byte, so a previously recorded CEE link and its marker
                    // bit survive.
                    _connectState = (_connectState & ~0xFF) | link;
                }
            }
            else
            {
                // With only one block there is a single link, so the whole state is overwritten
                // and any packed bits are dropped.
                _connectState = link;
            }

            RaiseConnectStateChanged(nameof(ConnectState));
        }

        /// <summary>
        /// Проверяте, является ли событие о статусе
        /// </summary>
        /// <param name="eventData">Данные о событии</param>
        private bool IsStatusEvent(EventsCEE eventData)
        {
            // The test relies on the numeric order of EventsCEE: every value from ADIDT through
            // PP60 inclusive counts as a status event.
            return eventData >= EventsCEE.ADIDT && eventData <= EventsCEE.PP60;
        }

        /// <summary>
        /// Попытка установить статус связи из события ИБУ сч.э.
        /// </summary>
        /// <param name="eventData">Событие, которое требуется проверить</param>
        /// <returns>true, если событие является статусом</returns>
        private bool TrySetQualityLinkFromCEEEvent(int eventData)
        {
            EventsCEE checkCEEEvent = (EventsCEE)eventData;

            // Non-status events leave the link untouched, and the false return tells the caller to
            // store them as an ordinary event.
            if (!IsStatusEvent(checkCEEEvent))
            {
                return false;
            }

            int link;

            // Only ADIDT and the two LCScanActive events mean the link is up; every other status
            // in the range marks it as off.
            switch (checkCEEEvent)
            {
                case EventsCEE.ADIDT:
                case EventsCEE.LCScanActiveOff:
                case EventsCEE.LCScanActiveOn:
                    link = (int)Function.KP.Status.StatusReceived;

                    break;
                default:
                    link = (int)Function.KP.Status.Off;

                    break;
            }

            // The status value passed here is tested again in SetQualityLink only for being
            // positive, and always goes to the CEE half of the packed state.
            SetQualityLink(link, true);

            return true;
        }

        /// <summary>
        /// Установка события ИБУ сч.э.
        /// </summary>
        private void SetEventData(int eventData, DateTime eventDataTimestamp)
        {
            _meterEvent = eventData;
            _meterEventTimestamp = eventDataTimestamp;

            RaiseConnectStateChanged(nameof(CEEEvent));
            RaiseConnectStateChanged(nameof(CEEEventTimestamp));
            RaiseConnectStateChanged(nameof(CEEEventText));
        }

        /// <summary>
        /// Устанавливает состояния ИБУ сч.э. или устанавливает событие ИБУ сч.э.
        /// </summary> 
        public void SetStateOrEventData(int eventData, DateTime eventDataTimestamp)
        {
            // A status event updates both the link and the state fields; any other event goes only
            // to the event fields. Exactly one of the two groups changes per call.
            if (!TrySetQualityLinkFromCEEEvent(eventData))
            {
                SetEventData(eventData, eventDataTimestamp);
            }
            else
            {
                // Only a status event reaches this point, so CEEState always holds a value from
                // the status range.
                _meterState = eventData;
                _meterStateTimestamp = eventDataTimestamp;

                RaiseConnectStateChanged(nameof(CEEState));
                RaiseConnectStateChanged(nameof(CEEStateTimestamp));
                RaiseConnectStateChanged(nameof(CEEStateText));
            }
        }

        public override string NameType()
        {
            // A model-specific short name is used only for objects tagged as a station that have a
            // non-blank device model; otherwise the base type name is used.
            if (Object.CheckTag(TagID.DECC_TYPE_STATION))
            {
                string modelDevice = Object.Get<string>(PropertyType.DEV_MODELDEV, string.Empty);

                if (!string.IsNullOrWhiteSpace(modelDevice))
                {
                    // The dictionary lookup may yield a blank name, in which case the code falls
                    // through to the base name.
                    modelDevice = Melnoro.Dictionary.ExtensionMain.GetShortNameDevice(modelDevice);

                    if (!string.IsNullOrWhiteSpace(modelDevice))
                    {
                        return modelDevice;
                    }
                }
            }

            return base.NameType();
        }

        public override string DescriptionType()
        {
            if (Object.CheckTag(TagID.DECC_TYPE_STATION))
            {
                // A missing model is passed as an empty string, and a blank result falls back to
                // the type name.
                string description = Melnoro.Dictionary.ExtensionMain.GetLongNameDevice(Object.Get<string>(PropertyType.DEV_MODELDEV, string.Empty));

                if (!string.IsNullOrWhiteSpace(description))
                {
                    return description;
                }
            }

            // NameType may itself fall back to the base name, so the description is never left
            // empty on account of the station branch.
            return NameType();
        }
        /// <summary>
        /// Возвращает версию констант счетчика с точкой слева и справа для упращения поиска, доступ к Parameter
        /// </summary>
        public Parameter TemplateCsvParam
        {
            get
            {
                return GetParameter(PropertyType.TemplateCsv);
            }
        }

        public Parameter LoadedTemplateCsvParam
        {
            get
            {
                return GetParameter(PropertyType.LoadedTemplateCsv);
            }
        }

        /// <summary>
        /// Устанавливает и возвращает адрес устройства на объекте связи
        /// </summary>
        public string DeviceAddress
        {
            get
            {
                return _properties.DeviceAddressParameter.Get<string>();
            }

            set
            {
                _properties.DeviceAddressParameter.Set(value);

                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Устанавливает и возвращает адрес (AFN) для отправки и приема сообщений с устройства на объекте связи
        /// </summary>
        public int LogicalDeviceAddress
        {
            get
            {
                // Falls back to 1 when the parameter holds no value.
                return _properties.LogicalDeviceAddressParameter.Get(1);
            }

            set
            {
                _properties.LogicalDeviceAddressParameter.Set(value);

                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Возвращает штриход-код счетчика без дат
        /// </summary>
        public string SerialNumber
        {
            get
            {
                // A null serial number is reported as an empty string, so callers never receive
                // null.
                return _properties.SerialNumberParameter.Get<string>() ?? string.Empty;
            }

            set
            {
                _properties.SerialNumberParameter.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        /// <summary>
        /// Возвращает и устанавливает коэффициент напрядения
        /// </summary>
        public double KoefficientU
        {
            set
            { 
                _properties.KU_IEDParameter.Set(value);
                SetPropertiesChangedEvent();
            }

            get
            {
                return _properties.KU_IEDParameter.Get(1.0);
            }
        }

        /// <summary>
        /// Возвращает и устанавливает коэффициент тока
        /// </summary>
        public double KoefficientI
        {
            set
            {
                _properties.KI_IEDParameter.Set(value);
                SetPropertiesChangedEvent();
            }

            get
            {
                return _properties.KI_IEDParameter.Get(1.0);
            }
        }

        /// <summary>
        /// Возвращает и устанавливает коэффициент напрядения, который хранится в БД
        /// </summary>
        public double KU_CFG
        {
            set
            {
                uint denominator;

                // The coefficient is stored as an integer numerator/denominator pair; see
                // TrimKoefficient. For example, 0.25 is stored as 25 over 100.
                _properties.KU_NumeratorParameter.Set(TrimKoefficient(value, out denominator));
                _properties.KU_DenominatorParameter.Set(denominator);
                SetPropertiesChangedEvent();
            }

            get
            {
                // Dividing the stored pair rebuilds the coefficient, for example 25 / 100 = 0.25.
                // When either part is unset it defaults to 1.0, so an unconfigured meter reads 1.
                return _properties.KU_NumeratorParameter.Get(1.0) / _properties.KU_DenominatorParameter.Get(1.0);
            }
        }

        /// <summary>
        /// Возвращает и устанавливает коэффициент тока, который хранится в БД
        /// </summary>
        public double KI_CFG
        {
            set
            {
                uint denominator;

                _properties.KI_NumeratorParameter.Set(TrimKoefficient(value, out denominator));
                _properties.KI_DenominatorParameter.Set(denominator);

                SetPropertiesChangedEvent();
            }

            get
            {
                return _properties.KI_NumeratorParameter.Get(1.0) / _properties.KI_DenominatorParameter.Get(1.0);
            }
        }

        /// <summary>
        /// Возвращает строку с версией ПО счетчика
        /// </summary>
        public string VersionPO
        {
            set
            {
                _properties.VersionPOParameter.Set(value);
                SetPropertiesChangedEvent();
            }

            get
            {
                return _properties.VersionPOParameter.Get<string>();
            }
        }

        /// <summary>
        /// Возвращает и записывает пароль в модель
        /// </summary>
        public string Password
        {
            set
            {
                _properties.PasswordParameter.Set(value);
                SetPropertiesChangedEvent();
            }

            get
            {
                // An unset password reads as "000000".
                return _properties.PasswordParameter.Get("000000");
            }
        }

        public string PasswordHex
        {
            get
            {
                // In hex mode the stored password is already the hex text, so it is returned as
                // stored.
                if (AsHexPass)
                {
                    return Password;
                }

                // Converts each character to its byte in code page 1251, the same code page the
                // setter uses to decode.
                Byte[] pass_array = Encoding.GetEncoding(1251).GetBytes(Password);

                int[] pass_ascii = new int[pass_array.Length];

                for (int i = 0; i < pass_array.Length; i++)
                {
                    pass_ascii[i] = pass_array[i];
                }

                string hex_pass = string.Empty;

                foreach (int pass in pass_ascii)
                {
                    // Each byte becomes two upper-case hex digits followed by a dash. For example,
                    // "12" gives bytes 0x31 and 0x32, which produce "31-32-".
                    hex_pass += pass.ToString("X2") + "-";
                }

                // Removes the trailing dash, so "31-32-" becomes "31-32". An empty password gives
                // an empty string.
                return hex_pass.TrimEnd('-');
            }

            set
            {
                if(_properties.PasswordParameter == null)
                {
                    return;
                }

                // The definition's maximum length caps the result in both modes.
                int max_length = _properties.PasswordParameter.Definition.MaxLength();

                if (AsHexPass)
                {
                    // In hex mode the text is stored directly, cut to the maximum length.
                    Password = value.Length > max_length ? value.Substring(0, max_length) : value;

                    return;
                }

                // Expects dash-separated hex bytes, as produced by the getter. An empty string
                // splits into one empty item, which byte.Parse rejects with a FormatException.
                string[] pass_hex = value.Split('-');
                List<byte> res = new List<byte>();

                int i = 0;

                foreach (string c in pass_hex)
                {
                    // An item that is not a hex number throws FormatException, and a value above
                    // FF throws OverflowException, so nothing is stored in either case.
                    res.Add(byte.Parse(c, System.Globalization.NumberStyles.HexNumber));

                    i++;

                    // Stops after 10 bytes or after the maximum length, whichever comes first, so
                    // longer input is cut rather than rejected.
                    if (i >= 10 || i >= max_length)
                    {
                        break;
                    }
                }

                // Decoding with the same code page as the getter makes a round trip give back the
                // original password.
                Password = Encoding.GetEncoding(1251).GetString(res.ToArray());
            }
        }

        public bool AsHexPass
        {
            get
            {
                // Hex mode is chosen either by the template text or by a tag on the password's
                // source property; either one is enough.
                return TemplateCsv.IsHexPassword()
                    || (_properties.PasswordParameter != null && _properties.PasswordParameter.SourceProperty.CheckTag(TagID.DECC_PASSW_HEX_PARAM));
            }
        }

        public IU_SOEV CorrectTime
        {
            set
            {
                _properties.CorrectTimeParameter.Set(value);
                SetPropertiesChangedEvent();
            }

            get
            {
                // An unset value reads as -1 cast to IU_SOEV, which the time-correction selectors
                // treat as "not NoCorrect".
                return _properties.CorrectTimeParameter.Get((IU_SOEV)(-1));
            }
        }

        public int IoaSize
        {
            set
            {
                // Unlike most setters in this class, this one does not raise PropertiesChanged.
                _properties.IECObjAddrSizeParameter.Set(value);
            }

            get
            {
                // Defaults to an object address size of 2 when unset.
                return _properties.IECObjAddrSizeParameter.Get(2);
            }
        }

        public bool LogTelemechanics
        {
            set
            {
                // The flag is stored as an integer via ToInt, while the getter reads it back as a
                // bool. This setter also does not raise PropertiesChanged.
                _properties.LogTelemechanicsParameter.Set(value.ToInt());
            }

            get
            {
                return _properties.LogTelemechanicsParameter.Get(false);
            }
        }

        public TypeStation TypeStation
        {
            get
            {
                // A meter with a CEE but no IED is always reported as ASCUE, whatever is stored.
                if (SupportAccounting && !SupportIU)
                {
                    return TypeStation.ASCUE;
                }

                // Reading the property can write to it: a stored ASCUE is replaced by ASDU when
                // accounting is not enabled for the controller.
                if (_properties.TypeStationParameter.Get((TypeStation)(-1)) == TypeStation.ASCUE && !ExtensionsModel.AccountingForKPEnabled(Controller))
                {
                    _properties.TypeStationParameter.Set(TypeStation.ASDU);
                }

                if (_properties.TypeStationParameter == null && SupportIU && !SupportAccounting)
                {
                    return TypeStation.ASDU;
                }

                // -1 marks an unset station type. UseTelemechanicsIU treats that case separately.
                return _properties.TypeStationParameter.Get((TypeStation)(-1));
            }

            set
            {
                _properties.TypeStationParameter.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public IU_States States {
            get
            {
                return _properties.StateMaskParameter.Get(IU_States.STATE_NO_ERRORS);
            }

            private set
            {
                _properties.StateMaskParameter.Set(value);
            }
        }

        public IU_Capabilities Capabilities {
            get
            {
                return Object.Get<IU_Capabilities>(PropertyType.DECC_IED_CAPABILITIES, IU_Capabilities.None);
            }

            set
            {
                Object.Set(PropertyType.DECC_IED_CAPABILITIES, value);

                // The order matters: detach from the old TypeStation property first, because
                // UpdateObjects may create new properties and blocks, then attach to the current
                // one.
                Unsubscribe();
                UpdateObjects();
                Subscribe();
            }
        }

        public ProtocolMeter TypeProtocol
        {
            get
            {
                return _properties.TypeProtocolParameter.Get(ProtocolMeter.ProtocolNONE);
            }
        }

        public bool IsCurrentState(IU_States state)
        {
            return States.HasFlag(state);
        }

        public void SetState(bool clearOrSet, IU_States state)
        {
            // Works on a copy of the mask and writes it back once, so the state parameter is set a
            // single time.
            IU_States newstate = States;

            if (clearOrSet)
            {
                // Setting ORs in all the given bits.
                newstate |= state;
            }
            else if ((newstate & state) == state)
            {
                // Clearing happens only when every bit of the mask is present. For example,
                // clearing 0b0010 from 0b0110 gives 0b0100, but clearing 0b1010 from 0b0110 leaves
                // it unchanged.
                newstate ^= state;
            }

            States = newstate;
        }

        public bool IsSupportCapability(IU_Capabilities flag)
        {
            return Capabilities.HasFlag(flag);
        }

        public bool IsKPR()
        {
            // Without an IED there is no block type, so the meter is never treated as KPR.
            if (IED == null)
            {
                return false;
            }

            TypeIU typeIU = IED.TypeBMRZ;

            // Only these two TypeIU values count as KPR, and InputOutputs filters children
            // differently for them.
            return (typeIU == TypeIU.DefaultValueForCCtype_ICCC4) || (typeIU == TypeIU.DefaultValueForCCtype_ICCC8plus);
        }

        public bool SupportAccounting
        {
            get
            {
                // Support is defined purely by whether UpdateObjects created the block.
                // UpdateObjects never clears it again.
                return CEE != null;
            }
        }

        public bool SupportIU
        {
            get
            {
                return IED != null;
            }
        }

        /// <summary>
        /// Проверяет, является ли устройство точкой учета системы КУЭ
        /// </summary>
        public bool IsMeterFromGroupCEE()
        {
            var res = false;

            if (Object != null && Object.Definition != null && Object.Definition.IncomingRelations != null)
            {
                // True when any incoming relation starts from an accounting-group object; null
                // definitions or relations give false.
                res = Object.Definition.IncomingRelations.Any(incRel => incRel.FirstObject.Is(ObjectConsts.ACCOUNTING_GROUP));
            }

            return res;
        }

        private void CheckTaskType()
        {
            // The value is recomputed on every read, so stale state is corrected lazily rather
            // than only when the station type changes.
            bool currentSelectedTaskAccounting = SelectTaskAccounting();

            if (currentSelectedTaskAccounting != _lastTaskIsAccounting)
            {
                LastTaskIsAccounting = currentSelectedTaskAccounting;
            }
        }

        /// <summary>
        /// Возвращает и записывает состояние типа опроса тасками для КП
        /// </summary>
        public bool LastTaskIsAccounting
        {
            get
            {
                // Each read re-evaluates the selection and may raise ChangedTypeTask as a side
                // effect.
                CheckTaskType();

                return _lastTaskIsAccounting;
            }

            private set
            {
                // The guard ensures events fire only on a real change.
                if (value == _lastTaskIsAccounting)
                {
                    return;
                }

                _lastTaskIsAccounting = value;
                // ChangedTypeTask fires before the PropertyChanged notification.
                SetTypeTaskChangedEvent();
                RaisePropertyChanged(nameof(LastTaskIsAccounting));
            }
        }

        public bool SelectTaskAccounting()
        {
            // The accounting task is selected when there is no IED, or when a CEE exists and the
            // station type is ASCUE.
            return (IED == null) || ((CEE != null) && (TypeStation == TypeStation.ASCUE));
        }

        public bool UseTelemechanicsCEE()
        {
            var isMeterFromGroupCEE = IsMeterFromGroupCEE();

            // Taken together, the three checks give: CEE present, UseTelemechanics on, and either
            // no IED, station type ASCUE, or membership in an accounting group. Group membership
            // without UseTelemechanics still ends in false at the last line.
            if ((CEE == null) || (!UseTelemechanics && !isMeterFromGroupCEE))
            {
                return false;
            }

            // A meter with only a CEE that is outside any group uses CEE telemechanics, because
            // UseTelemechanics was already confirmed above.
            if ((IED == null) && !isMeterFromGroupCEE)
            {
                return true;
            }

            return ((TypeStation == TypeStation.ASCUE) && UseTelemechanics) || ((isMeterFromGroupCEE) && UseTelemechanics);
        }

        public bool UseTelemechanicsIU(bool howCEEExtensionData = false)
        {
            var isMeterFromGroupCEE = IsMeterFromGroupCEE();

            // IED telemechanics needs both an IED and the UseTelemechanics flag.
            if ((IED == null) || !UseTelemechanics)
            {
                return false;
            }

            // Without a CEE the IED handles telemechanics alone. With the flag set, the IED also
            // takes it whenever CEE telemechanics is active.
            if ((CEE == null) || (howCEEExtensionData && UseTelemechanicsCEE()))
            {
                return true;
            }

            // Otherwise the choice follows the station type: ASDU, or an unset (-1) type on a
            // meter outside accounting groups.
            return (TypeStation == TypeStation.ASDU) || (TypeStation == (TypeStation)(-1) && SupportIU && !isMeterFromGroupCEE);
        }

        public bool UseAnyTask()
        {
            // Despite the name, this is true only when both the IED and the accounting tasks are
            // in use.
            return UseTaskIU() && UseTaskAccounting();
        }

        public bool UseTaskIU(bool howCEEExtensionData = false)
        {
            if (IED == null)
            {
                return false;
            }

            // Without the extension flag, or when CEE telemechanics is off, the IED task depends
            // only on IED telemechanics.
            if (!howCEEExtensionData || !UseTelemechanicsCEE())
            {
                return UseTelemechanicsIU();
            }

            // This is reached only with CEE telemechanics on. UseTelemechanicsIU(true) then takes
            // its early true path, so the result is true.
            return UseAccounting || UseTelemechanicsIU(howCEEExtensionData);
        }

        public bool UseTaskAccounting()
        {
            if (CEE == null)
            {
                return false;
            }

            // The accounting task runs when a CEE exists and either accounting or CEE
            // telemechanics is enabled.
            return UseAccounting || UseTelemechanicsCEE();
        }

        public bool UseAccounting
        {
            get
            {
                return _properties.UseAccountingParameter.Get(false);
            }

            set
            {
                _properties.UseAccountingParameter.Set(value);
                SetPropertiesChangedEvent();
            }
        }

        public override short Devnum
        {
            get
            {
                // The IED identifier takes priority over the CEE one; the cast to short keeps only
                // the low 16 bits.
                if (SupportIU)
                {
                    return (short)IED.ID_IED;
                }

                if (SupportAccounting)
                {
                    return (short)CEE.ID_CEE;
                }

                // -1 means the meter has neither block.
                return -1;
            }
        }

        public int AddressTIT
        {
            get
            {
                // The address getters here return -1 when the parameter is unset.
                return _properties.AddressTITParameter.Get(-1);
            }
        }

        public int AddressTU
        {
            get
            {
                return _properties.AddressTUParameter.Get(-1);
            }
        }

        public int AddressTS
        {
            get
            {
                return _properties.AddressTSParameter.Get(-1);
            }
        }

        public override void InitAddress(IPropertyBase property)
        {
            // Only the TS and TU addresses are reset, to unsigned 0; any other property is left as
            // it is.
            if (property == _properties.AddressTS || property == _properties.AddressTU)
            {
                property.Set(0U);
            }
        }

        public override void InitAddress(Parameter parameter)
        {
            // This is the same rule as the property overload, applied to the parameter wrappers.
            if (parameter == _properties.AddressTSParameter || parameter == _properties.AddressTUParameter)
            {
                parameter.Set(0U);
            }
        }

        public override IEnumerable<T> InputOutputs<T>()
        {
            // KPR meters filter their children by whether the accounting task is in use.
            if(IsKPR())
            {
                if (!UseTaskAccounting())
                {
                    // Without the accounting task, every child is kept except IuIODefCommon
                    // objects whose module is CSF.
                    return Children.Where(o => !(o is IuIODefCommon) || ((IuIODefCommon)o).Toi.Module != ObjId.EModule.CSF).OfType<T>();
                }

                // With the accounting task, only InputOutput children that have an accounting pin
                // number (zero or more) are kept.
                return Children.Where(o => o is InputOutput && ((InputOutput)o).PinnumUchet >= 0).OfType<T>();
            }
            
            // This mirrors SelectTaskAccounting: accounting-only meters expose just the inputs and
            // outputs that have an accounting pin.
            if (IED == null || ((CEE != null) && (TypeStation == TypeStation.ASCUE)))
            {
                return Children.Where(o => (o is InputOutput) && ((InputOutput)o).PinnumUchet >= 0).OfType<T>();
            }

            // Otherwise all children of the requested type are returned unfiltered.
            return Children.OfType<T>();
        }

        /// <summary>
        /// Метод выбирает из свойства коррекции времени установленное значение для для ИУ
        /// </summary>
        /// <returns></returns>
        public IU_SOEV GetCorrectTimeForIU()
        {
            // When both tasks run and CEE telemechanics is off, the IED gets only event-correction
            // modes; every other stored value becomes NoCorrect.
            if (UseTaskAccounting() && UseTaskIU() && !UseTelemechanicsCEE())
            {
                var correcTimeEvents = CorrectTime;

                if (correcTimeEvents == IU_SOEV.CorrectEvents || correcTimeEvents == IU_SOEV.FirstEventCorrect)
                {
                    return CorrectTime;
                }

                return IU_SOEV.NoCorrect;
            }

            // An IED-only setup receives the stored value unchanged, including an unset -1.
            if (UseTaskIU())
            {
                return CorrectTime;
            }

            return IU_SOEV.NoCorrect;
        }

        /// <summary>
        /// Метод выбирает из свойства коррекции времени установленное значение для для КУ
        /// </summary>
        /// <returns></returns>
        public IU_SOEV GetCorrectTimeForAccounting()
        {
            if (UseTaskAccounting() && UseTaskIU() && !UseTelemechanicsCEE())
            {
                // With both tasks sharing the meter, accounting keeps NoCorrectPlus only if that
                // is what is stored; anything else becomes NoCorrect.
                if (CorrectTime != IU_SOEV.NoCorrectPlus)
                {
                    return IU_SOEV.NoCorrect;
                }

                return IU_SOEV.NoCorrectPlus;
            }

            if (UseTaskAccounting())
            {
                // For accounting alone, any stored value other than NoCorrect, including an unset
                // -1, maps to NoCorrectPlus.
                if (CorrectTime != IU_SOEV.NoCorrect)
                {
                    return IU_SOEV.NoCorrectPlus;
                }

                return IU_SOEV.NoCorrect;
            }

            return IU_SOEV.NoCorrect;
        }

        protected internal short DevnumIU()
        {
            // Missing blocks yield -1, the same convention as Devnum.
            return (short)(IED?.ID_IED ?? -1);
        }

        protected internal short DevnumCEE()
        {
            return (short)(CEE?.ID_CEE ?? -1);
        }

        /// <summary>
        /// Метод разбирает на вещественную и дробную части полученный аргумент и сохраняет в целом виде результат
        /// </summary>
        /// <param name="koef">Значение</param>
        /// <param name="denominator">Знаменатель</param>
        /// <returns>Числитель</returns>
        private uint TrimKoefficient(double koef, out uint denominator)
        {
            // Splits the value into its integer part and its fraction, with the fraction rounded
            // to 5 decimals. For 0.25 the integer part is 0 and the fraction is 0.25.
            double trunkKoef = Math.Truncate(koef);
            double secondTrunk = Math.Round(Math.Abs(koef - trunkKoef), 5);

            // The invariant culture writes "0.25", and splitting on the separator gives "0" and
            // "25". The number of fraction digits sets the denominator.
            string[] res = secondTrunk.ToString(System.Globalization.CultureInfo.InvariantCulture).Split(new char[] { '.', ',' });

            if (res.Length >= 2)
            {
                // Two fraction digits give 10^2 = 100, so 0.25 becomes 25 over 100.
                denominator = (uint)Math.Pow(10, res[1].Length);
            }
            else
            {
                // A whole number such as 3 prints as "0" for its fraction, so the denominator
                // stays 1 and the numerator is 3.
                denominator = 1;
            }

            // This returns the whole part and the fraction times the denominator. For example, 1.5
            // returns 15.
            return (uint)Math.Round((trunkKoef + secondTrunk) * denominator);
        }

        private void Unsubscribe()
        {
            // The null-conditional check covers a meter without a station-type property, where
            // there is nothing to detach.
            if (_properties?.TypeStation != null)
            {
                _properties.TypeStation.Changed -= TypeStation_Changed;
            }
        }

        private void Subscribe()
        {
            if (_properties?.TypeStation != null)
            {
                // Attaching here keeps LastTaskIsAccounting current when the station type changes.
                _properties.TypeStation.Changed += TypeStation_Changed;
            }
        }

        private void UpdateObjects()
        {
            // Station-tagged objects that support accounting get an electricity-meter child if
            // they lack one.
            if (ExtensionsModel.SupportAccounting(this) && Object.CheckTag(TagID.DECC_TYPE_STATION))
            {
                if (Object.ChildOfType(ObjectConsts.ELECTRICITY_METER) == null)
                {
                    CreateObject(Object, (int)ObjectConsts.ELECTRICITY_METER);

                    // The properties wrapper is rebuilt after the child is created, before CEE and
                    // IED are built from it below.
                    _properties = new MeterProperties(this);
                }
            }

            // The null check means the CEE is built only once, even across repeated UpdateObjects
            // calls from the Capabilities setter.
            if (CEE == null && ExtensionsModel.SupportAccounting(this))
            {
                CEE = new Task.Electricity.Electricity(_properties);

                InitDefaultCEEMeasures();
            }

            // The IED is created at most once in the same way, from the current properties.
            if (IED == null && ExtensionsModel.SupportIU(this))
            {
                            IED = new IEDevice(this, _properties);

                InitDefaultIEDMeasures();
            }
        }

        private void InitDefaultIEDMeasures()
        {
            ExtensionsModel.SupportIU(this);
        }

        private void InitDefaultCEEMeasures()
        {
            ExtensionsModel.SupportAccounting(this);
        }

        private void TypeStation_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            // A station-type change can switch the selected task, so it is re-evaluated and
            // ChangedTypeTask may fire.
            CheckTaskType();
        }

        private void SetPropertiesChangedEvent()
        {
            // The event is raised only when there are subscribers.
            if (PropertiesChanged != null)
            {
                EventArgs.Empty.Raise(this, ref PropertiesChanged);
            }
        }

        private void SetTypeTaskChangedEvent()
        {
            // This is raised only from the LastTaskIsAccounting setter, and only when the value
            // actually changed.
            if (ChangedTypeTask != null)
            {
                EventArgs.Empty.Raise(this, ref ChangedTypeTask);
            }
        }
    }
}
