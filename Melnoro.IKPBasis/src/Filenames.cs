/*
 * Holds the fixed file names, folder names and full paths used for archives, device configuration
 * and journals on Linux-based devices, on the device family whose Qnx-named paths sit under /TM,
 * /ram and /InDev, and on Windows. Every member is a compile-time string constant. Most paths are
 * built by concatenating other constants, so changing a base such as PathLinuxKPR or
 * PathQnxTmSlash changes every path derived from it. Constants may refer to ones declared later in
 * the class, because the compiler resolves them regardless of order. Paths use forward slashes
 * except in the Windows region, and a few carry a {0} placeholder for string.Format.
 */
namespace Melnoro.IKPBasis
{
    /// <summary>
    /// класс, обеспечивающий конкретность имен файлов, проявляющихся
    /// в основных технологических и архивных папках
    /// </summary>
    public class Filenames
    {
        /// <summary>
        /// имя папки Extract, используемой для архивов на Windows-машине администратора BD
        /// </summary>
        public const string FolderExtract = "Extract";

        /// <summary>
        /// путь к папке "Extract" на Windows-машине BD.Admin 
        /// </summary>
        public const string ExtractedPath = @"/Extract/";
        /// <summary>
        /// имя папки etc при распаковке архива без учета регистра на Windows
        /// и с учетом его на Linux
        /// </summary>
        public const string FolderEtc = "etc";

        /// <summary>
        /// имя папки TM при распаковке архива без учета регистра на Windows
        /// и с учетом его на Linux
        /// </summary>
        public const string FolderTm = "TM";

        /// <summary>
        /// имя файла asutp.ini
        /// </summary>
        public const string FileAsutpIni = "asutp.ini";

        /// <summary>
        /// имя файла calculate.csv
        /// </summary>
        public const string FileCalculateCsv = "calculate.csv";

        /// <summary>
        /// имя файла каналов связи "chans.0.csv"
        /// </summary>
        public const string FileChansCsv = "chans.0.csv";

        /// <summary>
        /// Имя файла списка подключенных устройств devs.0.csv
        /// </summary>
        public const string FileDevsCsv = "devs.0.csv";

        /// <summary>
        /// Имя файла каналов связи chans.1.csv
        /// </summary>
        public const string FileChans1Csv = "chans.1.csv";

        /// <summary>
        /// Имя архиваного файла списка подключенных устройств devs.1.csv
        /// </summary>
        public const string FileDevs1Csv = "devs.1.csv";

        /// <summary>
        /// This is the same file name that PathQnxDevs1CentersCsv places under "/TM/", here given
        /// without a folder.
        /// </summary>
        public const string FileDevsWithCentersInfoCsv = "c.devs.1.csv";
        /// <summary>
        /// Шаблон имени файла {0}.1.csv
        /// </summary>
        public const string FileTemplate1Csv = "{0}.1.csv";

        /// <summary>
        /// A bare name without an extension; PathLinuxLorap appends it to /KPR to give
        /// "/KPR/lorap".
        /// </summary>
        public const string FileLorap = "lorap";

        /// <summary>
        /// имя файла setsmp02.uf
        /// </summary>
        public const string FileSetsmp02uf = "setsmp02.uf";

        /// <summary>
        /// имя файла udmp2.uf
        /// </summary>
        public const string FileUdmp2uf = "udmp2.uf";


        /// <summary>
        /// имя файла inout.kp.csv
        /// </summary>
        public const string FileInoutKpCsv = "inout.kp.csv";

        /// <summary>
        /// имя файла inout.tm.csv
        /// </summary>
        public const string FileInoutTmCsv = "inout.tm.csv";

        /// <summary>
        /// имя файла devs.ied.csv
        /// </summary>
        public const string FileDevicesCsv = "devs.ied.csv";

        #region Архивы

        /// <summary>
        /// расширение архивных файлов tgz
        /// </summary>
        public const string FileExtensionTarGZipShort = ".tgz";


        /// <summary>
        /// расширение архивных файлов tar.gz
        /// </summary>
        public const string FileExtensionTarGZip = ".tar.gz";

        #endregion

        #region Линух-файлы и -пути

        /// <summary>
        /// Root of most Linux paths below. It has no trailing slash, so every derived constant adds
        /// its own "/" before the next segment.
        /// </summary>
        public const string PathLinuxKPR = @"/KPR";

        /// <summary>
        /// A separate root for statistics files; PathLinuxIstatHis resolves to "/stat/istat.his".
        /// </summary>
        public const string PathLinuxStat = @"/stat";

        /// <summary>
        /// расположение UPDATE на устройстве
        /// </summary>
        public const string PathLinuxUpdate = PathLinuxKPR + @"/UPDATE";

        /// <summary>
        /// Resolves to "/KPR/BASE"; the ARCH, CFG, JRN, EVENT, OSC, ComTrade and 61850 folders
        /// below all hang off it.
        /// </summary>
        public const string PathLinuxBase = PathLinuxKPR + @"/BASE";

        public const string PathLinuxBaseArch = PathLinuxBase + @"/ARCH";

        /// <summary>
        /// Resolves to "/KPR/BASE/CFG", the folder for most of the configuration archives and files
        /// listed further down.
        /// </summary>
        public const string PathLinuxBaseConfig = PathLinuxBase + @"/CFG";

        /// <summary>
        /// Resolves to "/KPR/BASE/JRN"; the event, time-difference, TU and PKE journal paths are
        /// built on it.
        /// </summary>
        public const string PathLinuxBaseJrn = PathLinuxBase + @"/JRN";

        public const string PathLinuxBaseEvent = PathLinuxBase + @"/EVENT";
        
        public const string PathLinuxBaseOsc = PathLinuxBase + @"/OSC";

        public const string PathLinuxBaseComTrade = PathLinuxBase + @"/ComTrade";
        
        public const string PathLinuxBase61850 = PathLinuxBase + @"/61850";

        /// <summary>
        /// Resolves to "/KPR/CFG/sets", directly under /KPR and not under /KPR/BASE/CFG, so it is a
        /// different folder from PathLinuxBaseConfig.
        /// </summary>
        public const string PathLinuxCfgSets = PathLinuxKPR + @"/CFG/sets";
        
        public const string PathLinux61131 = PathLinuxKPR + @"/61131";
        
        public const string PathLinuxLorap = PathLinuxKPR + @"/" + FileLorap;

        public const string PathLinuxTmp = @"/tmp";

        /// <summary>
        /// These are relative prefixes without a leading slash. The diag-server paths and
        /// PathLinuxAppV5/V7 start with them, giving strings such as "V5/KPR/diag_srv" that are not
        /// absolute device paths.
        /// </summary>
        public const string PathTypeDeviceV5 = "V5";
        public const string PathTypeDeviceV7 = "V7";

        public const string PathEtcInitD = @"/etc/init.d";
        public const string PathEtcRcD = @"/etc/rc.d";
        public const string PathEtcRcDInitD = @"/etc/rc.d/init.d";
        /// <summary>
        /// Written out literally rather than built from PathLinuxKPR, so it does not follow a
        /// change to that root.
        /// </summary>
        public const string PathLinuxDBservice = @"/KPR/DBService";

        /// <summary>
        /// Resolves to "/etc/rc.d/rc.conf", an absolute path outside /KPR.
        /// </summary>
        public const string PathLinuxKPREtcRcDRcConf = PathEtcRcD + @"/" + FileLinuxKPRRcConf;

        /// <summary>
        /// Resolves to "V5/etc/rc.d/init.d/diagsrv", while the V7 counterpart below gives
        /// "V7/etc/init.d/S04diagsrv". The two families differ in both init folder and start-file
        /// name.
        /// </summary>
        public const string PathLinuxV5EtcRcInitDDiagSrv = PathTypeDeviceV5 + PathEtcRcDInitD + @"/" + FileLinuxDiagSrvInit;
        public const string PathLinuxV5DiagSrv = PathTypeDeviceV5 + @"/KPR/diag_srv";

        public const string PathLinuxV7EtcInitDDiagSrv = PathTypeDeviceV7 + PathEtcInitD + @"/" + FileLinuxS04DiagSrv;
        public const string PathLinuxV7DiagSrv = PathTypeDeviceV7 + @"/KPR/diag_srv";


        /// <summary>
        /// Resolves to "/KPR/asutp.ini"; the other device family keeps the same file at
        /// "/InDev/asutp.ini" (PathQnxAsutpIni).
        /// </summary>
        public const string PathLinuxAsutpIni = PathLinuxKPR + "/" + FileAsutpIni;
        /// <summary>
        /// These three files carry the IVKE suffix and sit next to the plain events.tgz, events.tbl
        /// and tdiff.tbl in /KPR/BASE/JRN.
        /// </summary>
        public const string PathLinuxEventIvkeTgz = PathLinuxBaseJrn + "/eventsIVKE.tgz";
        public const string PathLinuxEventIvkeTbl = PathLinuxBaseJrn + "/eventsIVKE.tbl";
        public const string PathLinuxTdiffIvkeTbl = PathLinuxBaseJrn + "/tdiffIVKE.tbl";

        public const string PathLinuxEventTgz = PathLinuxBaseJrn + @"/events.tgz";
        public const string PathLinuxEventTbl = PathLinuxBaseJrn + @"/events.tbl";

        public const string PathLinuxTdiffTgz = PathLinuxBaseJrn + @"/tdiff.tgz";

        public const string PathLinuxTdiffTbl = PathLinuxBaseJrn + @"/tdiff.tbl";
        /// <summary>
        /// Each PKE measurement comes as a .bin and .html pair in /KPR/BASE/JRN, e.g.
        /// "/KPR/BASE/JRN/freq.bin" and "/KPR/BASE/JRN/freq.html".
        /// </summary>
        public const string PathLinuxPkeFreqBin = PathLinuxBaseJrn + @"/freq.bin";
        public const string PathLinuxPkeFreqHtml = PathLinuxBaseJrn + @"/freq.html";
        public const string PathLinuxPkeDiffBin = PathLinuxBaseJrn + @"/diff.bin";
        public const string PathLinuxPkeDiffHtml = PathLinuxBaseJrn + @"/diff.html";
        public const string PathLinuxPkeSinBin = PathLinuxBaseJrn + @"/sin.bin";
        public const string PathLinuxPkeSinHtml = PathLinuxBaseJrn + @"/sin.html";
        public const string PathLinuxPkeSymmBin = PathLinuxBaseJrn + @"/symm.bin";
        public const string PathLinuxPkeSymmHtml = PathLinuxBaseJrn + @"/symm.html";
        public const string PathLinuxPkeRmsBin = PathLinuxBaseJrn + @"/rms.bin";
        public const string PathLinuxPkeRmsHtml = PathLinuxBaseJrn + @"/rms.html";
        public const string PathLinuxPkeProtocolHtml = PathLinuxBaseJrn + @"/protocol.html";

        public const string PathLinuxEnlogIni = PathLinuxKPR + @"/enlog.ini";

        /// <summary>
        /// Resolves to "/KPR/BASE/CFG/table_addr.tar.gz"; the bare name
        /// FileLinuxAddressingTableTaddr uses the .taddr extension instead.
        /// </summary>
        public const string PathLinuxAddressingTables = PathLinuxBaseConfig + @"/table_addr.tar.gz";
        public const string PathLinuxAddrcnvCsv = PathLinuxBaseConfig + @"/addrcnv.1.csv";

        public const string PathLinuxSetsIed = PathLinuxBaseConfig + @"/iu_sets.tar.gz";
        public const string PathLinuxSetsIuUf = PathLinuxBaseConfig + @"/udiu.uf";

        public const string PathLinuxSetsLuchet = PathLinuxBaseConfig + @"/uchet_sets.tar.gz";

        public const string PathLinuxSetsTmBase = PathLinuxBaseConfig + @"/tm_base.tar.gz";

        /// <summary>
        /// The file names here repeat FileUdmp2uf and FileSetsmp02uf as literals, so renaming one
        /// of those constants does not change these paths.
        /// </summary>
        public const string PathLinuxUdmp2uf = PathLinuxBaseConfig + @"/udmp2.uf";

        public const string PathLinuxSetsmp02uf = PathLinuxBaseConfig + @"/setsmp02.uf";

        /// <summary>
        /// Uses the short .tgz extension, unlike the .tar.gz archives beside it;
        /// FileExtensionTarGZipShort and FileExtensionTarGZip name both forms.
        /// </summary>
        public const string PathLinuxSetsDio = PathLinuxBaseConfig  + @"/dio.tgz";

        public const string PathLinuxSetsDhcpConf = PathLinuxBaseConfig + @"/dhcp.conf";

        public const string PathLinuxSetsIecsetsBin = PathLinuxBaseConfig + @"/iecsets.bin";

        public const string PathLinuxSetsConfigJson = PathLinuxBaseConfig + @"/config.json";

        public const string PathLinuxSetsRequestedConfigJson = PathLinuxBaseConfig + @"/reqconfig.json";

        public const string PathLinuxSetsWritedConfigJson = PathLinuxBaseConfig + @"/writeconfig.json";

        public const string PathLinuxSetsModbusCsv = PathLinuxBaseConfig + @"/modbus.csv";

        public const string PathLinuxSetsNetConf = PathLinuxBaseConfig + @"/net.conf";

        public const string PathLinuxSetsRingXml = PathLinuxBaseConfig + @"/ring.xml";

        public const string PathLinuxSetsCfg61850 = PathLinuxBaseConfig + @"/cfg61850.tar.gz";

        public const string PathLinuxSwitchCsv = PathLinuxBaseConfig + @"/switch.csv";
        /// <summary>
        /// Resolves to "/KPR/BASE/CFG/melnoro.tar.gz", whereas the /TM family uses
        /// "/TM/melnoro.tgz" (PathQnxMelnoroTgz).
        /// </summary>
        public const string PathLinuxMelnoroTgz = PathLinuxBaseConfig + @"/melnoro.tar.gz";
        /// <summary>
        /// These /tmp paths are literals and do not use PathLinuxTmp, though they resolve under the
        /// same folder.
        /// </summary>
        public const string PathLinuxSystemCmdResult = @"/tmp/cmd_result.txt";

        public const string PathLinuxServiceCmdResult = @"/tmp/service_cmd_result.txt";

        /// <summary>
        /// путь к временному файлу скриптов на КП
        /// </summary>
        public const string PathLinuxSystemCmdScript = @"/tmp/cmd";

        /// <summary>
        /// These resolve to "/KPR/diag_srv", "/KPR/diag_srv.sh" and "/KPR/diagsrv_conf.xml". Unlike
        /// the V5/V7 diag-server paths above, they carry no family prefix.
        /// </summary>
        public const string PathLinuxDiagSrv = PathLinuxKPR + @"/" + FileLinuxDiagSrv;
        public const string PathLinuxDiagSrvScript = PathLinuxKPR + @"/" + FileLinuxDiagSrvScript;
        public const string PathLinuxDiagSrvConf = PathLinuxKPR + @"/" + FileLinuxDiagSrvConfig;

        public const string PathLinuxGSMConf = PathLinuxBaseConfig + @"/" + "gsm.conf";

        /// <summary>
        /// A concatenation of two literals, giving "/var/run/ppp_info".
        /// </summary>
        public const string PathLinuxGSMState = @"/var/run/ppp_" + "info";

        /// <summary>
        /// Relative, giving "V5/update.tgz" and "V7/update.tgz", while PathLinuxUpdateTgz places
        /// the same file name at "/tmp/update.tgz".
        /// </summary>
        public const string PathLinuxAppV5 = @"V5/" + FileNameUpdateTgz;

        public const string PathLinuxAppV7 = @"V7/" + FileNameUpdateTgz;

        /// <summary>
        /// путь к файлу update.tgz на КП
        /// </summary>
        public const string PathLinuxUpdateTgz = PathLinuxTmp + @"/" + FileNameUpdateTgz;

        /// <summary>
        /// A format string: string.Format(PathFileLinuxVersionTxtFormat, 5) gives
        /// "/KPR/version5.txt". FileLinuxUpdateVersionTxtFormat does the same under "/KPR/UPDATE".
        /// </summary>
        public const string PathFileLinuxVersionTxtFormat = PathLinuxKPR + @"/version{0}.txt";

        /// <summary>
        /// Resolves to "/KPR/BASE/JRN/tu.tar.gz". The uncompressed "/KPR/BASE/JRN/tu.tbl" is
        /// PathLinuxTUTbl, at the end of the next region.
        /// </summary>
        public const string PathLinuxJournalTUTarGz = PathLinuxBaseJrn + @"/" + FileLinuxJournalTUTarGz;

        /// <summary>
        /// Both stat paths are built from names declared in the next region, giving
        /// "/stat/istat.his" and "/stat/istat.bhis".
        /// </summary>
        public const string PathLinuxIstatHis = PathLinuxStat + @"/" + FileLinuxIstatHis;


        public const string PathLinuxIstatBHis = PathLinuxStat + @"/" + FileLinuxIstatBHis;

        #endregion

        #region Линух-файлы

        /// <summary>
        /// имя стат.файла в Линухе
        /// </summary>
        public const string FileLinuxIstatHis = "istat.his";

        public const string FileLinuxIstatBHis = "istat.bhis";

        /// <summary>
        /// файл конфигурации rc.conf
        /// </summary>
        public const string FileLinuxKPRRcConf = "rc.conf";

        /// <summary>
        /// файл конфигурации диагностического сервера диаг.сервера
        /// </summary>
        public const string FileLinuxDiagSrvConfig = "diagsrv_conf.xml";

        /// <summary>
        /// имя диаг.сервера, в ф7 файл запуска одинаков с именем сервера
        /// </summary>
        public const string FileLinuxDiagSrv = "diag_srv";

        /// <summary>
        /// Файл запуска диагностического сервера V5
        /// </summary>
        public const string FileLinuxDiagSrvInit = "diagsrv";

        /// <summary>
        /// Файл запуска диагностического сервера V7
        /// </summary>
        public const string FileLinuxS04DiagSrv = "S04diagsrv";

        /// <summary>
        /// Скрипт запуска диагностического сервера
        /// </summary>
        public const string FileLinuxDiagSrvScript = "diag_srv.sh";

        /// <summary>
        /// Файл базы конфигурации КП tm_base.xml
        /// </summary>
        public const string FileLinuxTmBaseXml = "tm_base.xml";

        /// <summary>
        /// Файл учета энергоресурса uchet.xml
        /// </summary>
        public const string FileLinuxUchetXml = "uchet.xml";

        /// <summary>
        /// Имя файла обновления программного обеспечения в лин. системе на УСПД
        /// </summary>
        public const string FileNameUpdateTgz = "update.tgz";

        /// <summary>
        /// A bare file name with no folder. The addressing-table archive PathLinuxAddressingTables
        /// is a separate .tar.gz file.
        /// </summary>
        public const string FileLinuxAddressingTableTaddr = "table_addr.taddr";

        /// <summary>
        /// имя файла версии итогового пакета
        /// </summary>
        public const string FileLinuxUpdateVersionTxtFormat = PathLinuxUpdate + @"/version{0}.txt";
        /// <summary>
        /// These bare names match the last segment of PathLinuxEventIvkeTbl, PathLinuxEventTbl and
        /// PathLinuxTdiffTbl. Those paths write the names as literals instead of using these
        /// constants.
        /// </summary>
        public const string FileLinuxEventIvkeTbl = "eventsIVKE.tbl";

        public const string FileLinuxEventTbl = @"events.tbl";

        public const string FileLinuxTdiffTbl = @"tdiff.tbl";

        public const string FileLinuxTUTbl = @"tu.tbl";

        public const string FileLinuxJournalTUTarGz = @"tu.tar.gz";

        /// <summary>
        /// Resolves to "/KPR/BASE/JRN/tu.tbl". It is built from FileLinuxTUTbl, so the name and the
        /// path stay in step.
        /// </summary>
        public const string PathLinuxTUTbl = PathLinuxBaseJrn + @"/" + FileLinuxTUTbl;

        #endregion

        #region ии 7 - пути и имена

        /// <summary>
        /// Roots of the Qnx-named paths; "/Rescue", "/ReFo" and "/home" are used as they stand, and
        /// no other constant here builds on them.
        /// </summary>
        public const string PathQnxRescue = @"/Rescue";

        public const string PathQnxVirtualFolderReFo = @"/ReFo";

        public const string PathQnxHome = @"/home";

        /// <summary>
        /// A relative folder name with no slash; PathQnxSoftwarePartsDestFolder joins it to /tmp as
        /// "/tmp/SWParts".
        /// </summary>
        public const string PathQnxSoftwareParts = @"SWParts";

        public const string PathQnxBin = @"/bin";

        /// <summary>
        /// The Slash variants end in "/" so names can be appended directly; for example,
        /// PathQnxBinVdir is "/bin/vdir".
        /// </summary>
        public const string PathQnxBinSlash = PathQnxBin + "/";

        public const string PathQnxBinVdir = PathQnxBinSlash + FileQnxVdir;
        /// <summary>
        /// Refers to PathQnxTmp, declared further down, and resolves to "/tmp/vdir"; a third copy
        /// of vdir is "/ram/vdir".
        /// </summary>
        public const string PathQnxTmpVdir = PathQnxTmp + "/" + FileQnxVdir;

        public const string PathQnxIndev = @"/InDev";

        public const string PathQnxIndevSlash = PathQnxIndev + @"/";

        public const string PathQnxAsutpIni = PathQnxIndevSlash + FileAsutpIni;
        
        public const string PathQnxRam = @"/ram";

        public const string PathQnxRamSlash = PathQnxRam + "/";

        public const string PathQnxRamSupport = PathQnxRamSlash + "support";

        public const string PathQnxRamVdir = PathQnxRamSlash + FileQnxVdir;

        /// <summary>
        /// Resolves to "/ram/ph_infoScript.cmd". The same script names also exist under /tmp
        /// (PathQNXInfoScript, PathQNXPredScript), so callers must pick the folder.
        /// </summary>
        public const string PathQNXRamInfoScript = PathQnxRam + "/" + "ph_infoScript.cmd";

        public const string PathQNXRamPredScript = PathQnxRam + "/" + "ph_predScript.cmd";

        public const string PathQnxCurrentData = PathQnxRam + "/" + "current.data";

        /// <summary>
        /// Resolves to "/ram/newboot", using the bare name FileQnxNewboot.
        /// </summary>
        public const string PathQnxNewboot = PathQnxRam + "/" + FileQnxNewboot;

        /// <summary>
        /// Root of the /TM tree. PathQnxTmSlash adds the slash, so the many .ini, .uf and .csv
        /// paths below are simply "/TM/" plus a name, e.g. "/TM/uspd.ini".
        /// </summary>
        public const string PathQnxTm = @"/TM";

        public const string PathQnxTmSlash = PathQnxTm + @"/";

        /// <summary>
        /// Resolves to "/TM/JRN" with no trailing slash; the journal files further down write
        /// "JRN/" into their own literals instead of using it.
        /// </summary>
        public const string PathQnxTmJrn = PathQnxTmSlash + @"JRN";

        public const string PathQnxTmCfg = PathQnxTmSlash + @"CFG";

        public const string PathQnxTmUpdateScript = PathQnxTmSlash + @"update.sh";

        public const string PathQnxTmUpdateScriptResult = PathQnxTmSlash + @"update.res";

        public const string PathQnxAccsrvIni = PathQnxTmSlash + "accsrv.ini";

        public const string PathQnxAddrconvIni = PathQnxTmSlash + "addrconv.ini";

        public const string PathQnxArchIni = PathQnxTmSlash + "arch.ini";

        public const string PathQnxCalculateCsv = PathQnxTmSlash + "calculate.csv";

        public const string PathQnxCanIni = PathQnxTmSlash + "can.ini";

        public const string PathQnxCntCfg = PathQnxTmSlash + "cnt.cfg";

        public const string PathQnxConfigDatArh = PathQnxTmSlash + "config.dat.arh";

        public const string PathQnxConfigIni = PathQnxTmSlash + "config.ini";

        public const string PathQnxDevsIedCsv = PathQnxTmSlash + "devs.ied.csv";

        public const string PathQnxDevs0Csv = PathQnxTmSlash + "devs.0.csv";

        public const string PathQnxDevs1Csv = PathQnxTmSlash + "devs.1.csv";

        public const string PathQnxDevs1CentersCsv = PathQnxTmSlash + "c.devs.1.csv";

        public const string PathQnxDevs8Csv = PathQnxTmSlash + "devs.8.csv";

        public const string PathQnxFilesrvIni = PathQnxTmSlash + "filesrv.ini";

        public const string PathQnxEmbIni = PathQnxTmSlash + "emb.ini";

        public const string PathQnxEnlogIni = PathQnxTmSlash + "enlog.ini";

        public const string PathQnxEventsIni = PathQnxTmSlash + "events.ini";

        public const string PathQnxGodblessIni = PathQnxTmSlash + "godbless.ini";

        public const string PathQnxHardwareIni = PathQnxTmSlash + "hardware.ini";

        public const string PathQnxHiLinkIni = PathQnxTmSlash + "hilink.ini";

        public const string PathQnxHotserver = PathQnxTmSlash + "hotserver";

        public const string PathQnxHotserverIni = PathQnxTmSlash + "hotserver.ini";

        public const string PathQnxIeccfgIni = PathQnxTmSlash + "ieccfg.ini";

        public const string PathQnxIecdefsIni = PathQnxTmSlash + "iecdefs.ini";

        public const string PathQnxInEventIni = PathQnxTmSlash + "in_event.ini";

        public const string PathQnxInoutIedCsv = PathQnxTmSlash + "inout.ied.csv";

        public const string PathQnxInoutKpCsv = PathQnxTmSlash + "inout.kp.csv";

        public const string PathQnxInoutTmCsv = PathQnxTmSlash + "inout.tm.csv";

        public const string PathQnxMelnoroUtil = PathQnxTmSlash + FileQnxMelnoroUtil;

        public const string PathQnxMelnoroTgz = PathQnxTmSlash + "melnoro.tgz";

        public const string PathQnxJcdIni = PathQnxTmSlash + "jcd.ini";

        public const string PathQnxLinkIni = PathQnxTmSlash + "link.ini";

        public const string PathQnxLogpathIni = PathQnxTmSlash + "logpath.ini";

        public const string PathQnxMaxtimeIni = PathQnxTmSlash + "maxtime.ini";

        public const string PathQnxModemIni = PathQnxTmSlash + "modem.ini";

        /// <summary>
        /// Resolves to "/TM/econt.tbl". The Old suffix separates it from PathQnxEcontTbl, which
        /// points to "/TM/JRN/econt.tbl".
        /// </summary>
        public const string PathQnxOldEcontTbl = PathQnxTmSlash + "econt.tbl";

        public const string PathQnxPrdataIni = PathQnxTmSlash + "prdata.ini";

        public const string PathQnxPrvIni = PathQnxTmSlash + "prv.ini";

        public const string PathQnxRducfgIni = PathQnxTmSlash + "rducfg.ini";

        public const string PathQnxRdulogIni = PathQnxTmSlash + "rdulog.ini";

        public const string PathQnxScntCfg = PathQnxTmSlash + "scnt.cfg";

        public const string PathQnxSetsmp02uf = PathQnxTmSlash + "setsmp02.uf";

        public const string PathQnxUchetIni = PathQnxTmSlash + "uchet.ini";

        public const string PathQnxUdmp2uf = PathQnxTmSlash + "udmp2.uf";

        public const string PathQnxUdiuUf = PathQnxTmSlash + "udiu.uf";

        public const string PathQnxUdiuUfb = PathQnxTmSlash + "udiu.ufb";

        public const string PathQnxUduchetUf = PathQnxTmSlash + "uduchet.uf";

        public const string PathQnxUdteploUf = PathQnxTmSlash + "udteplo.uf";

        public const string PathQnxUdcp2Uf = PathQnxTmSlash + "udcp2.uf";

        public const string PathQnxUtitUf = PathQnxTmSlash + "utit.uf";

        public const string PathQnxUts3Uf = PathQnxTmSlash + "uts3.uf";

        public const string PathQnxUtsUf = PathQnxTmSlash + "uts.uf";

        public const string PathQnxUtuUf = PathQnxTmSlash + "utu.uf";

        public const string PathQnxUtiUf = PathQnxTmSlash + "uti.uf";

        public const string PathQnxUtii2Uf = PathQnxTmSlash + "utii2.uf";

        public const string PathQnxUspdIni = PathQnxTmSlash + "uspd.ini";

        /// <summary>
        /// A format string: string.Format(PathQnxUtstiiCfg, 2) gives "/TM/utstii2.cfg".
        /// </summary>
        public const string PathQnxUtstiiCfg = PathQnxTmSlash + @"utstii{0}.cfg";

        /// <summary>
        /// time.csv and its .bak sit directly under /TM; the same names under /TM/JRN are
        /// PathQnxTimeCsv and PathQnxTimeCsvBackup.
        /// </summary>
        public const string PathQnxTimeCsvOld = PathQnxTmSlash + "time.csv";

        public const string PathQnxTimeCsvOldBackup = PathQnxTmSlash + "time.csv.bak";

        public const string PathQnxTrdtIni = PathQnxTmSlash + "trdt.ini";
        
        /// <summary>
        /// Two files in the teplo.dir subfolder: "/TM/teplo.dir/teplo.ini" and
        /// "/TM/teplo.dir/meters.ini".
        /// </summary>
        public const string PathQnxTeploIni = PathQnxTmSlash + @"teplo.dir/teplo.ini";
        
        public const string PathQnxMetersIni = PathQnxTmSlash + @"teplo.dir/meters.ini";

        /// <summary>
        /// The Old tdiff.tbl and diag.csv paths sit directly in /TM, whereas their counterparts
        /// below add "JRN/", e.g. "/TM/JRN/diag.csv".
        /// </summary>
        public const string PathQnxTdiffTblOld = PathQnxTmSlash + "tdiff.tbl";

        public const string PathQnxDiagCsvOld = PathQnxTmSlash + "diag.csv";

        public const string PathQnxDiagCsvBackupOld = PathQnxTmSlash + "diag.csv.bak";

        public const string PathQnxCRoute = PathQnxTmSlash + FileQnxCRoute;

        public const string PathQnxVer = PathQnxTmSlash + "ver";

        public const string PathQnxEcontTbl = PathQnxTmSlash + @"JRN/econt.tbl";

        public const string PathQnxTimeCsv = PathQnxTmSlash + @"JRN/time.csv";

        public const string PathQnxTimeCsvBackup = PathQnxTmSlash + @"JRN/time.csv.bak";

        public const string PathQnxTdiffTbl = PathQnxTmSlash + @"JRN/tdiff.tbl";
        
        public const string PathQnxTUCsv = PathQnxTmSlash + @"JRN/tu.csv";
        
        public const string PathQnxDiagCsv = PathQnxTmSlash + @"JRN/diag.csv";

        public const string PathQnxDiagCsvBackup = PathQnxTmSlash + @"JRN/diag.csv.bak";

        public const string PathQnxEtc = @"/etc";

        public const string PathQnxEtcSlash = PathQnxEtc + @"/";

        /// <summary>
        /// Resolves to "/etc/config/sysinit.1"; PathQnxSysinit gives "/etc/config/sysinit".
        /// </summary>
        public const string PathQnxSysinitDotOne = PathQnxEtcSlash + @"config/" + FileQnxSysinitDotOne;

        public const string PathQnxSysinit = PathQnxEtcSlash + @"config/" + FileQnxSysinit;

        public const string PathQnxUserinit = PathQnxEtcSlash + "userinit";

        public const string PathQnxShadow = PathQnxEtcSlash + "shadow";

        public const string PathQnxAppinit = PathQnxEtcSlash + "appinit";

        public const string PathQnxMP = PathQnxEtcSlash + "mp";

        public const string PathQnxNetstart = PathQnxEtcSlash + FileQnxNetstart;

        public const string PathQnxNetstartOptions = PathQnxEtcSlash + @"netstartOptions";

        public const string PathQnxTmpUpdate = @"/tmp_update";

        public const string PathQnxTmpUpdateSlash = PathQnxTmpUpdate + @"/";

        public const string PathQnxTmp = @"/tmp";

        public const string PathQnxTmpSlash = PathQnxTmp + "/";

        public const string PathQnxFirmwareTGZ = PathQnxTmp + "/" + FileQnxFirmwareTGZ;

        public const string PathQnxSystemTGZ = PathQnxTmp + "/" + FileQnxSystemTGZ;

        /// <summary>
        /// Joins "/tmp" with "/TM/" and "CFG/", giving "/tmp/TM/CFG/system.tar.gz", while
        /// PathQnxSystemTGZ is "/tmp/system.tar.gz".
        /// </summary>
        public const string PathQnxTmpCfgSystemTGZ = PathQnxTmp + PathQnxTmSlash + @"CFG/" + FileQnxSystemTGZ;
        
        public const string PathQnxStatusUpdateRes = PathQnxTmp + "/" + FileQnxStatusUpdateRes;

        public const string PathQnxSoftwarePartsDestFolder = PathQnxTmp + "/" + PathQnxSoftwareParts;
        
        /// <summary>
        /// The ph_*.cmd script paths all resolve under /tmp, e.g. "/tmp/ph_factory.cmd".
        /// ph_crcScript, ph_postScript and the factory pair have no /ram counterpart here.
        /// </summary>
        public const string PathQNXInfoScript = PathQnxTmp + "/" + "ph_infoScript.cmd";

        public const string PathQNXCrcScript = PathQnxTmp + "/" + "ph_crcScript.cmd";

        public const string PathQNXPredScript = PathQnxTmp + "/" + "ph_predScript.cmd";

        public const string PathQNXPostScript = PathQnxTmp + "/" + "ph_postScript.cmd";

        public const string PathQNXPredFactoryScript = PathQnxTmp + "/" + "ph_factory.cmd";

        public const string PathQNXPostFactoryScript = PathQnxTmp + "/" + "ph_factoryFinish.cmd";

        public const string PathQNXPrepareNotSafeScript = PathQnxTmp + "/" + "ph_infoScript_not_safe.cmd";

        /// <summary>
        /// Has no extension and resolves to "/tmp/check_tm_1csv".
        /// </summary>
        public const string PathQNXCheckTM1Csv = PathQnxTmp + "/" + "check_tm_1csv";

        /// <summary>
        /// The report and config folders are under /tmp. diskInfo.txt goes in the report folder:
        /// "/tmp/MelnoroRep/diskInfo.txt".
        /// </summary>
        public const string PathQNXReportDir = PathQnxTmp + "/" + "MelnoroRep";

        /// <summary>
        /// Resolves to "/tmp/MelnoroCfg", a sibling of the report folder.
        /// </summary>
        public const string PathQNXCfgDir = PathQnxTmp + "/" + "MelnoroCfg"; 

        public const string PathQNXDiskInfo = PathQNXReportDir + "/" + FileQnxDiskInfo;

        /// <summary>
        /// A bare script name with no folder attached.
        /// </summary>
        public const string FileQnxBackgroundScript = "script.run";

        /// <summary>
        /// имя файла текущего статуса обновления
        /// </summary>
        public const string FileQnxStatusUpdateRes = "ph_update.res";

        /// <summary>
        /// имя файла прошивки после отфильтровки обновления
        /// </summary>
        public const string FileQnxFirmwareTGZ = "ph_firmware.tar.gz";

        public const string FileQnxNewboot = "newboot";

        /// <summary>
        /// Bare names; FileQnxMelnoroUtil gives PathQnxMelnoroUtil as "/TM/melnoro".
        /// </summary>
        public const string FileQnxMelnoroUtil = "melnoro";
        public const string FileQnxUmountUtil = "umount";

        public const string FileQnxDiskInfo = "diskInfo.txt";

        public const string FileQnxNetstart = "netstart";

        public const string FileQnxFilesrvIni = "filesrv.ini";

        public const string FileQnxUpdaterIni = "updater.ini";

        public const string FileQnxHardwareIni = "hardware.ini";

        public const string FileQnxIecdefsIni = "iecdefs.ini";
        
        public const string FileQnxDevs2Csv = "devs.2.csv";

        public const string FileQnxDevs8Csv = "devs.8.csv";

        public const string FileQnxCRoute = "croute";

        public const string FileQnxVdir = "vdir";

        public const string FileQnxSystemTGZ = "system.tar.gz";

        public const string FileQnxSystemTAR = "system.tar";

        public const string FileQnxUdiuUf = "udiu.uf";

        public const string FileQnxUdiuUfb = "udiu.ufb";

        public const string FileQnxUduchetUf = "uduchet.uf";

        public const string FileQnxUdteploUf = "udteplo.uf";

        public const string FileQnxUdcp2Uf = "udcp2.uf";

        public const string FileQnxUtitUf = "utit.uf";

        public const string FileQnxUts3Uf = "uts3.uf";

        public const string FileQnxUtsUf = "uts.uf";

        public const string FileQnxUtuUf = "utu.uf";

        public const string FileQnxUtiUf = "uti.uf";

        public const string FileQnxUtii2Uf = "utii2.uf";
        
        public const string FileQnxCurrentData = "current.data";

        /// <summary>
        /// Unlike the other File names, it starts with a slash, so it is already the absolute path
        /// "/.boot".
        /// </summary>
        public const string FileQnxInfoBoot = @"/.boot";

        public const string FileQnxCntCfg = "cnt.cfg";

        public const string FileQnxSysinit = "sysinit";

        public const string FileQnxSysinitDotOne = "sysinit.1";

        /// <summary>
        /// PathQnxTMDebug ends in a slash. The TU log paths next to it repeat the "/TM/logs/"
        /// prefix as literals instead of building on it or on PathQnxTmSlash.
        /// </summary>
        public const string PathQnxTMDebug = @"/TM/logs/";
        public const string PathQnxDebugTU = @"/TM/logs/tulog.txt";
        public const string PathQnxDebugTU84 = @"/TM/logs/tulog84.txt";
        #endregion

        #region Виндовс-файлы и -пути

        /// <summary>
        /// A bare stylesheet name with no folder.
        /// </summary>
        public const string FileWindowsEventsStylesCSS = "styles.css";
        /// <summary>
        /// Общий путь для проектов
        /// </summary>
        public const string PathWindowsMelnoroCommon = @"Valnevia\Melnoro\";

        /// <summary>
        /// Differs from PathWindowsMelnoroCommon in letter case and in having no trailing
        /// backslash. The Osc and Files paths below build on this one, so each adds its own leading
        /// "\".
        /// </summary>
        public const string PathWindowsMelnoro = @"VALNEVIA\Melnoro";
		
         public const string PathWindowsOscillograms = PathWindowsMelnoro + @"\Osc";
         
         /// <summary>
         /// Resolves to "VALNEVIA\Melnoro\Files", just as PathWindowsOscillograms gives
         /// "VALNEVIA\Melnoro\Osc". The Windows paths here are relative, with no drive or root.
         /// </summary>
         public const string PathWindowsFiles = PathWindowsMelnoro + @"\Files";
         /// <summary>
         /// Resolves to "VALNEVIA\Melnoro\Files\Events".
         /// </summary>
         public const string PathWindowsFilesEvents = PathWindowsFiles + @"\Events";

        /// <summary>
        /// имя файла конфигурации проекта в модуле администратора BD
        /// </summary>
        public const string FileWindowsProjectCfg = "Project.config";

        /// <summary>
        /// Resolves to "Valnevia\Melnoro\Project.config", a relative path.
        /// </summary>
        public const string FilePathWindowsProjectCfg = @"Valnevia\Melnoro\" + FileWindowsProjectCfg;

        #endregion

    }
}
