/*
 * Setting names visible only inside this assembly, numbered implicitly from 0 in the order they
 * are declared.
 */
namespace Melnoro.CfgFiles.Common.Wrappers.MelnoroProject
{
  internal enum SettingName
  {
    /// <summary>
    /// Comes first so it takes 0, the value a SettingName has when left unassigned.
    /// </summary>
    Undefined,
    /// <summary>
    /// The values are implicit, so inserting a member shifts every later number; if these numbers
    /// are stored, add new names only at the end.
    /// </summary>
    WritePrdataIni,
    WriteInoutCsv,
    WriteRducfgIni,
    WriteHotserverIni,
    WriteEventsIni,
    WriteArchIni,
    WriteAccsrvIni,
    WriteLinkIni,
    WriteGodblessIni,
    WriteSysinit,
    WriteHardwareIni,
    OrderByValueRducfg,
    WriteAddrconvIni,
    AppConfig_Language,
    AppConfig_IU,
    AppConfig_CEE,
    AppConfig_Teplo,
    AppConfig_TM,
    AppConfig_Other,
    AppConfig_TuClearEvents,
    AppConfig_LogAddressSpace,
    AppConfig_Diagnostic,
    AppConfig_SeparateInternalAddresses,
    AppConfig_OscillogramPath,
    AppConfig_Protocol_IEC60870_T0_MS,
    AppConfig_Protocol_IEC60870_T1_MS,
    AppConfig_Protocol_IEC60870_T2_MS,
    AppConfig_Protocol_IEC60870_T3_MS,
    AppConfig_Protocol_TCP_Timeout_MS,
    AppConfig_Protocol_FTP_PortNumber,
    AppConfig_Protocol_Telnet_PortNumber,
    AppConfig_DebugCurrentData,
    AppConfig_LogIEC60870Level,
    AppConfig_Protocol_IEC60870_NumberK,
    AppConfig_Protocol_IEC60870_NumberW,
    AppConfig_OPCChannelV5_Host,
    AppConfig_OPCChannelV5_PortNumber
  }
}
