/*
 * Maps named cells of a device to integer addresses as one int enum with no logic of its own. Self
 * addresses lie below 10000 and are grouped by function. Each group is framed by *_begin and *_end
 * members, often with a *_range_end that reserves room for more entries than are named. Spec
 * addresses lie above 10000, and a final block starts at 16711680. Many members share a value,
 * such as a block's begin and its first cell, or one block's end and the next block's begin, so
 * the bounds suit range checks but a value maps back to a name ambiguously. Every value is
 * explicit, so declaration order never changes an address.
 */
using System.Linq;

namespace Melnoro.Model.Iec870.KPR
{
    public enum IoaKpr
    {
        /// <summary>
        /// Unknown and ReadAddressOffset are both 0, which is also default(IoaKpr). Because the two
        /// names share one value, Enum.ToString on a zero value may return either name, so the name
        /// cannot tell them apart.
        /// </summary>
        Unknown = 0,

        // READ
        ReadAddressOffset = 0,

        // WRITE
        WriteAddressOffset = 10000,

        // TU
        TuOffset = 10000,


        #region SELF ADDRESS
        /// <summary>
        /// Five names (SelfAddress_begin, Acc_begin, AccEnergy_begin, AccCurrent_begin,
        /// AccEA_direct) carry the value 400. Apart from the zero-valued members, nothing below 400
        /// is named.
        /// </summary>
        SelfAddress_begin = 400,
        #region Account

        Acc_begin = 400,

        AccEnergy_begin = 400,

        AccCurrent_begin = 400,

        /// <summary>
        /// The four cells 400..403 are the first offsets of the first energy block, which starts at
        /// AccEnergy_begin.
        /// </summary>
        AccEA_direct = 400,
        AccEA_reverse = 401,
        AccER_direct = 402,
        AccER_reverse = 403,

        /// <summary>
        /// The energy bases are 68 apart: 400, 468, 536, 604, 672, 740, up to AccEnergy_end at 808.
        /// This gives six blocks of 68 cells. A cell at offset k of a block is base + k, so offset
        /// 3 of AccMonthBase is 539.
        /// </summary>
        AccDayBase = 468,
        AccMonthBase = 536,
        AccYearBase = 604,
        AccProfile1 = 672,
        AccProfile2 = 740,

        /// <summary>
        /// Equals AccIntervalBegin, so the energy span is half-open: 400 up to but not including
        /// 808.
        /// </summary>
        AccEnergy_end = 808,

        AccIntervalBegin = 808,
        AccIntervalEnd = 809,
        AccIntervalDataType = 810,

        AccAverPeriod1 = 811,
        AccAverPeriod2 = 812,

        AccAttribute = 813,

        /// <summary>
        /// 815..819 have no names, and Acc_end at 821 is one past AccTimeZone, so the Acc span runs
        /// from 400 to 820.
        /// </summary>
        AccProfKoef = 814,
        AccTimeZone = 820,

        Acc_end = 821,
        #endregion


        #region ОБЪ

        /// <summary>
        /// These three cells, 860..862, sit between Acc_end and TS_begin and belong to no begin/end
        /// pair.
        /// </summary>
        JournalTimeCorrect = 860,
        JournalEvent = 861,
        EventIVKE = 862,

        #endregion ОБЪ


        #region TC

        /// <summary>
        /// TCn is 899 + n, so TC8 is 907 and TS_end is one past it. TS_range_end reserves 32 cells
        /// (900..931), of which only the first eight are named.
        /// </summary>
        TS_begin = 900,

        TC1 = 900,
        TC2 = 901,
        TC3 = 902,
        TC4 = 903,
        TC5 = 904,
        TC6 = 905,
        TC7 = 906,
        TC8 = 907,

        TS_end = 908,

        /// <summary>
        /// Equals OBJ_OperU_TS, so the next group starts right at the end of the reserved span, and
        /// a half-open check against 932 leaves it out.
        /// </summary>
        TS_range_end = 932,

        #endregion TC


        #region TS
        OBJ_OperU_TS = 932,
        OBJ_Switch_TS = 933,

        /// <summary>
        /// 935..948 have no names. OBJ_TU_ERR at 949 is one below TU_begin. OBJ_SW_ON_TU at 982
        /// equals TU_range_end even though it is declared before the TU block.
        /// </summary>
        OBJ_OpCnt = 934,

        OBJ_TU_ERR = 949,

        OBJ_SW_ON_TU = 982,  
        OBJ_SW_OFF_TU = 983,  
        #endregion TS



        #region TY
        /// <summary>
        /// TU_end at 952 covers only the two outputs. TuOutputOnOff at 958 lies past it but inside
        /// the 32 reserved cells 950..981, so a check against TU_end misses it while a check
        /// against TU_range_end includes it.
        /// </summary>
        TU_begin = 950,

        TuOutput1 = 950,
        TuOutput2 = 951,

        TU_end = 952,

        TuOutputOnOff = 958,

        TU_range_end = 982,
        #endregion TY


        #region АИИС КУЭ

        /// <summary>
        /// The 39 cells 1000..1038 end at AuxParams_end, which is also MainUa. The six Main cells
        /// (1039..1044) follow at once, so a range up to AuxMainParams_end (1045) covers both sets.
        /// </summary>
        AuxParams_begin = 1000,

        Pa = 1000, Pb = 1001, Pc = 1002, Psum = 1003,
        Qa = 1004, Qb = 1005, Qc = 1006, Qsum = 1007,
        Sa = 1008, Sb = 1009, Sc = 1010, Ssum = 1011,
        Ua = 1012, Ub = 1013, Uc = 1014,
        Ia = 1015, Ib = 1016, Ic = 1017,

        F = 1018,

        CosFa = 1019, CosFb = 1020, CosFc = 1021, CosFsum = 1022,

        T = 1023,

        In = 1024,

        Uab = 1025, Ubc = 1026, Uca = 1027,

        I1 = 1028, I2 = 1029, I0 = 1030,
        U1 = 1031, U2 = 1032, U0 = 1033,

        AngleUaUb = 1034, AngleUaUc = 1035,
        AngleIaUa = 1036, AngleIaIb = 1037, AngleIaIc = 1038,

        AuxParams_end = 1039,

        MainUa = 1039,
        MainUb = 1040,
        MainUc = 1041,

        MainIa = 1042,
        MainIb = 1043,
        MainIc = 1044,

        AuxMainParams_end = 1045,


        /// <summary>
        /// Mirrors the cells from Pa to U0 shifted by 50: AvgPa is Pa 1000 + 50 = 1050, and AvgU0
        /// is U0 1033 + 50 = 1083. The angle cells 1034..1038 and the Main cells have no Avg
        /// counterpart, so Avg_end is 1084.
        /// </summary>
        Avg_begin = 1050,

        AvgPa = 1050, AvgPb = 1051, AvgPc = 1052, AvgPsum = 1053,
        AvgQa = 1054, AvgQb = 1055, AvgQc = 1056, AvgQsum = 1057,
        AvgSa = 1058, AvgSb = 1059, AvgSc = 1060, AvgSsum = 1061,
        AvgUa = 1062, AvgUb = 1063, AvgUc = 1064,
        AvgIa = 1065, AvgIb = 1066, AvgIc = 1067,

        AvgF = 1068,

        AvgCosFa = 1069, AvgCosFb = 1070, AvgCosFc = 1071, AvgCosFsum = 1072,

        AvgT = 1073,

        AvgIn = 1074,

        AvgUab = 1075, AvgUbc = 1076, AvgUca = 1077,

        AvgI1 = 1078, AvgI2 = 1079, AvgI0 = 1080,
        AvgU1 = 1081, AvgU2 = 1082, AvgU0 = 1083,

        Avg_end = 1084,

        #endregion АИИС КУЭ

        #region OBJ
        /// <summary>
        /// Two named cells, with StatusTU_range_end reserving 11 (1100..1110). The range end equals
        /// CorrTime_Event, so the event cells start right after the reserve.
        /// </summary>
        StatusTU_begin = 1100,

        StatusTu1 = 1100,
		StatusTu2 = 1101,

		StatusTU_end = 1102,

        StatusTU_range_end = 1111,


        CorrTime_Event = 1111,
        SyncTime_Event = 1112,
        ChannelTime_Event = 1113,
        #endregion OBJ

        #region TSx2
        /// <summary>
        /// Four named cells with 16 reserved (1200..1215). SetsTSx2 further down reserves 16 blocks
        /// of 10, the same count.
        /// </summary>
        TSx2_begin = 1200,

        TS1x2 = 1200,
        TS2x2 = 1201,
        TS3x2 = 1202,
        TS4x2 = 1203,

        TSx2_end = 1204,

        TSx2_range_end = 1216,
        #endregion TSx2

        #region GOOSE
        /// <summary>
        /// Only bounds are named: 1250 up to 1282 is 32 addresses with the end excluded, and
        /// 1282..1299 up to GooseInput_range_end has no names.
        /// </summary>
        GooseInput_begin = 1250,
        GooseInput_end = 1282,
        GooseInput_range_end = 1300,
        #endregion

        #region ПАС ПО
        /// <summary>
        /// Spaced by 5 (1300, 1305, 1310), with the cells between them unnamed.
        /// </summary>
        CorrectTimeValue = 1300,
        SOEV_NowTime = 1305,
        VerClientValue = 1310,
        #endregion ПАС ПО

        #region DLMS
        /// <summary>
        /// Dlms_begin equals DlmsLogicalName. Five cells, 1350..1354, with Dlms_end one past them.
        /// </summary>
        Dlms_begin = 1350,

        DlmsLogicalName = 1350,
        DlmsAssociation = 1351,
        DlmsFactoryNum = 1352,

        DlmsVerMetrologyStr = 1353,
        DlmsFirmwareVerStr = 1354,

        Dlms_end = 1355,
        #endregion DLMS


        #region НАСТРОЙКИ

        /// <summary>
        /// Equals Ki. The span up to BayParams_end (1506) covers the settings at 1400..1469, the
        /// unnamed 1470..1499 and the oscillogram event cells 1500..1505. Every address from 1400
        /// to 1469 has exactly one name in this block, even though declaration order differs from
        /// address order.
        /// </summary>
        BayParams_begin = 1400,


        #region I401
        /// <summary>
        /// These cells are not contiguous: Ki 1400, Ku 1401, then IpAddress 1423, KuPrimary 1428,
        /// KuSecondary 1429 and ConnectionScheme 1432. The gaps are filled by members declared
        /// further down.
        /// </summary>
        Ki = 1400,
        Ku = 1401,
        IpAddress = 1423,
        KuPrimary = 1428,
        KuSecondary = 1429,
        ConnectionScheme = 1432,
        #endregion I401

        AccConstant = 1402,
        AccConstantTestMode = 1403,
        AccPanelRange = 1404,

        TypeDevice = 1405,
        ManufacturerId = 1406,
        Modification = 1407,

        /// <summary>
        /// FactoryNumLo at 1408 and FactoryNumHi at 1425 are 17 apart, so one read of adjacent
        /// cells starting at 1408 does not reach both.
        /// </summary>
        FactoryNumLo = 1408,
        FactoryNumHi = 1425,

        FirmwareVersion = 1409,
        FirmwareDate = 1410,
        FirmwareBuild = 1411,

        SystemDate = 1412,
        FirmwareFunctions = 1413,

        TypeDeviceController = 1414,

        HardVer2 = 1415,
        HardVer3 = 1416,

        VerMetrology = 1417,
        VerDlms = 1418,
        VerIEC101 = 1419,
        VerIEC104 = 1420,

        AccStartTime = 1421,
        TsTuModuleState = 1422,
        /// <summary>
        /// Fills 1424, between IpAddress 1423 and FactoryNumHi 1425.
        /// </summary>
        TimeZoneMin = 1424,





        
       #region Часовой пояс для типов ваирантов 14,15 ( внутренний формат AUAUU, 3 регистра )
        #region Цифровые сигналы
       

        NominalU = 1426,
        NominalI = 1427,
        #endregion
        #region Состояние системы
        DiskFull = 1430,
        DiskFree = 1431,
        #endregion 

        #region MAC rep 2
        MacAddrHi = 1433,
        MacAddrLo = 1434,
        #endregion
        #region Контрольная сумма ПО
        /// <summary>
        /// Four consecutive cells, 1435..1438.
        /// </summary>
        MD5_0 = 1435,
        MD5_1 = 1436,
        MD5_2 = 1437,
        MD5_3 = 1438,
        #endregion
        #region Время включения
        TimeOn = 1439,
        #endregion
        #region Сведения о поверке
        VerificationDate = 1440,
        #endregion
        #region Состояния кольца Orion
        RingMaster = 1441,
        RingHardP1 = 1442,
        RingHardP2 = 1443,
        RingSoftP1 = 1444,
        RingSoftP2 = 1445,
        RingTimeoutP1 = 1446,
        RingTimeoutP2 = 1447,
        #endregion

        #region Состояния учета (ФПС, стат, пок, жур, ожив)
        #endregion

        #region Состояния ОЗУ, ЭНП, АЦП
        #endregion
        #region Состояния портов: подключен/отключен и IP
        /// <summary>
        /// ClientConnectedN is 1447 + N and ClientIPN is 1455 + N for N from 1 to 8. For example,
        /// ClientIP3 is 1458.
        /// </summary>
        ClientConnected1 = 1448,
        ClientConnected2 = 1449,
        ClientConnected3 = 1450,
        ClientConnected4 = 1451,
        ClientConnected5 = 1452,
        ClientConnected6 = 1453,
        ClientConnected7 = 1454,
        ClientConnected8 = 1455,

        ClientIP1 = 1456,
        ClientIP2 = 1457,
        ClientIP3 = 1458,
        ClientIP4 = 1459,
        ClientIP5 = 1460,
        ClientIP6 = 1461,
        ClientIP7 = 1462,
        ClientIP8 = 1463,
        #endregion
        #region Маски наличия уставок
        SetsExistenceMask = 1464,
        #endregion
        #region Состояния кольца Orion, дубль
        RingState = 1465,
        #endregion
        #region MAC-адреса дополнительных интерфейсов
        /// <summary>
        /// Each pair is Hi then Lo, and MacAddr_end (1470) is one past MacAddr3Lo. The first
        /// interface's pair sits apart at 1433/1434, outside this begin-less span.
        /// </summary>
        MacAddr2Hi = 1466,
        MacAddr2Lo = 1467,
        MacAddr3Hi = 1468,
        MacAddr3Lo = 1469,
        MacAddr_end = 1470,
        #endregion
        #endregion
        #region Осциллограф
        #region Параметры осциллограммы
        /// <summary>
        /// SMP and RMS alternate across 1500..1505, and BayParams_end is one past OscEventCauseRMS.
        /// </summary>
        OscEventSMP = 1500,
        OscEventRMS = 1501,
        OscEventSizeSMP = 1502,
        OscEventSizeRMS = 1503,
        OscEventCauseSMP = 1504,
        OscEventCauseRMS = 1505,
        #endregion
        #endregion Осциллограф

        BayParams_end = 1506,

        #endregion НАСТРОЙКИ


        #region Команды
        /// <summary>
        /// Equals TuSelectSMP. Commands_end (1627) is one past ChannelForSentDataIec. PkeQuery*
        /// (1550..1554) is declared before TuStart* (1520/1521), but addresses follow the values.
        /// 1512..1519, 1522..1549, 1555..1599 and 1607..1619 have no names.
        /// </summary>
        Commands_begin = 1510,

        TuSelectSMP = 1510,
        TuSelectRMS = 1511,

        PkeQueryStart = 1550,
        PkeQueryEnd   = 1551,
        PkeQueryMask  = 1552,
        PkeFileReady  = 1553,
        PkeEvNewDay   = 1554,

        TuStartSMP = 1520,
        TuStartRMS = 1521,

        /// <summary>
        /// Seven consecutive cells, 1600..1606.
        /// </summary>
        TuRebootKPR = 1600,
        TuClearEvents = 1601, 
        TuClearSets = 1602,
        TuClearJournals = 1603,
        TuClearJournalsTimeCorr = 1604,
        TuSettingsAck = 1605,


        TuActivateConfiguratorMode = 1606, // команда ТУ1606 - переводит в конфигурационный режим

        /// <summary>
        /// FastReadMask0..2 occupy 1620..1622, followed directly by 1623..1626.
        /// </summary>
        FastReadMask0 = 1620,
        FastReadMask1 = 1621,
        FastReadMask2 = 1622,
        ChannelStatsCmd = 1623,
        ChannelForInterrogation = 1624, //Resvd
        ServiceCommand = 1625,
        ChannelForSentDataIec = 1626, // Resvd

        Commands_end = 1627,
        #endregion Команды

        #region Параметры осциллографа

        /// <summary>
        /// SetsOsc1 spans 1700..1710. SetsOsc1_end, SetsOsc2_begin and SetsOscMaskParam all carry
        /// 1711, so the two half-open ranges touch without overlapping. SetsOsc2 ends at 1715.
        /// </summary>
        SetsOsc1_begin = 1700,
                                    // Параметры осциллографа
        SetsOscMaxDiskSizeKB = 1700,
        SetsOscFrequencyHz = 1701,
        SetsOscDurationMs = 1702,
        SetsOscPreTriggerDurationMs = 1703,
                                    // Параметры RMS осциллограммы
        SetsRmsDurationMs = 1704,
        SetsRmsPreTriggerDurationMs = 1705,

        SetsOscOverEthernet = 1706,   // ..._STATUS записан BOOL для привязки к параметрам 1437-1438 ОИУ
        SetsOscConvertToComtrade = 1707,  // только МП, КП не использует
        SetsOscValueBits = 1708,  // только МП, КП не использует
        SetsOscPowerOff = 1709,  // записан BOOL для привязки к параметрам 1431-1432 ОИУ
        SetsRmsPowerOff = 1710,  // записан BOOL для привязки к параметрам 1431-1432 ОИУ

        SetsOsc1_end = 1711,

        SetsOsc2_begin = 1711,
        SetsOscMaskParam = 1711, // маска параметров для осциллографа (записана только инфа про питание, КП не использует)
        SetsRmsMaskParam = 1712, // маска параметров для RMS осц. (записана только инфа про питание, КП не использует)
        SetsOscMaskGroupSend = 1713, // маск параметров в группу для осциллографа (отправляет)
        SetsOscMaskGroupReceive = 1714, // маск параметров в группу для осциллографа (получает)
        SetsOsc2_end = 1715,
        #endregion Уставки осциллографа


        #region БИС

        /// <summary>
        /// Only bounds are named. VirtualDio_end - VirtualDio_begin is 255, and whether 2055 itself
        /// belongs to the range depends on the check used.
        /// </summary>
        VirtualDio_begin = 1800,
        VirtualDio_end = 2055,

        #endregion БИС


        #region Уставки расчетных параметров

        /// <summary>
        /// There are 34 parameters, each 25 cells apart, in the order Ia, Ua, Ib, Ub, Ic, Uc, then
        /// the rest. 34 × 25 = 850, which is why SetsMeas_end is 2400 + 850 = 3250. The cells
        /// inside each 25-cell block have no names.
        /// </summary>
        SetsMeas_begin = 2400,
        SetsMeas_Ia = 2400,
        SetsMeas_Ua = 2425,
        SetsMeas_Ib = 2450,
        SetsMeas_Ub = 2475,
        SetsMeas_Ic = 2500,
        SetsMeas_Uc = 2525,
        SetsMeas_In = 2550,
        SetsMeas_Sa = 2575,
        SetsMeas_Sb = 2600,
        SetsMeas_Sc = 2625,
        SetsMeas_Pa = 2650,
        SetsMeas_Pb = 2675,
        SetsMeas_Pc = 2700,
        SetsMeas_Qa = 2725,
        SetsMeas_Qb = 2750,
        SetsMeas_Qc = 2775,
        SetsMeas_Uab = 2800,
        SetsMeas_Ubc = 2825,
        SetsMeas_Uca = 2850,
        /// <summary>
        /// Index 19 in the sequence, so 2400 + 19 × 25 = 2875.
        /// </summary>
        SetsMeas_F = 2875,
        SetsMeas_CosA = 2900,
        SetsMeas_CosB = 2925,
        SetsMeas_CosC = 2950,
        SetsMeas_P = 2975,
        SetsMeas_Q = 3000,
        SetsMeas_S = 3025,
        SetsMeas_T = 3050,
        SetsMeas_Cos = 3075,
        SetsMeas_I1 = 3100,
        SetsMeas_I2 = 3125,
        SetsMeas_I0 = 3150,
        SetsMeas_U1 = 3175,
        SetsMeas_U2 = 3200,
        SetsMeas_U0 = 3225,
        SetsMeas_end = 3250,
        #endregion Уставки расчетных параметров

        #region Уставки группы телесигналов
        #region I024
        /// <summary>
        /// Blocks of 10: TSn_Group is 3400 + (n-1) × 10 and TSn_Activity is Group + 2, so
        /// TS5_Activity is 3442. SetsTS_end covers eight blocks, while SetsTS_range_end reserves
        /// (3720 - 3400) / 10 = 32.
        /// </summary>
        SetsTS_begin = 3400,

        TS1_Group = 3400, TS1_Activity = 3402,
        TS2_Group = 3410, TS2_Activity = 3412,
        TS3_Group = 3420, TS3_Activity = 3422,
        TS4_Group = 3430, TS4_Activity = 3432,
        TS5_Group = 3440, TS5_Activity = 3442,
        TS6_Group = 3450, TS6_Activity = 3452,
        TS7_Group = 3460, TS7_Activity = 3462,
        TS8_Group = 3470, TS8_Activity = 3472,

        SetsTS_end = 3480,

        SetsTS_range_end = 3720,
        #endregion I024
        #endregion Уставки группы телесигналов

        #region Уставки группы телеуправлений
        #region I003
        /// <summary>
        /// Settings_begin, SetsTU_begin and TU1_Group all carry 3800, and no Settings_end exists.
        /// The blocks are 5 cells wide (TU2 at 3805), and the range end reserves (3960 - 3800) / 5
        /// = 32 blocks.
        /// </summary>
        Settings_begin = 3800,
        SetsTU_begin = 3800,

        TU1_Group = 3800,
        TU2_Group = 3805,

        SetsTU_end = 3810,

        SetsTU_range_end = 3960,
        #endregion I003
        #endregion Уставки группы телеуправлений


        #region ПАС мОИ
        #region I017

        // Историческая группа адресов
        HS_NumberMp = 3960, // рабочая

        /// <summary>
        /// HS_NumberMp (3960) equals SetsTU_range_end and lies one below HS_begin, so it falls
        /// outside HS_begin..HS_end. The named HS cells run from 3961 to 3978.
        /// </summary>
        HS_begin = 3961,

        // Цепочка
        HS_Enable = 3961,       // рабочая
        HS_EthIpMp1 = 3962,     // рабочая
        HS_EthIpMp2 = 3963,     // рабочая
        HS_FirstTcpPort = 3964, // рабочая
        HS_RsIpMp1 = 3965,      // рабочая
        HS_RsIpMp2 = 3966,      // рабочая
        Obsolet_HS_RsTcpPort = 3967, // рабочая
        HS_RsNum232 = 3968,     // рабочая
        HS_RsBaud = 3969,       // рабочая
        HS_ControlRoles = 3970, // рабочая
        HS_LinkIpMp1 = 3971,    // рабочая
        HS_LinkIpMp2 = 3972,    // рабочая
        HS_HopAddrIp1 = 3973,   // рабочая
        HS_HopAddrIp2 = 3974,   // рабочая
        HS_HopMaskIp1 = 3975,   // рабочая
        HS_HopMaskIp2 = 3976,   // рабочая
        HS_HopLanIp1 = 3977,    // рабочая
        HS_HopLanIp2 = 3978,    // рабочая

        HS_end = 3979,

        /// <summary>
        /// These values fall inside the UspdAddressing span (8232..9000), next to CommonStatus 8744
        /// and HotStandbyStatus 8746. A check against HS_begin/HS_end does not include them.
        /// </summary>
        RoleInHS = 8748,      // текущий статус режима 1-active, 2-standby
        ServiceMode = 8749,   // статус служебного режима 0 - рабочий, 1 - сервисный
        #endregion I017
        #endregion ПАС мОИ

        #region НАИМЕНОВАНИЯ И МНЕМОНИКИ
        #region I013

        // Группа адресов "Наименование БСК"
        BayName_begin = 4400,
        /// <summary>
        /// BayNameN is 4399 + N for N from 1 to 13, and BayName_end (4413) is one past BayName13.
        /// 4413..4428 have no names.
        /// </summary>
        BayName1 = 4400,
        BayName2 = 4401,
        BayName3 = 4402,
        BayName4 = 4403,
        BayName5 = 4404,
        BayName6 = 4405,
        BayName7 = 4406,
        BayName8 = 4407,
        BayName9 = 4408,
        BayName10 = 4409,
        BayName11 = 4410,
        BayName12 = 4411,
        BayName13 = 4412,
        BayName_end = 4413,

        /// <summary>
        /// Also named JsonConfig_BayName, so both names give the same value and only one may appear
        /// as a case label.
        /// </summary>
        StrNameMeteringPoint = 4429, // Наименование точки учета 0x00FF

        IEC101AddrSize = 4430, // один байт: число байт адреса объекта информации (протокол МЭК-870-5-101).
        FileNumberUpdate = 4431, // чтобы глянуть текущий номер файла журнала используется запись УПС Номер файла журнала (6048) -  выполнить срыв

        #endregion I013
        #endregion НАИМЕНОВАНИЯ И МНЕМОНИКИ

        #region Настройки шин (ModBUS, PSPA_Bit, POIU)
        #region I014

        // Группа адресов "Активность внешних шин связи"
        RayActivity = 4450,
        /// <summary>
        /// Eight consecutive cells, 4450..4457, including RayTranslate_interrogation outside the
        /// region. The group has no begin or end marker.
        /// </summary>
        RayInterrogation = 4451,
        RayBackground = 4452,
        RaySave_events = 4453,
        RayInterrogation_transit = 4454,
        RayBackground_transit = 4455,
        RaySave_events_transit = 4456,
        #endregion I014

        RayTranslate_interrogation = 4457,
         

        #endregion Настройки шин (ModBUS, PSPA_Bit, POIU)

        #region СЕТЬ
        #region I211
        /// <summary>
        /// One below IpParams_begin, so it lies outside the IpParams span.
        /// </summary>
        IecAddress = 4500, // Configure.Sets.General.IecAddress.Value

        IpParams_begin = 4501,

        IpAddressMethod = 4501,
        IpAddressRead = 4502,
        IpMask = 4503,
        IpGateway = 4504,
        Hostname1 = 4505,
        Hostname2 = 4506,
        Hostname3 = 4507,
        Hostname4 = 4508,
        Hostname5 = 4509,
        Hostname6 = 4510,
        EthernetMode = 4511,

        RingID = 4512,
        AliasEnable = 4513,
        AliasIpAddress = 4514,
        AliasIpMask = 4515,
        MulticastPeriod = 4516,
        RingSocketType = 4517,

        /// <summary>
        /// Also named JsonConfig_HostName (4518).
        /// </summary>
        StrIP_netname = 4518,

        IpAddressEth2 = 4519,   
        IpAddressEth3 = 4520,

        /// <summary>
        /// One past IpAddressEth3, so the span covers 4501..4520.
        /// </summary>
        IpParams_end = 4521,
        #endregion I211
        #endregion СЕТЬ

        #region КАНАЛЫ
        #region I232

        // Группа адресов "Канал 1-5"
        Channel1_5_begin = 4600,

        /// <summary>
        /// Channels 1..5 use 20-cell groups starting at 4600 + (N-1) × 20. Offsets within a group
        /// are TypeProtocol 0, InterfaceRS 1, InterfaceEth 4, IP1 5, Active 6, IP2 11, IP3 18 and
        /// IP4 19. For example, Channel3_IP2 is 4640 + 11 = 4651.
        /// </summary>
        Channel1_Group = 4600,
        Channel1_TypeProtocol = 4600,
        Channel1_InterfaceRS = 4601,
        /// <summary>
        /// Offset 2 is named only for channel 1. Offsets 3, 7..10 and 12..17 have no names in any
        /// group.
        /// </summary>
        Channel1_MaskAccess = 4602,
        Channel1_InterfaceEth = 4604,
        Channel1_IP1 = 4605,
        Channel1_Active = 4606,
        Channel1_IP2 = 4611,
        Channel1_IP3 = 4618,
        Channel1_IP4 = 4619,

        Channel2_Group = 4620,
        Channel2_TypeProtocol = 4620,
        Channel2_InterfaceRS = 4621,
        Channel2_InterfaceEth = 4624,
        Channel2_IP1 = 4625,
        Channel2_Active = 4626,
        Channel2_IP2 = 4631,
        Channel2_IP3 = 4638,
        Channel2_IP4 = 4639,

        Channel3_Group = 4640,
        Channel3_TypeProtocol = 4640,
        Channel3_InterfaceRS = 4641,
        Channel3_InterfaceEth = 4644,
        Channel3_IP1 = 4645,
        Channel3_Active = 4646,
        Channel3_IP2 = 4651,
        Channel3_IP3 = 4658,
        Channel3_IP4 = 4659,

        Channel4_Group = 4660,
        Channel4_TypeProtocol = 4660,
        Channel4_InterfaceRS = 4661,
        Channel4_InterfaceEth = 4664,
        Channel4_IP1 = 4665,
        Channel4_Active = 4666,
        Channel4_IP2 = 4671,
        Channel4_IP3 = 4678,
        Channel4_IP4 = 4679,

        Channel5_Group = 4680,
        Channel5_TypeProtocol = 4680,
        Channel5_InterfaceRS = 4681,
        Channel5_InterfaceEth = 4684,
        Channel5_IP1 = 4685,
        Channel5_Active = 4686,
        Channel5_IP2 = 4691,
        Channel5_IP3 = 4698,
        Channel5_IP4 = 4699,

        /// <summary>
        /// Also Uchet_LenProf. 4700..4719 holds Uchet_LenProf, Uchet_LenPokaz and the IP5 block
        /// before channel 6 starts at 4720.
        /// </summary>
        Channel1_5_end = 4700,
        #endregion I232

        #region I233
        /// <summary>
        /// ChannelN_IP5 is 4709 + N.
        /// </summary>
        Channel1_8_IP5_begin = 4710,

        Channel1_IP5 = 4710,
        Channel2_IP5 = 4711,
        Channel3_IP5 = 4712,
        Channel4_IP5 = 4713,
        Channel5_IP5 = 4714,
        Channel6_IP5 = 4715,
        Channel7_IP5 = 4716,
        Channel8_IP5 = 4717,

        /// <summary>
        /// This end equals Channel8_IP5 itself rather than one past it, so a check using it has to
        /// include the bound.
        /// </summary>
        Channel1_8_IP5_end = 4717,
        #endregion I233

        #region Группа адресов 'Канал 6-8' I235
        /// <summary>
        /// Same 20-cell layout as channels 1..5, based at 4720 + (N-6) × 20. For example,
        /// Channel7_IP2 is 4740 + 11 = 4751.
        /// </summary>
        Channel6_8_begin = 4720,

        Channel6_Group = 4720,
        Channel6_TypeProtocol = 4720,
        Channel6_InterfaceRS = 4721,
        Channel6_InterfaceEth = 4724,
        Channel6_IP1 = 4725,
        Channel6_Active = 4726,
        Channel6_IP2 = 4731,
        Channel6_IP3 = 4738,
        Channel6_IP4 = 4739,

        Channel7_Group = 4740,
        Channel7_TypeProtocol = 4740,
        Channel7_InterfaceRS = 4741,
        Channel7_InterfaceEth = 4744,
        Channel7_IP1 = 4745,
        Channel7_Active = 4746,
        Channel7_IP2 = 4751,
        Channel7_IP3 = 4758,
        Channel7_IP4 = 4759,

        Channel8_Group = 4760,
        Channel8_TypeProtocol = 4760,
        Channel8_InterfaceRS = 4761,
        Channel8_InterfaceEth = 4764,
        Channel8_IP1 = 4765,
        Channel8_Active = 4766,
        Channel8_IP2 = 4771,
        Channel8_IP3 = 4778,
        Channel8_IP4 = 4779,

        Channel6_8_end = 4780,
        #endregion Группа адресов 'Канал 6-8'


        /// <summary>
        /// Shares 4700 with Channel1_5_end, and Uchet_LenPokaz takes 4701, inside the gap before
        /// the IP5 block.
        /// </summary>
        Uchet_LenProf = 4700,
        Uchet_LenPokaz = 4701,

        #endregion КАНАЛЫ

        #region ПАС ПО
        #region I220

        // Группа адресов "Настройки"
        SOEV_begin = 4800,

        SOEV_Sets_begin = 4800,

        /// <summary>
        /// SOEV_begin, SOEV_Sets_begin and SOEV_AllowSyncTime all carry 4800, and no SOEV_end
        /// exists. The settings run from 4800 to 4866.
        /// </summary>
        SOEV_AllowSyncTime = 4800,
        SOEV_ChanSync = 4801,

        SOEV_TimeZone = 4802,
        SOEV_SummerTime = 4803,
        SOEV_SummerBias = 4804,

        /// <summary>
        /// The summer cells (4805..4808) and the winter cells (4809..4812) share the same month,
        /// week, day, hour order, offset by 4.
        /// </summary>
        SOEV_MonthOfSummer = 4805,
        SOEV_WeekOfSummer = 4806,
        SOEV_DayOfSummer = 4807,
        SOEV_HourOfSummer = 4808,

        SOEV_MonthOfWinter = 4809,
        SOEV_WeekOfWinter = 4810,
        SOEV_DayOfWinter = 4811,
        SOEV_HourOfWinter = 4812,

        SOEV_NTP_Enable = 4813,
        SOEV_NTP_IP_Server = 4814,
        SOEV_NTP_TCP_Port = 4815,
        SOEV_NTP_Interval = 4816,
        SOEV_NTP_Journal = 4817,
        SOEV_NTP_MinDelta = 4818,

        SOEV_WaitForTimeSync = 4819,

        /// <summary>
        /// The ten cells 4820..4829 are aliased by RadioWatchStart and RadioWatchEnd further down.
        /// </summary>
        SOEV_RC_Enable = 4820,
        SOEV_RC_DevName = 4821,
        SOEV_RC_BaudRate = 4822,
        SOEV_RC_Mode = 4823,
        SOEV_RC_Reserve = 4824,
        SOEV_RC_Accuracy = 4825,
        SOEV_RC_SameSequence = 4826,
        SOEV_RC_SyncPeriod = 4827,
        SOEV_RC_NoLinkPeriod = 4828,
        SOEV_RC_LinkTestPeriod = 4829,

        /// <summary>
        /// Only 4830 is named, and 4831..4843 have no names until 4844.
        /// </summary>
        Reserve_4830_4843 = 4830,

        SOEV_NTP_IP_Server2 = 4844,

        Reserve_4845_4849 = 4845,

        /// <summary>
        /// Fifteen consecutive cells, 4850..4864. SOEV_IEC_CHn_Priority is 4856 + n, so CH8 is
        /// 4864, the value PriorityTimeSynchronizationEnd reuses.
        /// </summary>
        SOEV_RC_Priority = 4850,
        SOEV_PTP_Priority = 4851,
        SOEV_NTP_Priority = 4852,
        SOEV_HotStandby_Priority = 4853,
        SOEV_Conf_Priority = 4854,
        SOEV_CAN_Priority = 4855,
        SOEV_Web_Priority = 4856,
        SOEV_IEC_CH1_Priority = 4857,
        SOEV_IEC_CH2_Priority = 4858,
        SOEV_IEC_CH3_Priority = 4859,
        SOEV_IEC_CH4_Priority = 4860,
        SOEV_IEC_CH5_Priority = 4861,
        SOEV_IEC_CH6_Priority = 4862,
        SOEV_IEC_CH7_Priority = 4863,
        SOEV_IEC_CH8_Priority = 4864,

        SOEV_SyncWaitLimit = 4865,
        SOEV_AlarmCorrTimeMs = 4866,

        /// <summary>
        /// One past SOEV_AlarmCorrTimeMs. 4867..4895 have no names.
        /// </summary>
        SOEV_Sets_end = 4867,
        #endregion I220

        #region I045

        /// <summary>
        /// Four cells, 4896..4899. SOEV_DLMS_end (4900) also carries CAN_Group_begin, CAN1_Group
        /// and CAN1_speed.
        /// </summary>
        SOEV_DLMS_begin = 4896,

        SOEV_LastSyncTime = 4896,
        SOEV_SummerZone = 4897,
        SOEV_WinterZone = 4898,
        SOEV_NTP_Iface = 4899,
        SOEV_DLMS_end = 4900,

        #endregion I045

        #region CAN

        CAN_Group_begin = 4900,

        /// <summary>
        /// CAN groups are 20 apart, with offsets speed 0, active 1, UsingMask 2, SendSyncCmdMask 3
        /// and id 4. For example, CAN2_id is 4920 + 4 = 4924. CAN_Group_end (4940) closes the
        /// second group's 20 cells.
        /// </summary>
        CAN1_Group = 4900,
        CAN1_speed = 4900,
        CAN1_active = 4901,
        CAN1_UsingMask = 4902,
        CAN1_SendSyncCmdMask = 4903,
        CAN1_id = 4904,

        CAN2_Group = 4920,
        CAN2_speed = 4920,
        CAN2_active = 4921,
        CAN2_UsingMask = 4922,
        CAN2_SendSyncCmdMask = 4923,
        CAN2_id = 4924,

        CAN_Group_end = 4940,
        #endregion CAN
        #endregion ПАС ПО


        #region SizeBase_JrnEv
        // Группа адресов "Размер журнала событий"
        SizeBase_JrnEv = 5000,
        #endregion SizeBase_JrnEv


        #region SizeBase_CEE

        // Группа адресов "Размер журнала показаний СЕЕ"
        SizeBase_JKV = 5001,

        #endregion SizeBase_CEE

        #region Длины очередей
        /// <summary>
        /// Equals Channel1_EventQueueHP_Size. ChannelN HP is 5002 + (N-1) × 2 and LP is the next
        /// cell, so Channel5 LP is 5011. Eight channels use 16 cells up to QueuesSize_end.
        /// </summary>
        QueuesSize_begin = 5002,

        Channel1_EventQueueHP_Size = 5002,
        Channel1_EventQueueLP_Size = 5003,
        Channel2_EventQueueHP_Size = 5004,
        Channel2_EventQueueLP_Size = 5005,
        
        Channel3_EventQueueHP_Size = 5006,
        Channel3_EventQueueLP_Size = 5007,
        Channel4_EventQueueHP_Size = 5008,
        Channel4_EventQueueLP_Size = 5009,
        Channel5_EventQueueHP_Size = 5010,
        Channel5_EventQueueLP_Size = 5011,
        Channel6_EventQueueHP_Size = 5012,
        Channel6_EventQueueLP_Size = 5013,
        
        Channel7_EventQueueHP_Size = 5014,
        Channel7_EventQueueLP_Size = 5015,
        Channel8_EventQueueHP_Size = 5016,
        Channel8_EventQueueLP_Size = 5017,

        QueuesSize_end = 5018,
        #endregion

        #region Включение/отключение очередей
        EnableQueues_begin = 5030,

        /// <summary>
        /// Uses the same layout as the sizes, shifted by 28: Channel1 HP size 5002 becomes 5030,
        /// and Channel8 LP size 5017 becomes 5045.
        /// </summary>
        Channel1_EventQueueHP_Active = 5030,
        Channel1_EventQueueLP_Active = 5031,
        Channel2_EventQueueHP_Active = 5032,
        Channel2_EventQueueLP_Active = 5033,

        Channel3_EventQueueHP_Active = 5034,
        Channel3_EventQueueLP_Active = 5035,
        Channel4_EventQueueHP_Active = 5036,
        Channel4_EventQueueLP_Active = 5037,
        Channel5_EventQueueHP_Active = 5038,
        Channel5_EventQueueLP_Active = 5039,
        Channel6_EventQueueHP_Active = 5040,
        Channel6_EventQueueLP_Active = 5041,

        Channel7_EventQueueHP_Active = 5042,
        Channel7_EventQueueLP_Active = 5043,
        Channel8_EventQueueHP_Active = 5044,
        Channel8_EventQueueLP_Active = 5045,

        EnableQueues_end = 5046,
        #endregion

        #region uart 485
        /// <summary>
        /// Ports 1..5 sit 10 apart from 5050, with BaudRate at offset 0, Parity 1, NBits 2 and
        /// StopBits 3. For example, RS485_4_NBits is 5080 + 2 = 5082. Offsets 4..9 have no names.
        /// </summary>
        RS485_begin = 5050,

        RS485_1_BaudRate = 5050,
		RS485_1_Parity = 5051,
		RS485_1_NBits = 5052,
		RS485_1_StopBits = 5053,

		RS485_2_BaudRate = 5060,
		RS485_2_Parity = 5061,
		RS485_2_NBits = 5062,
		RS485_2_StopBits = 5063,

		RS485_3_BaudRate = 5070,
		RS485_3_Parity = 5071,
		RS485_3_NBits = 5072,
		RS485_3_StopBits = 5073,

		RS485_4_BaudRate = 5080,
		RS485_4_Parity = 5081,
		RS485_4_NBits = 5082,
		RS485_4_StopBits = 5083,

		RS485_5_BaudRate = 5090,
		RS485_5_Parity = 5091,
		RS485_5_NBits = 5092,
		RS485_5_StopBits = 5093,

		/// <summary>
		/// Equals OBJM_begin and OBJM_En, which are declared further down.
		/// </summary>
		RS485_end = 5100,
        #endregion

        #region UART 485 part 2
        /// <summary>
        /// Ports 6..10 continue the 10-cell layout from 5210 (base 5210 + (N-6) × 10).
        /// RS485_Part2_end equals RS232_begin.
        /// </summary>
        RS485_Part2_begin = 5210,

        RS485_6_BaudRate = 5210,
        RS485_6_Parity = 5211,
        RS485_6_NBits = 5212,
        RS485_6_StopBits = 5213,

        RS485_7_BaudRate = 5220,
        RS485_7_Parity = 5221,
        RS485_7_NBits = 5222,
        RS485_7_StopBits = 5223,

        RS485_8_BaudRate = 5230,
        RS485_8_Parity = 5231,
        RS485_8_NBits = 5232,
        RS485_8_StopBits = 5233,

        RS485_9_BaudRate = 5240,
        RS485_9_Parity = 5241,
        RS485_9_NBits = 5242,
        RS485_9_StopBits = 5243,

        RS485_10_BaudRate = 5250,
        RS485_10_Parity = 5251,
        RS485_10_NBits = 5252,
        RS485_10_StopBits = 5253,


        RS485_Part2_end = 5260,
        #endregion UartUart 485 part 2

        #region uart 232
        /// <summary>
        /// Same four-field layout, 10 apart. There is no RS232_end member, and RS232_2_StopBits
        /// (5273) is the highest RS232 cell.
        /// </summary>
        RS232_begin = 5260,

        RS232_1_speed = 5260,
		RS232_1_parity = 5261,
		RS232_1_NBits = 5262,
		RS232_1_StopBits = 5263,

		RS232_2_speed = 5270,
		RS232_2_parity = 5271,
		RS232_2_NBits = 5272,
		RS232_2_StopBits = 5273,
        #endregion



        /// <summary>
        /// Declared after RS232, but its values 5100..5103 sit between RS485_end and 5120, with
        /// OBJM_end one past them.
        /// </summary>
        OBJM_begin = 5100,
        OBJM_En = 5100,
        OBJM_EnObjSwitch = 5101,
        OBJM_MaskParams0 = 5102,
        OBJM_MaskParams1 = 5103,
        OBJM_end = 5104,


        /// <summary>
        /// Ten consecutive cells, 5120..5129, reaching EventQueuesType_begin.
        /// </summary>
        DataThreadDisabled = 5120,
        MinimumDeviationEnabled = 5121,
        TmReservePowerModule = 5122,
        TmReservePowerInput = 5123,
        TmReservePowerInverse = 5124,
        TmOpenLidInput = 5125,
        TmOpenLidInverse = 5126,
        TmOpenDoorInput = 5127,
        TmOpenDoorInverse = 5128,
        Reserve_5129 = 5129,

        #region Приоретиезация очередей событий
        /// <summary>
        /// Equals EventQueuesType_Ch1Pr1. The span up to 5146 is 16 cells, of which only the first
        /// two are named.
        /// </summary>
        EventQueuesType_begin = 5130,

        // смотреть в файле Event_queue.c, ф-ции _SschUPS_Events_write(), Journal_priorityRegs_update(), _SschUPS_Events_write()
        EventQueuesType_Ch1Pr1 = 5130, // from 5130 to 5137, ранға 2       бит0 - вкл/выкл ВП (PriorityEnabled)
        EventQueuesType_Ch1Pr0 = 5131, // from 5130 to 5137, ранга 1       0-Нет  1-Да
                                       // from 5138 to 5145, ранга 2
                                       // from 5138 to 5145, ранга 1

        EventQueuesType_end = 5146,
        #endregion Приоретиезация очередей событий

        #region Настройки верификации
        /// <summary>
        /// Five cells, 5300..5304, with Verification_end one past them.
        /// </summary>
        Verification_begin = 5300,

        VerificationOn = 5300,
        VerificationEnergyInterval = 5301,
        VerificationClock = 5302,
        VerificationImitateUI = 5303,
        VerificationAvailableAT24C04B = 5304,


        Verification_end = 5305,
        #endregion Настройки верификации

        #region настройки DLMS
        /// <summary>
        /// Equals DlmsServerSAP. DlmsRouterRs485_N is 6303 + N and DlmsRouterRs232_N is 6313 + N,
        /// which matches the 10 RS485 and 2 RS232 port blocks. DlmsSets_end is one past 6315.
        /// </summary>
        DlmsSets_begin = 6300,

        DlmsServerSAP = 6300,
        /// <summary>
        /// 6301 and 6302 are also the JsonConfig_DLMS_* members.
        /// </summary>
        DlmsPasswordUser = 6301,
        DlmsPasswordAdmin = 6302,
        DlmsRouterPolicy = 6303,
        DlmsRouterRs485_1 = 6304,
        DlmsRouterRs485_2 = 6305,
        DlmsRouterRs485_3 = 6306,
        DlmsRouterRs485_4 = 6307,
        DlmsRouterRs485_5 = 6308,

        DlmsRouterRs485_6 = 6309,
        DlmsRouterRs485_7 = 6310,
        DlmsRouterRs485_8 = 6311,
        DlmsRouterRs485_9 = 6312,
        DlmsRouterRs485_10 = 6313,

        DlmsRouterRs232_1 = 6314,
        DlmsRouterRs232_2 = 6315,

        DlmsSets_end = 6316,
        #endregion настройки DLMS

        #region настройки УЧМК
        /// <summary>
        /// UchetMk_end (6400) is also PkeSets_begin and PkePeriod.
        /// </summary>
        UchetMk_begin = 6396,

        UchetMkListCee = 6396,
        UchetMkResetForDays = 6397,
        UchetMkSyncTime = 6398,
        UchetTaskMode = 6399,

        UchetMk_end = 6400,
        #endregion настройки УЧМК


        #region PKЭ
        /// <summary>
        /// Nine cells, 6400..6408, closed by PkeEnd at 6409 rather than by a *_end member.
        /// </summary>
        PkeSets_begin = 6400,

        PkePeriod           = 6400,
        PkeCurrentEn        = 6401,
        PkeVoltageEn        = 6402,
        PkeMask             = 6403,
        PkeHarmLimit        = 6404,
        PkePrio             = 6405,
        PkeVoltControl      = 6406,
        PkeDisable          = 6407,
        PkeUnom             = 6408,
        PkeEnd              = 6409,
        #endregion PKЭ

        #region timetags
		/* starts in index = 26*16 and ends in 26*17 */
		StrNameTS1_8_begin = 6468,
		/// <summary>
		/// 6468..6475 are also JsonConfig_TS1Name..JsonConfig_TS8Name.
		/// </summary>
		StrNameTS1_8_end = 6476,

		/// <summary>
		/// The TS name blocks are 16 cells each: TSn_Name_Group1 is 6500 + (n-1) × 16 and Group16
		/// is Group1 + 15. For example, TS5_Name_Group1 is 6564. Groups 2..15 are unnamed, and the
		/// end is 6500 + 8 × 16 = 6628.
		/// </summary>
		TS1_8_name_begin = 6500,


		TS1_Name_Group1 = 6500,
		TS1_Name_Group16 = 6515,

		TS2_Name_Group1 = 6516,
		TS2_Name_Group16 = 6531,

		TS3_Name_Group1 = 6532,
		TS3_Name_Group16 = 6547,

		TS4_Name_Group1 = 6548,
		TS4_Name_Group16 = 6563,

		TS5_Name_Group1 = 6564,
		TS5_Name_Group16 = 6579,

		TS6_Name_Group1 = 6580,
		TS6_Name_Group16 = 6595,

		TS7_Name_Group1 = 6596,
		TS7_Name_Group16 = 6611,

		TS8_Name_Group1 = 6612,
		TS8_Name_Group16 = 6627,

		TS1_8_name_end = 6628,

		/// <summary>
		/// 6668..6675 are also JsonConfig_Channel1Name..JsonConfig_Channel8Name.
		/// </summary>
		StrNameCH1_8_begin = 6668,
		StrNameCH1_8_end = 6676,
        #endregion

        #region settings tsx2
        /// <summary>
        /// Blocks of 10 from 6700. SetsTSx2_end equals SetsTSx2_4, the start of the last block, not
        /// one past it. The range end reserves (6860 - 6700) / 10 = 16 blocks.
        /// </summary>
        SetsTSx2_begin = 6700,

        SetsTSx2_1 = 6700,
        SetsTSx2_2 = 6710,
        SetsTSx2_3 = 6720,
        SetsTSx2_4 = 6730,

        SetsTSx2_end = 6730,

        SetsTSx2_range_end = 6860,

		/// <summary>
		/// The channel name blocks are 16 cells each, in address order: Channel7, Channel8, then
		/// Channel1..6 at 6900 + (n-1) × 16, then the _Old copies of 7 and 8. Ten blocks × 16 = 160
		/// = 7028 - 6868.
		/// </summary>
		SetsChName_begin = 6868,


		Channel7_Name_Group1 = 6868,
		Channel7_Name_Group16 = 6883,

		Channel8_Name_Group1 = 6884,
		Channel8_Name_Group16 = 6899,

		Channel1_Name_Group1 = 6900,
		Channel1_Name_Group16 = 6915,

		Channel2_Name_Group1 = 6916,
		Channel2_Name_Group16 = 6931,

		Channel3_Name_Group1 = 6932,
		Channel3_Name_Group16 = 6947,

		Channel4_Name_Group1 = 6948,
		Channel4_Name_Group16 = 6963,

		Channel5_Name_Group1 = 6964,
		Channel5_Name_Group16 = 6979,

		Channel6_Name_Group1 = 6980,
		Channel6_Name_Group16 = 6995,

		Channel7_Name_Group1_Old = 6996,
		Channel7_Name_Group16_Old = 7011,

		Channel8_Name_Group1_Old = 7012,
		Channel8_Name_Group16_Old = 7027,

		SetsChName_end = 7028,

        /// <summary>
        /// 7000 falls inside Channel7_Name_Group1_Old's block (6996..7011) and equals
        /// PoiuServParams, so a bound at 7000 splits that block.
        /// </summary>
        ShiftedAddrs_end = 7000,

        #endregion 


		#region IndOsc

		#region Param indOsc
		/* starts in index = 26*17 and ends in 26*18 */
		PoiuServParams = 7000,

		#endregion


		#region Data & Current channel

		/// <summary>
		/// PoiuServParams (7000) to this end (7256) is 256 addresses with the end excluded.
		/// PoiuReserve_end (7700) bounds a further span with no named cells.
		/// </summary>
		PoiuServParams_end = 7256,

		/* starts in index = 26*18 and ends in 26*23 */
		PoiuReserve_end = 7700,
		#endregion


		#region 16 channnels data as Fixed floating
		/// <summary>
		/// Only scattered cells are named between 8232 and 9000. UspdAddressing_end equals
		/// PkeHarm_begin.
		/// </summary>
		UspdAddressing_begin = 8232,

		UspdTI_Counter = 8233,

		UspdFullVerOfChannel = 8239,

		UspdVerOfChannel = 8240,
		UspdRevOfChannel = 8241,

		UspdMacAddr = 8263,

		UspdCorrTime_After = 8268,

		UspdCurrentChannel = 8367,

		UspdConnectedChannels = 8518,

		UspdStartdtMask = 8519,

		UspdNumberOfChannels = 8521,

		UspdAddressing_end = 9000,
		#endregion
		#endregion IndOsc

        /// <summary>
        /// Lies within the Uspd span along with HotStandbyStatus 8746, RoleInHS 8748 and
        /// ServiceMode 8749.
        /// </summary>
        CommonStatus = 8744,
        HotStandbyStatus = 8746,
        #region PKE Harm
        /// <summary>
        /// There are six blocks of 51 cells (Sum then harmonics 01..50) in the order Ia, Ua, Ib,
        /// Ub, Ic, Uc. Harmonic k of block b is 9000 + 51 × b + k, so PkeHarmUb01 is 9000 + 153 + 1
        /// = 9154, and the end is 9000 + 6 × 51 = 9306.
        /// </summary>
        PkeHarm_begin = 9000,

        PkeHarmIaSum = 9000,
        PkeHarmIa01 = 9001,
        PkeHarmIa50 = 9050,

        PkeHarmUaSum = 9051,
        PkeHarmUa01 = 9052,
        PkeHarmUa50 = 9101,

        PkeHarmIbSum = 9102,
        PkeHarmIb01 = 9103,
        PkeHarmIb50 = 9152,

        PkeHarmUbSum = 9153,
        PkeHarmUb01 = 9154,
        PkeHarmUb50 = 9203,

        PkeHarmIcSum = 9204,
        PkeHarmIc01 = 9205,
        PkeHarmIc50 = 9254,

        PkeHarmUcSum = 9255,
        PkeHarmUc01 = 9256,
        PkeHarmUc50 = 9305,

        PkeHarm_end = 9306,
        #endregion PKE Harm

        #region PKE Group 7
        PkeGroup7_begin = 9500,

        PkeDeviationEstablishedUa = 9500,
        PkeDeviationEstablishedUb = 9501,
        PkeDeviationEstablishedUc = 9502,
        PkeDeviationEstablishedU1 = 9503,

        PkeDeviationNegativeUa = 9504,
        PkeDeviationNegativeUb = 9505,
        PkeDeviationNegativeUc = 9506,

        PkeDeviationPositiveUa = 9507,
        PkeDeviationPositiveUb = 9508,
        PkeDeviationPositiveUc = 9509,

        PkeFlickerPstA = 9510,
        PkeFlickerPstB = 9511,
        PkeFlickerPstC = 9512,

        PkeFlickerUrmsA = 9513,
        PkeFlickerUrmsB = 9514,
        PkeFlickerUrmsC = 9515,

        PkeSymmU1 = 9516,
        PkeSymmU2 = 9517,
        PkeSymmU0 = 9518,
        PkeSymmUK2 = 9519,
        PkeSymmUK0 = 9520,

        PkeSymmI1 = 9521,
        PkeSymmI2 = 9522,
        PkeSymmI0 = 9523,
        PkeSymmIK2 = 9524,
        PkeSymmIK0 = 9525,

        /// <summary>
        /// CalcPower1..6 (9526..9531) and Aprost..Robrost (9532..9535) also fall inside the
        /// PkeGroup7 span, which ends at 9536.
        /// </summary>
        CalcPower1 = 9526,
        CalcPower2 = 9527,
        CalcPower3 = 9528,
        CalcPower4 = 9529,
        CalcPower5 = 9530,
        CalcPower6 = 9531,
        Aprost = 9532,
        Aobrost = 9533,
        Rprost = 9534,
        Robrost = 9535,

        PkeGroup7_end = 9536,
        #endregion PKE Group 7

        #region 9712 reg (0x2658) All channels stats
        AllChannelStats_begin = 9712,

        /// <summary>
        /// The only named cell. The begin/end bounds cover 80 addresses, 9712..9791.
        /// </summary>
        AllChannelStats = 9712,

        AllChannelStats_end = 9792,
        #endregion


        #region Common vars for addressing IVK
        /// <summary>
        /// Equals AddressingIVK_CurrentChannel. AddressingIVK_ChannelN is 9985 + N, and 9994..9997
        /// have no names. Common_end equals SelfAddress_end and the write/TU offsets.
        /// </summary>
        Common_begin = 9983,

        AddressingIVK_CurrentChannel = 9983,

        CommonDeviceType = 9984,

        IndexIVK_Channel = 9985,

        AddressingIVK_Channel1 = 9986,
        AddressingIVK_Channel2 = 9987,
        AddressingIVK_Channel3 = 9988,
        AddressingIVK_Channel4 = 9989,
        AddressingIVK_Channel5 = 9990,
        AddressingIVK_Channel6 = 9991,
        AddressingIVK_Channel7 = 9992,
        AddressingIVK_Channel8 = 9993,

        CommonRemoteControlKeySend = 9998,
        CommonRemoteControlLock = 9999,

        Common_end = 10000,

        #endregion


        #region JSON IVK
        /*
         * Эти ячейки имеют указатели на строковые настройки.
         * Если в функции записи в ячейки по ее адресу возвращется указатель строкового типа,
         * то это дополнительный флаг на то, что если такая настройка была,
         * то ее нужно дополнительно записать в JSON - конфиг (в случае успеха её замены в процессоре)
         - или возможна другая обработка (например в случае телеметрии, что мы лишь обновим свой лог).
         */
        JsonConfig_DLMS_UserPasswordEncoded = DlmsPasswordUser,
        /// <summary>
        /// Each JsonConfig member repeats the value of a string cell declared earlier: 6301/6302,
        /// 4429, 4518, 6468..6475 and 6668..6675. Enum.ToString on those values may therefore
        /// return either name.
        /// </summary>
        JsonConfig_DLMS_AdminPasswordEncoded = DlmsPasswordAdmin,
        JsonConfig_BayName = 4429,
        JsonConfig_HostName = 4518,
        JsonConfig_TS1Name = 6468,
        JsonConfig_TS2Name = 6469,
        JsonConfig_TS3Name = 6470,
        JsonConfig_TS4Name = 6471,
        JsonConfig_TS5Name = 6472,
        JsonConfig_TS6Name = 6473,
        JsonConfig_TS7Name = 6474,
        JsonConfig_TS8Name = 6475,
        /// <summary>
        /// Evaluated as a constant at compile time: StrNameCH1_8_begin + k gives 6668 + k, so
        /// Channel5Name is 6672.
        /// </summary>
        JsonConfig_Channel1Name = StrNameCH1_8_begin + 0,
        JsonConfig_Channel2Name = StrNameCH1_8_begin + 1,
        JsonConfig_Channel3Name = StrNameCH1_8_begin + 2,
        JsonConfig_Channel4Name = StrNameCH1_8_begin + 3,
        JsonConfig_Channel5Name = StrNameCH1_8_begin + 4,
        JsonConfig_Channel6Name = StrNameCH1_8_begin + 5,
        JsonConfig_Channel7Name = StrNameCH1_8_begin + 6,
        JsonConfig_Channel8Name = StrNameCH1_8_begin + 7,
        #endregion

        #region Таблица перечня часто используемых ячеек

        /// <summary>
        /// These bounds are the first and last cells themselves, so 4820..4829 and 4850..4864 must
        /// be checked inclusively.
        /// </summary>
        RadioWatchStart = SOEV_RC_Enable,
        RadioWatchEnd = SOEV_RC_LinkTestPeriod,

        PriorityTimeSynchronizationStart = SOEV_RC_Priority,
        PriorityTimeSynchronizationEnd = SOEV_IEC_CH8_Priority,

        #endregion

        /// <summary>
        /// This closes the self range, and the same value is Common_end, WriteAddressOffset and
        /// TuOffset.
        /// </summary>
        SelfAddress_end = 10000,
        #endregion Self address

        #region SpecAddress

        #region UCHET_CEE_UD

        /// <summary>
        /// The first address above the self range and its write-offset copies (10000..19999).
        /// </summary>
        UchetCeeId97 = 22272, // ТИ «6300+96»
        #endregion UCHET_CEE_UD


        #region OIY_SET

        /// <summary>
        /// Only three cells of this set are named, and they rise with declaration order: 28672,
        /// 36352, 36672.
        /// </summary>
        UchetCeeId1 = 28672,  // Ячейка тока и напряжения первого набора БЦП

        UchetTask = 36352, // Ячейка с типом ДУ - Задача мпу.

        UchetCeeId177 = 36672, // Ячейка тока и напряжения 177 набора БЦП

        #endregion OIY_SET


        #region OIY_ERROR
        /// <summary>
        /// UchetCeeId8000 (16711552) is 128 below AB_Cfg (16711680), so it stays below the block
        /// that starts there.
        /// </summary>
        UchetCeeId281 = 16653952,

        UchetCeeId8000 = 16711552,
        #endregion OIY_ERROR


        #region ASUTP
        ASUTP = 0x00B000, // 45056,
        /// <summary>
        /// Computed from ASUTP, so a change to ASUTP moves this value too.
        /// </summary>
        ASUTP_Ied = ASUTP + 32,// 45088
        #endregion ASUTP


        #endregion SpecAddresses,
        // The callers (Melnoro.Logic.KP, Melnoro.CfgFiles.RAY) use these addresses, but no value is given in the code: they take free addresses from 0xFF0000 on, where no other address lies.
        AB_Cfg = 16711680,
        /// <summary>
        /// Values in this block rise in the same order the names are listed, with unused values
        /// between them, such as 16711681..16711684 and 16711688. The highest, WIFI_IP_MASK, is
        /// AB_Cfg + 367.
        /// </summary>
        ActiveEnergyFromCollector = 16711685,
        ActiveEnergyFromLine = 16711686,
        ActiveIneturnedLinearVoltageThroughLine = 16711687,
        CalcParamPower3F = 16711689,
        CalcParamPower3X = 16711690,
        ChRZA2_Start = 16711691,
        ChRZA3_Start = 16711692,
        ChRZA4_Start = 16711693,
        ChRZA5_Start = 16711694,
        ChRZA_Start = 16711695,
        ChannelN_Cfg = 16711696,
        Counter2_Cfg = 16711701,
        Counter3_Cfg = 16711702,
        Counter4_Cfg = 16711703,
        CounterN_Cfg = 16711704,
        CurrentAverageValue95_Percentile = 16711706,
        CurrentMaxValue_Hour = 16711709,
        CurrentMinValue_Hour = 16711710,
        CurrentValue_Percentile = 16711711,
        DBO_Alt_IP_ADDRESS = 16711712,
        DBO_Alt_IP_MASK = 16711713,
        DBO_IP_ADDRESS = 16711714,
        DBO_IP_MASK = 16711715,
        DKN2_Cfg = 16711716,
        DKN3_Cfg = 16711717,
        DKN4_Cfg = 16711718,
        DKN5_Cfg = 16711719,
        DKN6_Cfg = 16711720,
        DKN7_Cfg = 16711721,
        DKN8_Cfg = 16711722,
        DKN9_Cfg = 16711723,
        DigitMeasurer = 16711724,
        DigitMeasurer1 = 16711725,
        DigitMeasurer2 = 16711726,
        DigitMeasurer3 = 16711727,
        DigitMeasurer4 = 16711728,
        DigitMeasurer5 = 16711729,
        DigitMeasurer6 = 16711730,
        DigitMeasurer7 = 16711731,
        E_DPATH_ControlServer_Main_ClientMmsAddress = 16711732,
        E_DPATH_ControlServer_Main_Idle10_Additional_IpAddressIn = 16711733,
        E_DPATH_ControlServer_Main_Idle10_Additional_IpAddressOut = 16711734,
        E_DPATH_ControlServer_Main_Idle10_IpAddressIn = 16711735,
        E_DPATH_ControlServer_Main_Idle10_IpAddressOut = 16711736,
        E_DPATH_ControlServer_Main_Idle1_Additional_IpAddressIn = 16711737,
        E_DPATH_ControlServer_Main_Idle1_Additional_IpAddressOut = 16711738,
        E_DPATH_ControlServer_Main_Idle1_ClientMmsAddress = 16711739,
        E_DPATH_ControlServer_Main_Idle1_IpAddressIn = 16711740,
        E_DPATH_ControlServer_Main_Idle1_IpAddressOut = 16711741,
        E_DPATH_ControlServer_Main_Idle2_Additional_IpAddressIn = 16711742,
        E_DPATH_ControlServer_Main_Idle2_Additional_IpAddressOut = 16711743,
        E_DPATH_ControlServer_Main_Idle2_ClientMmsAddress = 16711744,
        E_DPATH_ControlServer_Main_Idle2_IpAddressIn = 16711745,
        E_DPATH_ControlServer_Main_Idle2_IpAddressOut = 16711746,
        E_DPATH_ControlServer_Main_Idle3_Additional_IpAddressIn = 16711747,
        E_DPATH_ControlServer_Main_Idle3_Additional_IpAddressOut = 16711748,
        E_DPATH_ControlServer_Main_Idle3_ClientMmsAddress = 16711749,
        E_DPATH_ControlServer_Main_Idle3_IpAddressIn = 16711750,
        E_DPATH_ControlServer_Main_Idle3_IpAddressOut = 16711751,
        E_DPATH_ControlServer_Main_Idle4_Additional_IpAddressIn = 16711752,
        E_DPATH_ControlServer_Main_Idle4_Additional_IpAddressOut = 16711753,
        E_DPATH_ControlServer_Main_Idle4_ClientMmsAddress = 16711754,
        E_DPATH_ControlServer_Main_Idle4_IpAddressIn = 16711755,
        E_DPATH_ControlServer_Main_Idle4_IpAddressOut = 16711756,
        E_DPATH_ControlServer_Main_Idle5_Additional_IpAddressIn = 16711757,
        E_DPATH_ControlServer_Main_Idle5_Additional_IpAddressOut = 16711758,
        E_DPATH_ControlServer_Main_Idle5_ClientMmsAddress = 16711759,
        E_DPATH_ControlServer_Main_Idle5_IpAddressIn = 16711760,
        E_DPATH_ControlServer_Main_Idle5_IpAddressOut = 16711761,
        E_DPATH_ControlServer_Main_Idle6_Additional_IpAddressIn = 16711762,
        E_DPATH_ControlServer_Main_Idle6_Additional_IpAddressOut = 16711763,
        E_DPATH_ControlServer_Main_Idle6_ClientMmsAddress = 16711764,
        E_DPATH_ControlServer_Main_Idle6_IpAddressIn = 16711765,
        E_DPATH_ControlServer_Main_Idle6_IpAddressOut = 16711766,
        E_DPATH_ControlServer_Main_Idle7_Additional_IpAddressIn = 16711767,
        E_DPATH_ControlServer_Main_Idle7_Additional_IpAddressOut = 16711768,
        E_DPATH_ControlServer_Main_Idle7_ClientMmsAddress = 16711769,
        E_DPATH_ControlServer_Main_Idle7_IpAddressIn = 16711770,
        E_DPATH_ControlServer_Main_Idle7_IpAddressOut = 16711771,
        E_DPATH_ControlServer_Main_Idle8_Additional_IpAddressIn = 16711772,
        E_DPATH_ControlServer_Main_Idle8_Additional_IpAddressOut = 16711773,
        E_DPATH_ControlServer_Main_Idle8_ClientMmsAddress = 16711774,
        E_DPATH_ControlServer_Main_Idle8_IpAddressIn = 16711775,
        E_DPATH_ControlServer_Main_Idle8_IpAddressOut = 16711776,
        E_DPATH_ControlServer_Main_Idle9_Additional_IpAddressIn = 16711777,
        E_DPATH_ControlServer_Main_Idle9_Additional_IpAddressOut = 16711778,
        E_DPATH_ControlServer_Main_Idle9_IpAddressIn = 16711779,
        E_DPATH_ControlServer_Main_Idle9_IpAddressOut = 16711780,
        E_DPATH_ControlServer_Main_IpAddressFtp = 16711781,
        E_DPATH_ControlServer_Main_MagistraleChannel_IpAddressReception = 16711782,
        E_DPATH_ControlServer_Main_MagistraleChannel_IpAddressTransmission = 16711783,
        E_DPATH_ControlServer_Main_RadioChannel_IpAddressReception = 16711784,
        E_DPATH_ControlServer_Main_RadioChannel_IpAddressTransmission = 16711785,
        E_DPATH_ControlServer_Reserve_IpAddressFtp = 16711786,
        E_DPATH_DBDP_Address = 16711787,
        E_DPATH_DBDP_Main_IpAddressFtp = 16711788,
        E_DPATH_DBDP_Reserve_IpAddressFtp = 16711789,
        E_DPATH_FileSync1_IpAddress = 16711790,
        E_DPATH_FileSync2_IpAddress = 16711791,
        E_DPATH_FileSync3_IpAddress = 16711792,
        E_DPATH_FileSync4_IpAddress = 16711793,
        E_DPATH_FileSync5_IpAddress = 16711794,
        E_DPATH_FileSync6_IpAddress = 16711795,
        E_DPATH_FileTransfer_IpAddressFtp = 16711796,
        E_HMI_ScreenSet = 16711797,
        E_HMI_ScreenSetItems = 16711798,
        E_HMI_ScreenSetItems40 = 16711799,
        E_PASSWORD_Apu = 16711800,
        E_PASSWORD_Apu_APU = 16711801,
        E_PASSWORD_Av = 16711802,
        E_PASSWORD_Av_AV = 16711803,
        E_PASSWORD_FTP_read = 16711804,
        E_PASSWORD_FTP_write = 16711805,
        E_PASSWORD_Fkm = 16711806,
        E_PASSWORD_Fkm_FKM = 16711807,
        E_PASSWORD_Mnemo = 16711808,
        E_PASSWORD_Mnemo_APU = 16711809,
        E_PASSWORD_Mnemo_APU_APU = 16711810,
        E_PASSWORD_Mnemo_AV = 16711811,
        E_PASSWORD_Mnemo_AV_AV = 16711812,
        E_PASSWORD_Mnemo_FKM = 16711813,
        E_PASSWORD_Mnemo_NOI = 16711814,
        E_PASSWORD_Mnemo_NOI_NOI = 16711815,
        E_PASSWORD_Mnemo_NZI = 16711816,
        E_PASSWORD_Mnemo_NZI_NZI = 16711817,
        E_PASSWORD_Mnemo_PDZ = 16711818,
        E_PASSWORD_Mnemo_PDZ_PDZ = 16711819,
        E_PASSWORD_Mnemo_VPU = 16711820,
        E_PASSWORD_Mnemo_VPU_VPU = 16711821,
        E_PASSWORD_Mnemo_ZD = 16711822,
        E_PASSWORD_Mnemo_ZD_ZD = 16711823,
        E_PASSWORD_Noi = 16711824,
        E_PASSWORD_Noi_NOI = 16711825,
        E_PASSWORD_Nzi = 16711826,
        E_PASSWORD_Nzi_NZI = 16711827,
        E_PASSWORD_Pdz = 16711828,
        E_PASSWORD_Pdz_PDZ = 16711829,
        E_PASSWORD_RTU_Bay_Control = 16711830,
        E_PASSWORD_RTU_Bay_Control_Dist = 16711831,
        E_PASSWORD_RTU_Main_CB_Blocking = 16711832,
        E_PASSWORD_RTU_Main_CB_Blocking_Dist = 16711833,
        E_PASSWORD_RTU_Main_CB_Control = 16711834,
        E_PASSWORD_RTU_Main_CB_Control_Dist = 16711835,
        E_PASSWORD_RTU_Main_CB_Settings = 16711836,
        E_PASSWORD_RTU_Main_CB_Settings_Dist = 16711837,
        E_PASSWORD_RTU_Main_EMERGENCY_CONTROL = 16711838,
        E_PASSWORD_RTU_Main_EMERGENCY_CONTROL_Dist = 16711839,
        E_PASSWORD_RTU_Main_TS_Blocking = 16711840,
        E_PASSWORD_RTU_Main_TS_Blocking_Dist = 16711841,
        E_PASSWORD_RTU_Main_TS_Control = 16711842,
        E_PASSWORD_RTU_Main_TS_Control_Dist = 16711843,
        E_PASSWORD_RTU_Main_TS_Settings = 16711844,
        E_PASSWORD_RTU_Main_TS_Settings_Dist = 16711845,
        E_PASSWORD_Vpu = 16711846,
        E_PASSWORD_Vpu_VPU = 16711847,
        E_PASSWORD_Zd = 16711848,
        E_PASSWORD_Zd_ZD = 16711849,
        E_PROG_Ctrl_IpAddress = 16711850,
        FRZA2_Start = 16711851,
        FRZA3_Start = 16711852,
        FRZA4_Start = 16711853,
        FRZA5_Start = 16711854,
        FRZA_Start = 16711855,
        FullEnergyFromCollector = 16711859,
        FullEnergyFromLine = 16711860,
        FullIneturnedLinearVoltageThroughLine = 16711861,
        FullPowerMax_Hour = 16711865,
        GroupNum_AB = 16711866,
        GroupNum_Child_LK1 = 16711867,
        GroupNum_Counter2 = 16711868,
        GroupNum_Counter3 = 16711869,
        GroupNum_Counter4 = 16711870,
        GroupNum_CounterN = 16711871,
        GroupNum_TS = 16711872,
        GroupNum_TS2 = 16711873,
        GroupNum_TS3 = 16711874,
        GroupNum_TS8 = 16711875,
        GroupNum_US = 16711876,
        GroupNum_US2 = 16711877,
        ICable1APhase = 16711881,
        ICable1BPhase = 16711882,
        ICable1CPhase = 16711883,
        /// <summary>
        /// Each input uses 10 cells, as Cfg/Number pairs in the order A, C, V, Var, W. For example,
        /// IN2A_Cfg is IN1A_Cfg + 10 = 16711894. IN7 has only the A, C, V and Var pairs, ending at
        /// 16711951.
        /// </summary>
        IN1A_Cfg = 16711884,
        IN1A_Number = 16711885,
        IN1C_Cfg = 16711886,
        IN1C_Number = 16711887,
        IN1V_Cfg = 16711888,
        IN1V_Number = 16711889,
        IN1Var_Cfg = 16711890,
        IN1Var_Number = 16711891,
        IN1W_Cfg = 16711892,
        IN1W_Number = 16711893,
        IN2A_Cfg = 16711894,
        IN2A_Number = 16711895,
        IN2C_Cfg = 16711896,
        IN2C_Number = 16711897,
        IN2V_Cfg = 16711898,
        IN2V_Number = 16711899,
        IN2Var_Cfg = 16711900,
        IN2Var_Number = 16711901,
        IN2W_Cfg = 16711902,
        IN2W_Number = 16711903,
        IN3A_Cfg = 16711904,
        IN3A_Number = 16711905,
        IN3C_Cfg = 16711906,
        IN3C_Number = 16711907,
        IN3V_Cfg = 16711908,
        IN3V_Number = 16711909,
        IN3Var_Cfg = 16711910,
        IN3Var_Number = 16711911,
        IN3W_Cfg = 16711912,
        IN3W_Number = 16711913,
        IN4A_Cfg = 16711914,
        IN4A_Number = 16711915,
        IN4C_Cfg = 16711916,
        IN4C_Number = 16711917,
        IN4V_Cfg = 16711918,
        IN4V_Number = 16711919,
        IN4Var_Cfg = 16711920,
        IN4Var_Number = 16711921,
        IN4W_Cfg = 16711922,
        IN4W_Number = 16711923,
        IN5A_Cfg = 16711924,
        IN5A_Number = 16711925,
        IN5C_Cfg = 16711926,
        IN5C_Number = 16711927,
        IN5V_Cfg = 16711928,
        IN5V_Number = 16711929,
        IN5Var_Cfg = 16711930,
        IN5Var_Number = 16711931,
        IN5W_Cfg = 16711932,
        IN5W_Number = 16711933,
        IN6A_Cfg = 16711934,
        IN6A_Number = 16711935,
        IN6C_Cfg = 16711936,
        IN6C_Number = 16711937,
        IN6V_Cfg = 16711938,
        IN6V_Number = 16711939,
        IN6Var_Cfg = 16711940,
        IN6Var_Number = 16711941,
        IN6W_Cfg = 16711942,
        IN6W_Number = 16711943,
        IN7A_Cfg = 16711944,
        IN7A_Number = 16711945,
        IN7C_Cfg = 16711946,
        IN7C_Number = 16711947,
        IN7V_Cfg = 16711948,
        IN7V_Number = 16711949,
        IN7Var_Cfg = 16711950,
        IN7Var_Number = 16711951,
        IzmParam1_Cfg = 16711952,
        IzmParam2_Cfg = 16711953,
        IzmParam3_Cfg = 16711954,
        IzmParam4_Cfg = 16711955,
        IzmParam5_Cfg = 16711956,
        IzmParam6_Cfg = 16711957,
        IzmParam7_Cfg = 16711958,
        /// <summary>
        /// Follows IzmParam7_Cfg at 16711959, after the numbered variants rather than before them.
        /// </summary>
        IzmParam_Cfg = 16711959,
        KrmStart = 16711960,
        LK1_Cfg = 16711961,
        Ls2ComponentOfZeroSequenceVoltage = 16711962,
        Ls3ForZeroSequenceVoltage = 16711963,
        MEAS_W2_Start = 16711964,
        MEAS_W_Start = 16711965,
        MeasurementIA_Cfg = 16711966,
        MeasurementIB_Cfg = 16711967,
        MeasurementIC_Cfg = 16711968,
        MeasurementUAB_Cfg = 16711969,
        MeasurementUA_Cfg = 16711970,
        MeasurementUBC_Cfg = 16711971,
        MeasurementUB_Cfg = 16711972,
        MeasurementUC_Cfg = 16711973,
        Measurement_Cfg = 16711974,
        ModbusDP05Start = 16711975,
        NTP_IP_ADDRESS = 16711976,
        NTP_IP_MASK = 16711977,
        NotAddress = 16711978,
        PARAM_SUM_Start = 16711979,
        RNO_IP_ADDRESS = 16711980,
        RNO_IP_MASK = 16711981,
        RUD_DESTINATION_TYPE = 16711982,
        RUD_DESTINATION_TYPE_PARAMS = 16711983,
        RUD_DESTINATION_TYPE_PARAMS_END = 16711984,
        ReactiveEnergyFromCollector = 16711989,
        ReactiveEnergyFromLine = 16711990,
        ReactiveIneturnedLinearVoltageThroughLine = 16711991,
        /// <summary>
        /// 16711992..16712022 between ReactiveIneturnedLinearVoltageThroughLine and TS2_Cfg have no
        /// names.
        /// </summary>
        TS2_Cfg = 16712023,
        TS3_Cfg = 16712024,
        TS4_Cfg = 16712025,
        TS_Cfg = 16712026,
        UCollector = 16712034,
        US2_Cfg = 16712035,
        US_Cfg = 16712036,
        VoltageAverageValue95_Percentile = 16712038,
        VoltageMaxValue_Hour = 16712041,
        VoltageMinValue_Hour = 16712042,
        VoltagePrecent15_DecreasedPercentile = 16712043,
        VoltagePrecent15_IncreasedPercentile = 16712044,
        VoltagePrecent15_NormalPercentile = 16712045,
        WIFI_IP_ADDRESS = 16712046,
        WIFI_IP_MASK = 16712047,
    }
}
