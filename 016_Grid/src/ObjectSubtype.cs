namespace Grid
{
    // Идентификаторы подтипов объектов
    public enum ObjectSubtype : int
    {
        /// <summary>
        /// AnySubtype and Autonumerate_OPCSync share the value -1, so the name read back for that
        /// value is not fixed.
        /// </summary>
        AnySubtype = -1,

        /// <summary>
        /// Автонумерация OPCSync
        /// </summary>
        Autonumerate_OPCSync = -1,

        /// <summary>
        /// Unique group subtype and the digit count subtypes 1 through 5.
        /// </summary>
        GRP_Unique = 0,
        Digits1 = 1,
        Digits2 = 2,
        Digits3 = 3,
        Digits4 = 4,
        Digits5 = 5,
        /// <summary>
        /// Subtypes for connections, controllers and devices. Modem and Device_Modem share the
        /// value 32.
        /// </summary>
        ControllerConnection = 8,
        DirectConnection = 9,
        Controller_USPD_01_00 = 10,
        Controller_OM_ARK = 11,
        Controller_OM_CP_2_01 = 21,
        Controller_OM_CP_2_02 = 22,
        Controller_OM_CP_2_03 = 23,
        Device_RadioWatch = 30,
        Device_OperatorPanel = 31,
        Modem = 32,
        Device_Modem = 32,
        Controller_RayUSPD = 39,
        Controller_KPR = 40,
        Controller_KPR_01M = 41,
        Controller_MP_02 = 42,
        Controller_MP_03 = 43,
        Controller_MP_04 = 44,
        /// <summary>
        /// Signal kinds TU, TS, Special and PKE.
        /// </summary>
        TU = 50,
        TS = 51,
        Special = 52,
        PKE = 53,

        /// <summary>
        /// Subblocks.
        /// </summary>
        Subbloks = 60,
        Subblok_API = 61,

        /// <summary>
        /// Module subtypes, with a gap between 71 and 81.
        /// </summary>
        Module_MP = 70,
        Module_USO = 71,
        Module_TS = 81,
        Module_TIT = 82,
        Module_TII = 83,
        Module_TU = 84,
        Module_TI = 85,
        Input_TS = 86,
        Module_TS3 = 87,
        Module_DTU = 88,
        State_TU = 89,
        /// <summary>
        /// Channel role and protocol subtypes 90 through 99.
        /// </summary>
        ChannelMain = 90,
        ChannelReserve = 91,
        ChannelExtra = 92,
        ChannelHDLC = 93,
        ChannelIEC101 = 94,
        ChannelIEC104 = 95,
        ChannelModbusRTU = 96,
        ChannelMI_120_1 = 97,
        ChannelMI_120_3 = 98,
        ChannelDLMS_TCP_HDLC = 99,
        /// <summary>
        /// From 100 on, each physical channel has two names for one value, such as ChannelCAN and
        /// CAN. Keep both names on the same number.
        /// </summary>
        ChannelCAN = 100,
        CAN = 100,
        ChannelRS232 = 200,
        RS232 = 200,
        ChannelOptoport = 300,
        Optoport = 300,
        ChannelRS485 = 400,
        RS485 = 400,
        ChannelEthernet = 500,
        Ethernet = 500,
        ChannelZigBee = 600,
        ZigBee = 600,
        ChannelMoxa = 700,
        Moxa = 700,
        ChannelI41 = 1041,
        I41 = 1041,

        /// <summary>
        /// Group subtypes of devices and servers.
        /// </summary>
        GRP_Controller = 2001,
        GRP_DeviceCEE = 2002,
        GRP_DeviceTeplo = 2003,
        GRP_DeviceIU = 2004,
        GRP_Server = 2005,
        GRP_Concentrator = 2006,
        /// <summary>
        /// LOG_Point (3012) is declared before GRP_LogicNode (3000), so the values do not follow
        /// declaration order.
        /// </summary>
        LOG_Point = 3012,
        GRP_LogicNode = 3000,
        /// <summary>
        /// NoNumber, GRP1_NoNumber and GRP_KPJournal all have the value 20000.
        /// </summary>
        NoNumber = 20000,
        GRP1_NoNumber = 20000,
        GRP_KPJournal = 20000,
        GRP_KPService = 20001,
        GRP_KPArchive = 20002,
        /// <summary>
        /// Template group and template subtypes.
        /// </summary>
        GRP_Template = 20099,
        GRP100_NoNumber = 20100,
        Template = 29999,
        /// <summary>
        /// The highest regular subtype.
        /// </summary>
        GRP_TSTII_USPD = 30000,
        #region Общее
        /// <summary>
        /// Upper bound, one above the highest subtype. Any new subtype must be placed below this
        /// value.
        /// </summary>
        MaxEnum = 30001,
        #endregion

    }
}
