/*
 * Holds process names as compile-time string constants. Code in other assemblies copies these
 * values in when it is compiled, so changing one means rebuilding that code. For example,
 * ProcessAccsrv shares its name with the accsrv.ini file that AccsrvIni reads and writes.
 */
namespace Melnoro.CfgFiles
{
    /// <summary>
    /// Имена задач
    /// </summary>
    public static class ProcessQnx
    {
        public const string ProcessSpvis = "spvis";
        public const string ProcessTstii = "tstii";
        public const string ProcessLcd = "lcd";
        public const string ProcessSbor = "sbor";
        public const string ProcessAccsrv = "accsrv";
        public const string ProcessMsgdt = "msgdt";
        public const string ProcessFscn = "fscn";
        public const string ProcessTmm = "tmm";
        public const string ProcessArchmq = "archmq";
        public const string ProcessEventmq = "eventmq";
        public const string ProcessAutodetect = "autodetect";
        public const string ProcessAuth = "auth";
        public const string ProcessAccsrv_os = "accsrv_os";
        public const string ProcessAccsrv_ns = "accsrv_ns";
        public const string ProcessJcd = "jcd";
        /// <summary>
        /// This value starts with a capital letter, unlike the others. C# string equality is
        /// case-sensitive, so the exact casing must be kept.
        /// </summary>
        public const string ProcessTeplo2 = "Teplo2";
        public const string ProcessPrdata = "prdata";
        public const string ProcessTrdt = "trdt";
        public const string ProcessNtpclient = "ntpclient";
        public const string ProcessIec104 = "iec104";
        public const string ProcessTcp2Serial = "tcp2serial";
        public const string ProcessPrii41 = "prii41";
        public const string ProcessXi41 = "xi41";
        public const string ProcessStacan = "stacan";
        public const string ProcessRuncmd = "runcmd";
        public const string ProcessHotserver = "hotserver";
        public const string ProcessRsync = "rsync";
        public const string ProcessArk2frvr = "ark2frvr";
        public const string ProcessRtc_dff = "rtc_dff";
        public const string ProcessSvcon = "svcon";
        public const string ProcessTrm = "trm";
        public const string ProcessRch = "rch";
        public const string ProcessSparkwdt = "sparkwdt";
        public const string ProcessEmb = "emb";
        public const string ProcessTm = "tm";
        public const string ProcessTmiec = "tmiec";
        public const string ProcessIecdisp = "iecdisp";
        public const string ProcessFilesrv = "filesrv";
        public const string ProcessTransfil = "transfil";
        public const string ProcessGt_shst = "gt_shst";
    }
}
