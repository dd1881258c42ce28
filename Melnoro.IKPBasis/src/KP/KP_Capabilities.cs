using System;

namespace Melnoro.IKPBasis.KP
{
    /// <summary> Функциональность программы </summary>
    [Flags]
    public enum KP_Capabilities : long
    {
        /// <summary> Нет функциональности </summary>
        None = 0,

        /// <summary> Start </summary>
        Start = 0x01,

        /// <summary> Поддерживает usprt_rdu_cfg_new_t (конфигурация COM-портов) </summary>
        NewRduCfg = 0x01,


        /// <summary>Модуль GSM</summary>
        ModuleGSM = 0x20,

        /// <summary>Модуль ADE</summary>
        ModuleADE = 0x40,
        //syscmn_sp_func_t
        /// <summary> Радиочасы и приоритет </summary>
        RADIO_CLOCK_AND_PRIORITY = 0x80,

        /// <summary> Адресная таблица </summary>
        ADDRESSING_TABLE = 0x0100,

        /// <summary> Upd_st </summary>
        UPD_ST = 0x0200,

        /// <summary> Json</summary>
        CONFIG_JSON = 0x0400,

        /// <summary> IEC2 </summary>
        TRANSFIL_IEC_V2 = 0x0800,

        /// <summary> OID2 </summary>
        OID_V2 = 0x1000,

        /// <summary> Журнал событий, команды телеуправления, архив ИВКЭ</summary>
        EVN_IVKE = 0x2000,

        /// <summary> Смещение часового пояса для файла архива, журнала событий, кадра архива (секунды)</summary>
        TIMEZONE_OFFSET = 0x4000,

        /// <summary> Поддержка горячего резервирования</summary>
        HOT_STANDBY = 0x08000,

        /// <summary> Поддержка команды изменения параметров NTP_Server, Mask_Interfaces и т.д.</summary>
        NET_CONF = 0x10000,

        /// <summary> Поддержка команды Установка времени</summary>
        SYS_TIME = 0x20000,

        /// <summary> Поддержка запроса параметров через файлы</summary>
        QUERY_VIA_FILE = 0x40000,

        /// <summary> Поддержка журнала ТУ</summary>
        JOURNAL_TU = 0x080000,

        /// <summary> Поддержка сервисных команд: reset_file, unmount_sd_card, erase_flash, set_fic_scale</summary>
        SERVICE_CMD = 0x100000,

        /// <summary> Поддержка запроса текущего и последнего запросов измерений ИУ</summary>
        QUERY_IZM = 0x200000,

        /// <summary> Поддержка запроса отправленных данных</summary>
        QUERY_SENT_DATA = 0x400000,

        /// <summary> End </summary>
        End = 0x0400000 + 0x01,
        AccessAutomatFunctions = 2,
        AlgotitmList = 4,
        BoolInputs = 8,
        BoolOutputs = 16,
        BootIsFromRam = 8388608,
        CAP_SUPPORT_NEW_EVENT_GENERATOR = 16777216,
        CAP_UPDATE_WITH_CHECK = 33554432,
        CP_HasActivePowerSliceIntegrate = 67108864,
        CapSIM_GSM1 = 134217728,
        Cap_IEC101_FORMALARMEVENTS = 268435456,
        ConfigCommon = 536870912,
        DeviceParametrs = 1073741824,
        DownloadPresetValuesSwitches = 2147483648,
        FunctionProgrammableLogic = 4294967296,
        KP_BIV_PRIORITY = 8589934592,
        MaintenanceBinary = 17179869184,
        MasterDevice = 34359738368,
        MemoryConfig = 68719476736,
        ProtocolIEC104 = 137438953472,
        ProtocolIEC607 = 274877906944,
        RadioWatch = 549755813888,
        Rms = 1099511627776,
        Scheme = 2199023255552,
        SecurityFunctions = 4398046511104,
        SettingHardwareInputs = 8796093022208,
        Siquenses = 17592186044416,
        SupportCRC = 35184372088832,
        TerminalCommandsSend = 70368744177664,
        TypeServiceForController = 140737488355328,
        WIRELESSSENSORS = 281474976710656,
        tkpCODECCheckBit = 562949953421312,
    }
}
