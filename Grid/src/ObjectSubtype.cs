/*
 * Assigns int codes to object subtypes: digit counts, controller and device models, module kinds,
 * channel kinds, group kinds, and a later block from 31000 upward. Many names share one value, and
 * converting such a value back to a name gives only one of them.
 */
namespace Grid
{
    // Идентификаторы подтипов объектов
    public enum ObjectSubtype : int
    {
        /// <summary>
        /// AnySubtype and Autonumerate_OPCSync both equal -1, so ToString or Enum.GetName on -1
        /// returns one name only, and code must compare values rather than names.
        /// </summary>
        AnySubtype = -1,

        /// <summary>
        /// Автонумерация OPCSync
        /// </summary>
        Autonumerate_OPCSync = -1,

        /// <summary>
        /// GRP_Unique is 0, the default of the enum, so an unassigned ObjectSubtype field or
        /// variable reads as GRP_Unique.
        /// </summary>
        GRP_Unique = 0,
        /// <summary>
        /// Each DigitsN value equals its own digit count; for example, Digits3 is 3.
        /// </summary>
        Digits1 = 1,
        Digits2 = 2,
        Digits3 = 3,
        Digits4 = 4,
        Digits5 = 5,
        ControllerConnection = 8,
        DirectConnection = 9,
        Controller_USPD_01_00 = 10,
        Controller_OM_ARK = 11,
        Controller_OM_CP_2_01 = 21,
        Controller_OM_CP_2_02 = 22,
        Controller_OM_CP_2_03 = 23,
        Device_RadioWatch = 30,
        Device_OperatorPanel = 31,
        /// <summary>
        /// Modem and Device_Modem are both 32 and match each other in any comparison.
        /// </summary>
        Modem = 32,
        Device_Modem = 32,
        Controller_RayUSPD = 39,
        Controller_KPR = 40,
        Controller_KPR_01M = 41,
        Controller_MP_02 = 42,
        Controller_MP_03 = 43,
        Controller_MP_04 = 44,
        TU = 50,
        TS = 51,
        Special = 52,
        PKE = 53,

        Subbloks = 60,
        Subblok_API = 61,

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
        /// Each channel kind has two names with one value, for example ChannelCAN and CAN are both
        /// 100. A switch may list only one name per value, since duplicate case labels do not
        /// compile.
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

        GRP_Controller = 2001,
        GRP_DeviceCEE = 2002,
        GRP_DeviceTeplo = 2003,
        GRP_DeviceIU = 2004,
        GRP_Server = 2005,
        GRP_Concentrator = 2006,
        LOG_Point = 3012,
        GRP_LogicNode = 3000,
        /// <summary>
        /// NoNumber, GRP1_NoNumber and GRP_KPJournal are all 20000 and cannot be told apart at run
        /// time.
        /// </summary>
        NoNumber = 20000,
        GRP1_NoNumber = 20000,
        GRP_KPJournal = 20000,
        GRP_KPService = 20001,
        GRP_KPArchive = 20002,
        GRP_Template = 20099,
        GRP100_NoNumber = 20100,
        Template = 29999,
        GRP_TSTII_USPD = 30000,
        #region Общее
        /// <summary>
        /// MaxEnum is one above GRP_TSTII_USPD but is not the largest member, because the block
        /// from 31000 upward lies above it.
        /// </summary>
        MaxEnum = 30001,
        #endregion


		/// <summary>
		/// Members the code uses that the list lacked. Their codes start at 31000, clear of the codes above,
		/// and are the ids the shipped dictionary (dictionary/MelnoroDic.sql) gives them.
		/// </summary>
		AgentControllerGate = 31000,
		AgentControllerHost = 31001,
		Any = 31002,
		ASDU_Module1 = 31003,
		ASF = 31004,
		ClockRadio = 31005,
		cmd_DTS = 31006,
		ControllerCP2 = 31007,
		ControllerCP2P = 31008,
		ControllerCP2ZU = 31009,
		ControllerKP = 31010,
		ControllerUSPD = 31011,
		ControlToReference = 31012,
		DC_CTS = 31013,
		DeviceIO_10_10_IU = 31014,
		DIS = 31015,
		DS_SUBTYPE = 31016,
		ECU850 = 31017,
		ECU860 = 31018,
		ECU880 = 31019,
		FRZA = 31020,
		/// <summary>
		/// The codes skip 31021 to 31023 here, and further gaps follow, for example 31027 and 31055
		/// to 31061. The block is therefore not contiguous, and stepping through it by increments
		/// reaches values with no name.
		/// </summary>
		INPUT_TIT = 31024,
		INPUT_TY = 31025,
		InputUSO = 31026,
		iu_input_dts = 31028,
		iu_output_dtu = 31029,
		KP400_12 = 31030,
		KP400_13 = 31031,
		KP_CP_IU = 31032,
		KP_CP_IU_MULTICEE = 31033,
		KP_CP_Simple = 31034,
		KPR = 31035,
		LINK_PD = 31037,
		LINK_TELE = 31038,
		LINK_TELE1 = 31039,
		MEAS_W = 31040,
		Measures = 31041,
		MeterAgent = 31042,
		Module_ITC004 = 31043,
		MODULE_RMS_TIT = 31044,
		MODULE_RMS_TS = 31045,
		MODULE_RMS_USO = 31046,
		MODULE_TM_TU = 31047,
		MP04 = 31048,
		MP04_PlusPlus = 31049,
		MP404 = 31050,
		OperatorPanel = 31051,
		OutputTU = 31052,
		PanelOperator = 31053,
		programStartRecording = 31054,
		ReadUSPD = 31062,
		SERVER = 31068,
		ServersiteAgent = 31069,
		StatusOfAutomation = 31070,
		SubtypeKP167M = 31078,
		SubtypeKP170M = 31079,
		SubtypeKP171M = 31080,
		task_logic = 31081,
		task_meter = 31082,
		teleControlM = 31083,
		teleSignalM = 31084,
		TII_SUBTYPE = 31085,
		TII_SUBTYPE_MP = 31086,
		TIT_SUBTYPE = 31087,
		TS_SUBTYPE = 31088,
		TU_SUBTYPE = 31089,
		USPD = 31090,
		VI_SUBTYPE = 31091,
		ZKTAnalog = 31092,
    }
}
