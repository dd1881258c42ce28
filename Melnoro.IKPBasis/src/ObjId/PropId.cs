using Grid;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Коды свойств объектов устройства (счетчика ИУ/КУЭ) под именами контроллера; каждое имя - код Grid.PropertyType.
    /// </summary>
    public static class PropId
    {
        public const PropertyType TEMPLATE_PARAMETERS_IU = PropertyType.TemplateCsv;
        public const PropertyType TEMPLATE_PARAMETERS_IU_WAS_LOADED = PropertyType.LoadedTemplateCsv;
        public const PropertyType FileNameTemplate = PropertyType.TemplateXml_246;
        public const PropertyType STATE_MASK = PropertyType.StateMask;
        public const PropertyType LOG_TM = PropertyType.Telemechanics;
        public const PropertyType ADDRESS = PropertyType.DeviceAddress;
        public const PropertyType LOGICAL_DEVICE_ADDRESS = PropertyType.LogicalDeviceAddress;
        public const PropertyType PASSWORD = PropertyType.PASSWORD;
        public const PropertyType SERIAL_NUM = PropertyType.SerialNumber;
        public const PropertyType IIT_ADDR = PropertyType.StartAddressTIT;
        public const PropertyType IIS_ADDR = PropertyType.StartAddressTS;
        public const PropertyType IDC_ADDR = PropertyType.StartAddressTU;
        public const PropertyType CORRECT_TIME = PropertyType.DoCorrectTime;
        public const PropertyType TIME_SYNC_INTERVAL = PropertyType.TimeSyncPeriod;
        public const PropertyType OSC_LIST_INTERVAL = PropertyType.OscListInterval;
        public const PropertyType EVENT_POOL_INTERVAL = PropertyType.EventPollInterval;
        public const PropertyType TX_EXCHANGE_DELAY = PropertyType.DelayExchangeTX;
        public const PropertyType RX_EXCHANGE_DELAY = PropertyType.DelayExchangeRX;
        public const PropertyType READING_SEQUENCE_N = PropertyType.SequenceWords;
        public const PropertyType READING_SEQUENCE = PropertyType.SequenceBytes;
        public const PropertyType EXECUTION_IACTRL_COMMAND = PropertyType.SelectExecution;
        public const PropertyType USE_TRANSFERED_EVENTS = PropertyType.EventsTransfer;
        public const PropertyType OPTIONS = PropertyType.Options;
        public const PropertyType IEC_OBJ_ADDR_SIZE = PropertyType.IECObjAddrSize;
        public const PropertyType PROTOCOL_KOP = PropertyType.TypeProtocol;
        public const PropertyType SESSION_DURATION = PropertyType.SessionDuration;
        public const PropertyType KU_Numerator = PropertyType.KU_Numerator;
        public const PropertyType KI_Numerator = PropertyType.KI_Numerator;
        public const PropertyType KU_Denominator = PropertyType.KU_Denominator;
        public const PropertyType KI_Denominator = PropertyType.KI_Denominator;
        public const PropertyType KU_IED = PropertyType.KU_Delim;
        public const PropertyType KI_IED = PropertyType.KI_Delim;
        public const PropertyType VERSION_PROTOC = PropertyType.VersionPO;
        public const PropertyType TYPE_STATION = PropertyType.TypeStation;
        public const PropertyType ID_IED = PropertyType.ID_IED;
        public const PropertyType ID_CEE = PropertyType.ID_CEE;
        public const PropertyType FIX_NUMBERS = PropertyType.FixAddresses;
        public const PropertyType MODE_PASSWORD = PropertyType.ModePassword;
        public const PropertyType DETAILED_LOG_LEVEL = PropertyType.LogLevelAccounting;
        public const PropertyType USE_ACCOUNTING = PropertyType.UseAccounting;
        public const PropertyType I_FIXED_IMPLIED = PropertyType.FixedImplied;
        public const PropertyType IID_PERIOD = PropertyType.AuxQueryPeriod;
        public const PropertyType IIE_PERIOD = PropertyType.PeriodProfileTU;
        public const PropertyType KT_AS_TT = PropertyType.ModeKoeff;
        public const PropertyType LOG_LEVEL_EXCH = PropertyType.LogQuery;
        public const PropertyType POWER_PROFILE_1 = PropertyType.InquireProf1;
        public const PropertyType POWER_PROFILE_2 = PropertyType.InquireProf2;
        public const PropertyType INQUIRE_DAY_PROFILE = PropertyType.InquireDayProf;
        public const PropertyType INQUIRE_MONTH_PROFILE = PropertyType.InquireMonthProf;
        public const PropertyType INQUIRE_YEAR_PROFILE = PropertyType.InquireYearProf;
        public const PropertyType Profile2WriteArhiv = PropertyType.Profile2WriteArhiv;
        public const PropertyType TARIF_1 = PropertyType.InquireTariff1;
        public const PropertyType TARIF_2 = PropertyType.InquireTariff2;
        public const PropertyType TARIF_3 = PropertyType.InquireTariff3;
        public const PropertyType TARIF_4 = PropertyType.InquireTariff4;
        public const PropertyType ENERGY_REGISTER_1 = PropertyType.Energy1;
        public const PropertyType ENERGY_REGISTER_2 = PropertyType.Energy2;
        public const PropertyType ENERGY_REGISTER_3 = PropertyType.Energy3;
        public const PropertyType ENERGY_REGISTER_4 = PropertyType.Energy4;
        public const PropertyType ENERGY_REGISTER_SUPPORTED = PropertyType.MaskEnergy;
        public const PropertyType MASK = PropertyType.MaskChannels;
        public const PropertyType ENUMIO = PropertyType.EnumIO;
        public const PropertyType NUMIO = PropertyType.NumIO;
    }
}
