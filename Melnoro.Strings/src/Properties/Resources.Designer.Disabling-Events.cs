namespace Melnoro.Strings.Properties {
    
    
    public partial class Resources {
        
        public static string DisablingHotStandbyModeForBackupController {
            get {
                return ResourceManager.GetString("DisablingHotStandbyModeForBackupController", resourceCulture);
            }
        }
        
        public static string DisablingHotStandbyModeForPrimaryController {
            get {
                return ResourceManager.GetString("DisablingHotStandbyModeForPrimaryController", resourceCulture);
            }
        }
        
        public static string DiscoverLocation {
            get {
                return ResourceManager.GetString("DiscoverLocation", resourceCulture);
            }
        }
        
        public static string DiskCapacityForArchives {
            get {
                return ResourceManager.GetString("DiskCapacityForArchives", resourceCulture);
            }
        }
        
        public static string DiskCapacityForDataQueues {
            get {
                return ResourceManager.GetString("DiskCapacityForDataQueues", resourceCulture);
            }
        }
        
        public static string DiskCapacityForDebugFiles {
            get {
                return ResourceManager.GetString("DiskCapacityForDebugFiles", resourceCulture);
            }
        }
        
        public static string DiskManager {
            get {
                return ResourceManager.GetString("DiskManager", resourceCulture);
            }
        }
        
        public static string DiskSpaceForLogFiles {
            get {
                return ResourceManager.GetString("DiskSpaceForLogFiles", resourceCulture);
            }
        }
        
        public static string DLMS {
            get {
                return ResourceManager.GetString("DLMS", resourceCulture);
            }
        }
        
        public static string DLMSCommunicationChannelSettings {
            get {
                return ResourceManager.GetString("DLMSCommunicationChannelSettings", resourceCulture);
            }
        }
        
        public static string DNSName {
            get {
                return ResourceManager.GetString("DNSName", resourceCulture);
            }
        }
        
        public static string DoNotGiveUp {
            get {
                return ResourceManager.GetString("DoNotGiveUp", resourceCulture);
            }
        }
        
        public static string DontSave {
            get {
                return ResourceManager.GetString("DontSave", resourceCulture);
            }
        }
        
        public static string DownloadingSelectedWaveform {
            get {
                return ResourceManager.GetString("DownloadingSelectedWaveform", resourceCulture);
            }
        }
        
        public static string DownloadingSystemSoftwareArchive {
            get {
                return ResourceManager.GetString("DownloadingSystemSoftwareArchive", resourceCulture);
            }
        }
        
        public static string DTSIUControl {
            get {
                return ResourceManager.GetString("DTSIUControl", resourceCulture);
            }
        }
        
        public static string DTUControllerControl {
            get {
                return ResourceManager.GetString("DTUControllerControl", resourceCulture);
            }
        }
        
        public static string DTUIUControl {
            get {
                return ResourceManager.GetString("DTUIUControl", resourceCulture);
            }
        }
        
        public static string Duplicate {
            get {
                return ResourceManager.GetString("Duplicate", resourceCulture);
            }
        }
        
        public static string DurationOfSessionMeter {
            get {
                return ResourceManager.GetString("DurationOfSessionMeter", resourceCulture);
            }
        }
        
        public static string EditorTemplatesIU {
            get {
                return ResourceManager.GetString("EditorTemplatesIU", resourceCulture);
            }
        }
        
        public static string ElectricityAccounting {
            get {
                return ResourceManager.GetString("ElectricityAccounting", resourceCulture);
            }
        }
        
        public static string ElectricityMeter {
            get {
                return ResourceManager.GetString("ElectricityMeter", resourceCulture);
            }
        }
        
        public static string ElectricityMeterParameters {
            get {
                return ResourceManager.GetString("ElectricityMeterParameters", resourceCulture);
            }
        }
        
        public static string ElectricityMetersSoftware {
            get {
                return ResourceManager.GetString("ElectricityMetersSoftware", resourceCulture);
            }
        }
        
        public static string ElectricityMetersTime {
            get {
                return ResourceManager.GetString("ElectricityMetersTime", resourceCulture);
            }
        }
        
        public static string EmergencyPriorityQueueSize {
            get {
                return ResourceManager.GetString("EmergencyPriorityQueueSize", resourceCulture);
            }
        }
        
        public static string Empty {
            get {
                return ResourceManager.GetString("Empty", resourceCulture);
            }
        }
        
        public static string Enable {
            get {
                return ResourceManager.GetString("Enable", resourceCulture);
            }
        }
        
        public static string EnableAckQueue {
            get {
                return ResourceManager.GetString("EnableAckQueue", resourceCulture);
            }
        }
        
        public static string EnableHotStandby {
            get {
                return ResourceManager.GetString("EnableHotStandby", resourceCulture);
            }
        }
        
        public static string EnableHotStandbyShort {
            get {
                return ResourceManager.GetString("EnableHotStandbyShort", resourceCulture);
            }
        }
        
        public static string Enabling {
            get {
                return ResourceManager.GetString("Enabling", resourceCulture);
            }
        }
        
        public static string EnablingHotStandbyModeForBackupController {
            get {
                return ResourceManager.GetString("EnablingHotStandbyModeForBackupController", resourceCulture);
            }
        }
        
        public static string EnablingHotStandbyModeForPrimaryController {
            get {
                return ResourceManager.GetString("EnablingHotStandbyModeForPrimaryController", resourceCulture);
            }
        }
        
        public static string Envelopes {
            get {
                return ResourceManager.GetString("Envelopes", resourceCulture);
            }
        }
        
        public static string ErrorMsgSaveInRegistry {
            get {
                return ResourceManager.GetString("ErrorMsgSaveInRegistry", resourceCulture);
            }
        }
        
        public static string ErrorReadingConfiguration {
            get {
                return ResourceManager.GetString("ErrorReadingConfiguration", resourceCulture);
            }
        }
        
        public static string ErrorReadingConfigurationTemplate {
            get {
                return ResourceManager.GetString("ErrorReadingConfigurationTemplate", resourceCulture);
            }
        }
        
        public static string Ethernet {
            get {
                return ResourceManager.GetString("Ethernet", resourceCulture);
            }
        }
        
        public static string EthernetConnection {
            get {
                return ResourceManager.GetString("EthernetConnection", resourceCulture);
            }
        }
        
        public static string EthernetRoutes {
            get {
                return ResourceManager.GetString("EthernetRoutes", resourceCulture);
            }
        }
        
        public static string EventLogDetails {
            get {
                return ResourceManager.GetString("EventLogDetails", resourceCulture);
            }
        }
        
        public static string EventLogs {
            get {
                return ResourceManager.GetString("EventLogs", resourceCulture);
            }
        }
        
        public static string Events {
            get {
                return ResourceManager.GetString("Events", resourceCulture);
            }
        }
        
        public static string EventsCEEChange_Period {
            get {
                return ResourceManager.GetString("EventsCEEChange_Period", resourceCulture);
            }
        }
        
        public static string EventsCEEChangeID_CEE {
            get {
                return ResourceManager.GetString("EventsCEEChangeID_CEE", resourceCulture);
            }
        }
        
        public static string EventsCEEChannelBusy {
            get {
                return ResourceManager.GetString("EventsCEEChannelBusy", resourceCulture);
            }
        }
        
        public static string EventsCEECorrSetsCEE {
            get {
                return ResourceManager.GetString("EventsCEECorrSetsCEE", resourceCulture);
            }
        }
        
        public static string EventsCEECurProfCEE {
            get {
                return ResourceManager.GetString("EventsCEECurProfCEE", resourceCulture);
            }
        }
        
        public static string EventsCEEDelUst {
            get {
                return ResourceManager.GetString("EventsCEEDelUst", resourceCulture);
            }
        }
        
        public static string EventsCEEDiff5sec {
            get {
                return ResourceManager.GetString("EventsCEEDiff5sec", resourceCulture);
            }
        }
        
        public static string EventsCEEErrChanlCounter {
            get {
                return ResourceManager.GetString("EventsCEEErrChanlCounter", resourceCulture);
            }
        }
        
        public static string EventsCEEErrComPort {
            get {
                return ResourceManager.GetString("EventsCEEErrComPort", resourceCulture);
            }
        }
        
        public static string EventsCEEErrConvExtProf {
            get {
                return ResourceManager.GetString("EventsCEEErrConvExtProf", resourceCulture);
            }
        }
        
        public static string EventsCEEErrCounter {
            get {
                return ResourceManager.GetString("EventsCEEErrCounter", resourceCulture);
            }
        }
        
        public static string EventsCEEErrCounter_FmtCmd {
            get {
                return ResourceManager.GetString("EventsCEEErrCounter_FmtCmd", resourceCulture);
            }
        }
        
        public static string EventsCEEErrCounter_NoRun {
            get {
                return ResourceManager.GetString("EventsCEEErrCounter_NoRun", resourceCulture);
            }
        }
        
        public static string EventsCEEErrCounter_NoSupportCmd {
            get {
                return ResourceManager.GetString("EventsCEEErrCounter_NoSupportCmd", resourceCulture);
            }
        }
        
        public static string EventsCEEErrCounter_ParUnknw {
            get {
                return ResourceManager.GetString("EventsCEEErrCounter_ParUnknw", resourceCulture);
            }
        }
        
        public static string EventsCEEErrCounterProf {
            get {
                return ResourceManager.GetString("EventsCEEErrCounterProf", resourceCulture);
            }
        }
        
        public static string EventsCEEErrDemands {
            get {
                return ResourceManager.GetString("EventsCEEErrDemands", resourceCulture);
            }
        }
        
        public static string EventsCEEErrDevClock {
            get {
                return ResourceManager.GetString("EventsCEEErrDevClock", resourceCulture);
            }
        }
        
        public static string EventsCEEErrEEPROM {
            get {
                return ResourceManager.GetString("EventsCEEErrEEPROM", resourceCulture);
            }
        }
        
        public static string EventsCEEErrInclusion {
            get {
                return ResourceManager.GetString("EventsCEEErrInclusion", resourceCulture);
            }
        }
        
        public static string EventsCEEErrLowVoltageBat {
            get {
                return ResourceManager.GetString("EventsCEEErrLowVoltageBat", resourceCulture);
            }
        }
        
        public static string EventsCEEErrMem {
            get {
                return ResourceManager.GetString("EventsCEEErrMem", resourceCulture);
            }
        }
        
        public static string EventsCEEErrNoAnswer {
            get {
                return ResourceManager.GetString("EventsCEEErrNoAnswer", resourceCulture);
            }
        }
        
        public static string EventsCEEErrNoData {
            get {
                return ResourceManager.GetString("EventsCEEErrNoData", resourceCulture);
            }
        }
        
        public static string EventsCEEErrNotLevelAccess {
            get {
                return ResourceManager.GetString("EventsCEEErrNotLevelAccess", resourceCulture);
            }
        }
        
        public static string EventsCEEErrParamCounter {
            get {
                return ResourceManager.GetString("EventsCEEErrParamCounter", resourceCulture);
            }
        }
        
        public static string EventsCEEErrPLC {
            get {
                return ResourceManager.GetString("EventsCEEErrPLC", resourceCulture);
            }
        }
        
        public static string EventsCEEErrPO_Algorithm {
            get {
                return ResourceManager.GetString("EventsCEEErrPO_Algorithm", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_FmtAns {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_FmtAns", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_LenAns {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_LenAns", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_LenData {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_LenData", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_NoOpenSes {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_NoOpenSes", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_NoRun {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_NoRun", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_ParUnknw {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_ParUnknw", resourceCulture);
            }
        }
        
        public static string EventsCEEErrProtIED_SetPacket {
            get {
                return ResourceManager.GetString("EventsCEEErrProtIED_SetPacket", resourceCulture);
            }
        }
        
        public static string EventsCEEErrReadDBase {
            get {
                return ResourceManager.GetString("EventsCEEErrReadDBase", resourceCulture);
            }
        }
        
        public static string EventsCEEErrRecBase {
            get {
                return ResourceManager.GetString("EventsCEEErrRecBase", resourceCulture);
            }
        }
        
        public static string EventsCEEErrRecFile {
            get {
                return ResourceManager.GetString("EventsCEEErrRecFile", resourceCulture);
            }
        }
        
        public static string EventsCEEErrSetupCEE {
            get {
                return ResourceManager.GetString("EventsCEEErrSetupCEE", resourceCulture);
            }
        }
        
        public static string EventsCEEErrStructAnswer {
            get {
                return ResourceManager.GetString("EventsCEEErrStructAnswer", resourceCulture);
            }
        }
        
        public static string EventsCEEErrTime {
            get {
                return ResourceManager.GetString("EventsCEEErrTime", resourceCulture);
            }
        }
        
        public static string EventsCEEEvEndFindTask {
            get {
                return ResourceManager.GetString("EventsCEEEvEndFindTask", resourceCulture);
            }
        }
        
        public static string EventsCEEEvStartFindTask {
            get {
                return ResourceManager.GetString("EventsCEEEvStartFindTask", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPActionKP_ChangeCfgHardType {
            get {
                return ResourceManager.GetString("EventsCEEGRPActionKP_ChangeCfgHardType", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPActionKP_ChangeSettings {
            get {
                return ResourceManager.GetString("EventsCEEGRPActionKP_ChangeSettings", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPActionKP_DeleteTmpFiles {
            get {
                return ResourceManager.GetString("EventsCEEGRPActionKP_DeleteTmpFiles", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPConfigCEE_ErrCRCcfg {
            get {
                return ResourceManager.GetString("EventsCEEGRPConfigCEE_ErrCRCcfg", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPConfigCEE_ErrCRCtmp {
            get {
                return ResourceManager.GetString("EventsCEEGRPConfigCEE_ErrCRCtmp", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPConfigCEE_ErrPosCRCcfg {
            get {
                return ResourceManager.GetString("EventsCEEGRPConfigCEE_ErrPosCRCcfg", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPConfigCEE_ErrPosCRCtmp {
            get {
                return ResourceManager.GetString("EventsCEEGRPConfigCEE_ErrPosCRCtmp", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_BadArguments {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_BadArguments", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_BadLenMsg {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_BadLenMsg", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_BadObject {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_BadObject", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_ED {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_ED", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_ErrPutArchDB {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_ErrPutArchDB", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_ErrPutDB {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_ErrPutDB", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_ErrPutEvnDB {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_ErrPutEvnDB", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_ErrUnknow {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_ErrUnknow", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_FailAllocBuf {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_FailAllocBuf", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_NoFoundDBproc {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_NoFoundDBproc", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_NoQueueDBproc {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_NoQueueDBproc", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_NoSendDBproc {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_NoSendDBproc", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_NotSpaceRAM {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_NotSpaceRAM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_NotSpaceROM {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_NotSpaceROM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_TimeoutSendDB {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_TimeoutSendDB", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPErrDB_UnknowTypeData {
            get {
                return ResourceManager.GetString("EventsCEEGRPErrDB_UnknowTypeData", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChan1 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChan1", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChan2 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChan2", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChan3 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChan3", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChan4 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChan4", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChanQ1 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChanQ1", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChanQ2 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChanQ2", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChanQ3 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChanQ3", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_AbsentChanQ4 {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_AbsentChanQ4", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_ErrSave {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_ErrSave", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_SetTimeGOOD {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_SetTimeGOOD", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_ToSummer {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_ToSummer", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateCEE_ToWinter {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateCEE_ToWinter", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_AbsentPowerTS {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_AbsentPowerTS", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_AccessMenu {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_AccessMenu", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_AllowedRAM {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_AllowedRAM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_ErrCfgHardType {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_ErrCfgHardType", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_NotEnoughRAM {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_NotEnoughRAM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_NotSpaceRAM {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_NotSpaceRAM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_NotSpaceROM {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_NotSpaceROM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_OkSpaceRAM {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_OkSpaceRAM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_OkSpaceROM {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_OkSpaceROM", resourceCulture);
            }
        }
        
        public static string EventsCEEGRPStateKP_PowerTS {
            get {
                return ResourceManager.GetString("EventsCEEGRPStateKP_PowerTS", resourceCulture);
            }
        }
        
        public static string EventsCEEIED_ApplyTU {
            get {
                return ResourceManager.GetString("EventsCEEIED_ApplyTU", resourceCulture);
            }
        }
        
        public static string EventsCEEInitCom {
            get {
                return ResourceManager.GetString("EventsCEEInitCom", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnChangePasswd {
            get {
                return ResourceManager.GetString("EventsCEEJrnChangePasswd", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnClearProfAndMech {
            get {
                return ResourceManager.GetString("EventsCEEJrnClearProfAndMech", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnCloseLid {
            get {
                return ResourceManager.GetString("EventsCEEJrnCloseLid", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnCorrTime_MS {
            get {
                return ResourceManager.GetString("EventsCEEJrnCorrTime_MS", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnCorrTime_SEC {
            get {
                return ResourceManager.GetString("EventsCEEJrnCorrTime_SEC", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnErrCalcData {
            get {
                return ResourceManager.GetString("EventsCEEJrnErrCalcData", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnErrDevClock {
            get {
                return ResourceManager.GetString("EventsCEEJrnErrDevClock", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnErrKoefFlash {
            get {
                return ResourceManager.GetString("EventsCEEJrnErrKoefFlash", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnErrLCD {
            get {
                return ResourceManager.GetString("EventsCEEJrnErrLCD", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnErrLowVoltageBat {
            get {
                return ResourceManager.GetString("EventsCEEJrnErrLowVoltageBat", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnErrVoltage {
            get {
                return ResourceManager.GetString("EventsCEEJrnErrVoltage", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnGlobalCorrTime_SEC {
            get {
                return ResourceManager.GetString("EventsCEEJrnGlobalCorrTime_SEC", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnKoeffTrans {
            get {
                return ResourceManager.GetString("EventsCEEJrnKoeffTrans", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnModifProgram {
            get {
                return ResourceManager.GetString("EventsCEEJrnModifProgram", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnOpenLid {
            get {
                return ResourceManager.GetString("EventsCEEJrnOpenLid", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnResetStackEmpty {
            get {
                return ResourceManager.GetString("EventsCEEJrnResetStackEmpty", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnResetStackOverflow {
            get {
                return ResourceManager.GetString("EventsCEEJrnResetStackOverflow", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnResetWatchdog {
            get {
                return ResourceManager.GetString("EventsCEEJrnResetWatchdog", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnResPowerOff {
            get {
                return ResourceManager.GetString("EventsCEEJrnResPowerOff", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnResPowerOn {
            get {
                return ResourceManager.GetString("EventsCEEJrnResPowerOn", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnRestartErrDevClock {
            get {
                return ResourceManager.GetString("EventsCEEJrnRestartErrDevClock", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnRestartErrFRAM {
            get {
                return ResourceManager.GetString("EventsCEEJrnRestartErrFRAM", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnRestarting {
            get {
                return ResourceManager.GetString("EventsCEEJrnRestarting", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnRestartLowPrioTask {
            get {
                return ResourceManager.GetString("EventsCEEJrnRestartLowPrioTask", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnRestartUser {
            get {
                return ResourceManager.GetString("EventsCEEJrnRestartUser", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSoftCorrTime_MS {
            get {
                return ResourceManager.GetString("EventsCEEJrnSoftCorrTime_MS", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnStepCorrRTC_MS {
            get {
                return ResourceManager.GetString("EventsCEEJrnStepCorrRTC_MS", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnStepCorrRTC_SEC {
            get {
                return ResourceManager.GetString("EventsCEEJrnStepCorrRTC_SEC", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSwitchOff {
            get {
                return ResourceManager.GetString("EventsCEEJrnSwitchOff", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSwitchOn {
            get {
                return ResourceManager.GetString("EventsCEEJrnSwitchOn", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSysTestFalse {
            get {
                return ResourceManager.GetString("EventsCEEJrnSysTestFalse", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSysTestFalseEEPROM {
            get {
                return ResourceManager.GetString("EventsCEEJrnSysTestFalseEEPROM", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSysTestFalseI2C {
            get {
                return ResourceManager.GetString("EventsCEEJrnSysTestFalseI2C", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSysTestFalseRTC {
            get {
                return ResourceManager.GetString("EventsCEEJrnSysTestFalseRTC", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSysTestLowAccumLev {
            get {
                return ResourceManager.GetString("EventsCEEJrnSysTestLowAccumLev", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnSysTestTrue {
            get {
                return ResourceManager.GetString("EventsCEEJrnSysTestTrue", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUnAccess {
            get {
                return ResourceManager.GetString("EventsCEEJrnUnAccess", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUnAccessBlocked {
            get {
                return ResourceManager.GetString("EventsCEEJrnUnAccessBlocked", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUpdDate_SEC {
            get {
                return ResourceManager.GetString("EventsCEEJrnUpdDate_SEC", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUpdDateTime_SEC {
            get {
                return ResourceManager.GetString("EventsCEEJrnUpdDateTime_SEC", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUPhaseANot {
            get {
                return ResourceManager.GetString("EventsCEEJrnUPhaseANot", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUPhaseAYes {
            get {
                return ResourceManager.GetString("EventsCEEJrnUPhaseAYes", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUPhaseBNot {
            get {
                return ResourceManager.GetString("EventsCEEJrnUPhaseBNot", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUPhaseBYes {
            get {
                return ResourceManager.GetString("EventsCEEJrnUPhaseBYes", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUPhaseCNot {
            get {
                return ResourceManager.GetString("EventsCEEJrnUPhaseCNot", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnUPhaseCYes {
            get {
                return ResourceManager.GetString("EventsCEEJrnUPhaseCYes", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnVerProgram {
            get {
                return ResourceManager.GetString("EventsCEEJrnVerProgram", resourceCulture);
            }
        }
        
        public static string EventsCEEJrnWaitCorrTime_MS {
            get {
                return ResourceManager.GetString("EventsCEEJrnWaitCorrTime_MS", resourceCulture);
            }
        }
        
        public static string EventsCEEJrTC_Off {
            get {
                return ResourceManager.GetString("EventsCEEJrTC_Off", resourceCulture);
            }
        }
        
        public static string EventsCEEJrTC_On {
            get {
                return ResourceManager.GetString("EventsCEEJrTC_On", resourceCulture);
            }
        }
        
        public static string EventsCEEJrTC1_Off {
            get {
                return ResourceManager.GetString("EventsCEEJrTC1_Off", resourceCulture);
            }
        }
        
        public static string EventsCEEJrTC1_On {
            get {
                return ResourceManager.GetString("EventsCEEJrTC1_On", resourceCulture);
            }
        }
        
        public static string EventsCEEJrTC2_Off {
            get {
                return ResourceManager.GetString("EventsCEEJrTC2_Off", resourceCulture);
            }
        }
        
        public static string EventsCEEJrTC2_On {
            get {
                return ResourceManager.GetString("EventsCEEJrTC2_On", resourceCulture);
            }
        }
    }
}
