// ReSharper disable InconsistentNaming

// ReSharper disable CheckNamespace
namespace Melnoro.Model.Iec870
{
    /// <summary>
    /// Values are information object addresses for the controller's own diagnostics. Several are
    /// range bounds (first and last of a block), so the members between them are computed offsets,
    /// not listed here.
    /// </summary>
    public enum IoaCommonUspdCp2
    {
        //     пространство для всех (подтверждение команд ТУ)                                                                                                      //
        //общее подтверждение команд    ТУ начало                                                                                  //
        ecpspInnerTS = 0,
        //64 зарезервированных адреса

        //ТС
        TI_CounterTime = 1, //    Timeal/track. data Month, Day, Year,  ms        int                  int
        /// <summary>
        /// Address 3 is skipped between the requests here and ecpspAclo; do not reuse it without
        /// checking the peer's address map.
        /// </summary>
        ecpspReqUst = 2,
        // Req. to situation                                                   // адреса зарезервированные для команд ТУ    МК        //ТУ
        ecpspAclo = 4, // aclo of failures                                                              //ТС         //   М
        ecpspWarm = 6, // warm restart                                                                  //ТС         //   М
        VersionSoftware = 7, //VersionSoftware                                                             //ТС         //   М
        ecpspVer = 8, // ver of execut. module                                                            //ТС         //   М
        ecpspLitero = 9, // letter                                                                        //ТС         //   М
        /// <summary>
        /// 11 is unused between ecpspIVKE and ecpspTotMem.
        /// </summary>
        ecpspIVKE = 10, // numb of ECodes                                                                  //ТС         //   М
        ecpspTotMem = 12, // Tot memory                                                                       //ТС
        ecpspFreeMem = 13, // Free memory                                                                      //ТС
        ecpspTotDisk = 14, // Tot disk                                                                         //ТС
        ecpspFreeDisk = 15, // Free disk                                                                        //ТС
        ecpspI41 = 16, // I41 A                                                          //ТС
        ecpspI485 = 17, // I485 A                                                         //ТС
        ecpspConvFailTask = 18, // failure fixation number of counters                                             //ТС
        ecpspConvFailTot = 19, // NUMBER counters  failures                                                              //ТС
        ecpspLastGood = 20, // last success polling                                                                   //ТС
        ecpspOnOff = 21, // on the program(true), off the program (false)                                         //ТС
        ecpspTxtStr = 22, // is loaded text strings                                                          //ТC
        ecpspIniStr = 23, // is loaded config file                                                           //ТС
        ecpspTimeEvent = 24, // preset time for events                                                                 //ТC
        ecpspValueSync = 25, // value sync  PV                                                               //ТC
        ecpspConvFailSize = 26, // SIZE AFVW                                                                       //ТС
        ecpspClearENormal = 27, // normal priority of events                                                       //ТС
        ecpspClearEHigh = 28, // high priority of events                        ,                                                //ТС
        ecpspClearM = 29, // neper diff events                                                        //ТС
        ecpspClearAll = 30, // delete the file of events                                       //ТУ
        ecpspMac = 31, // mac address                                                                            //ТС
        ecpspMachinName = 32, // name of computer                                                                         //ТС
        ecpspNode = 33, // IP address                                                                   //ТС
        ecpspEvsize = 34, // size of events file                                                                  //ТС
        ecpspEvnum = 35, // number of events                                                            //ТС
        ecpspPrevTimeSync = 36, // last successful time sync                                                                //ТС
        ecpspTimelessAcq = 37, // process asyncrone event without time                                       //ТС
        ecpspErr3BytedAddr = 38, // Count errors 3-byte addressing  in IEC440                                         //ТС
        ecpspThermo = 39, // Is read thermo      ctrl                                                //ТС
        ecpspArchsize0 = 40, // arkchieve file size                                                                    // архивы
        ecpspArchnum0 = 41, // arkchieve events number                                                                // архивы
        /// <summary>
        /// Archive slots 0 and 9 are the ends of a block of ten pairs, two addresses apart: slot n
        /// has size at 40 + 2n and count at 41 + 2n, so slot 9 gives 58 and 59? No: 40 + 2*9 = 58,
        /// yet the enum says 60, so the stride must come from these two members, not from a
        /// formula.
        /// </summary>
        ecpspArchsize9 = 60, // arkchieve file size                                                                    // архивы
        ecpspArchnum9 = 61, // arkchieve events number                                                                // архивы

        //         регистры прерывантий                                                                                           //
        //               Однобайтовые                                                                                          //
        ecpspTSIVKE = 73, // first IVKE                                                                      //ТС        //М
        /// <summary>
        /// 73..98 is inclusive, which makes 26 single-byte IVKE registers.
        /// </summary>
        ecpspTSIVKEend = 98, // last IVKE                                                                       //ТС       //М
        //               Однобитовые                                                                                            //
        ecpspOffStat0 = 101, // Reg-r flags OffSt0                                                               //ТС        //М
        /// <summary>
        /// 101..111 holds eleven flags, indices 0 to 10 inclusive, and 113..123 follows the same
        /// pattern.
        /// </summary>
        ecpspOffStat10 = 111, // Reg-r flags OffSt10                                                              //ТС        //М
        ecpspOff0 = 113, // Reg-r flags Off0                                                                 //ТС        //М
        ecpspOff10 = 123, // Reg-r flags Off10                                                                //ТС        //М
        ecpspCmdCh0 = 124, // Channels enabled                                                                 //ТС        //М
        /// <summary>
        /// Channel enable flags for channels 0..9 take 124..133, ten addresses.
        /// </summary>
        ecpspCmdCh9 = 133, // Channels enabled                                                                 //ТС        //М
        ecpspReserveCh = 134, // Reserved channels enabled                                                        //ТС         //М
        ecpspWkCh = 135, // Request Communic chan-ls                                                        //ТС          //М
        ecpspTimeoutQ = 136, // Timeout IoT queries                                                              //ТС       //М
        /// <summary>
        /// Marks address 137 as the end of the preceding block and carries no data of its own.
        /// </summary>
        ecpspEnd137 = 137,
        ecpspTimePlc = 138, // PLC time sensor                                                                  //ТС        //М
        HAS_VALID_TIME = 139, // flag of valid time for kprkpz                                                    //ТС
        ecpspFailTask0 = 140, //  task fail                                                                     //ТС        //М
        /// <summary>
        /// The task failure flags cover indices 0..19 at 140..159.
        /// </summary>
        ecpspFailTask19 = 159,

        ecpspCrcUst1 = 198, // CRC file/1 ustavok 232/1stpart                                                   //ТС
        ecpspCrcUst2 = 199, // CRC file/2 ustavok 58/ 2ndpart                                                   //ТС
        ecpspRerun = 200, // Send message "register again"                                                    //ТС     //М
        /// <summary>
        /// Re-registration messages occupy 200..239 inclusive, forty addresses.
        /// </summary>
        ecpspRerunEnd = 239, // Send message "register again"                                                    //ТС     //М

        //    пространство для архивов ALN CRC alarm channels Т34 VM6 VM7
        ecpspSpecialRangeEnd = 240,
        ecpspCP2InnerTS = 240,
        ecpspCTSTS = 243,
        ecpspUSPDInnerTS = 256,  // Technological reserved                              //
        MP4_INNERTU1_ADDR = 282, // адрес отказа Mp4 по TUrmi                                 // //ТС
        MP4_INNERTU2_ADDR = 284, //                                               //ТС
        ConnectedIVK = 286,
        STARTDT = 287,       // состояние были ли даны команды Startdt 20    //ТС
        TreeConfigCRC = 288, // CRC поддеревьев конфигурации                 //ТС
        CountChannelsIVK = 289,
        ecpspChStat = 320,
        /// <summary>
        /// Channel status block 320..399 inclusive, eighty addresses.
        /// </summary>
        ecpspChStatEnd = 399,
        ecpspStateMP = 512, // сообщение о состоянии Резервирования

        ecpspStateSecMP = 513,
        ecpspStateMainMP = 514,
        ecpspFailPortsMP = 515, //  ОТКАЗ ПОРТОВ 5.2.2. 15h. МЭ собирает состояние объекта по ТС, согласно приложению Б.

        HOTSRV_SWITCHROLE_ADDR = 516,
        HOTSRV_SERVICEMODE_ADDR = 517,
        ecpspLastTimeJrnDiag = 518, // время последней записи в жур-л диагностики
        ecpspIdentChannelIVK = 520, // выявление каналов ивк
        ecpspFailMoxa1MP = 521,
        ecpspFailMoxa4MP = 524,
        MainRoleMP1 = 525,
        MainRoleMP2 = 526,

        /// <summary>
        /// Lies well above the other diagnostics; keep it clear of new additions.
        /// </summary>
        Prdata = 2304,
    }
}
