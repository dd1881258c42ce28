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


		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 40000, clear of the codes above,
		/// and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		AgentControllerGate = 40000,
		AgentControllerHost = 40001,
		Any = 40002,
		ASDU_Module1 = 40003,
		ASF = 40004,
		ClockRadio = 40005,
		cmd_DTS = 40006,
		ControllerCP2 = 40007,
		ControllerCP2P = 40008,
		ControllerCP2ZU = 40009,
		ControllerKP = 40010,
		ControllerUSPD = 40011,
		ControlToReference = 40012,
		DC_CTS = 40013,
		DeviceIO_10_10_IU = 40014,
		DIS = 40015,
		DS_SUBTYPE = 40016,
		ECU850 = 40017,
		ECU860 = 40018,
		ECU880 = 40019,
		FRZA = 40020,
		INPUT_DS = 40021,
		INPUT_DZ = 40022,
		INPUT_TII_2 = 40023,
		INPUT_TIT = 40024,
		INPUT_TY = 40025,
		InputUSO = 40026,
		InterfaceCAN = 40027,
		iu_input_dts = 40028,
		iu_output_dtu = 40029,
		KP400_12 = 40030,
		KP400_13 = 40031,
		KP_CP_IU = 40032,
		KP_CP_IU_MULTICEE = 40033,
		KP_CP_Simple = 40034,
		KPR = 40035,
		LANInterface = 40036,
		LINK_PD = 40037,
		LINK_TELE = 40038,
		LINK_TELE1 = 40039,
		MEAS_W = 40040,
		Measures = 40041,
		MeterAgent = 40042,
		Module_ITC004 = 40043,
		MODULE_RMS_TIT = 40044,
		MODULE_RMS_TS = 40045,
		MODULE_RMS_USO = 40046,
		MODULE_TM_TU = 40047,
		MP04 = 40048,
		MP04_PlusPlus = 40049,
		MP404 = 40050,
		OperatorPanel = 40051,
		OutputTU = 40052,
		PanelOperator = 40053,
		programStartRecording = 40054,
		ProtCheanel101Server = 40055,
		ProtCheanel104Server = 40056,
		ProtCheanelDLMS_TCP = 40057,
		ProtCheanelMIC5101 = 40058,
		ProtCheanelMICKolombus = 40059,
		ProtCheanelModbus = 40060,
		ProtCheanelOM = 40061,
		ReadUSPD = 40062,
		SB_TII2 = 40063,
		SB_TIT = 40064,
		SB_TS2 = 40065,
		SB_TS3 = 40066,
		SB_TU = 40067,
		SERVER = 40068,
		ServersiteAgent = 40069,
		StatusOfAutomation = 40070,
		SUBBLOC_RMS_KII = 40071,
		SUBBLOC_RMS_TIT = 40072,
		SUBBLOC_TM_TI = 40073,
		SUBBLOC_TM_TS = 40074,
		SUBBLOC_TM_TS3 = 40075,
		SUBBLOC_TM_TU = 40076,
		SubblockAnalog = 40077,
		SubtypeKP167M = 40078,
		SubtypeKP170M = 40079,
		SubtypeKP171M = 40080,
		task_logic = 40081,
		task_meter = 40082,
		teleControlM = 40083,
		teleSignalM = 40084,
		TII_SUBTYPE = 40085,
		TII_SUBTYPE_MP = 40086,
		TIT_SUBTYPE = 40087,
		TS_SUBTYPE = 40088,
		TU_SUBTYPE = 40089,
		USPD = 40090,
		VI_SUBTYPE = 40091,
		ZKTAnalog = 40092,
    }
}
