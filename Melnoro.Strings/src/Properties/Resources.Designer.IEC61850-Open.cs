namespace Melnoro.Strings.Properties {
    using System;
    
    
    public partial class Resources {
        
        public static string IEC61850ConfigReceipt {
            get {
                return ResourceManager.GetString("IEC61850ConfigReceipt", resourceCulture);
            }
        }
        
        public static string IEC61850DelayLabel {
            get {
                return ResourceManager.GetString("IEC61850DelayLabel", resourceCulture);
            }
        }
        
        public static string IEC61850Description {
            get {
                return ResourceManager.GetString("IEC61850Description", resourceCulture);
            }
        }
        
        public static string IEC61850ElementNumberLabel {
            get {
                return ResourceManager.GetString("IEC61850ElementNumberLabel", resourceCulture);
            }
        }
        
        public static string IEC61850ExportToOPC {
            get {
                return ResourceManager.GetString("IEC61850ExportToOPC", resourceCulture);
            }
        }
        
        public static string IEC61850GOOSECBID {
            get {
                return ResourceManager.GetString("IEC61850GOOSECBID", resourceCulture);
            }
        }
        
        public static string IEC61850GOOSEInput1Config {
            get {
                return ResourceManager.GetString("IEC61850GOOSEInput1Config", resourceCulture);
            }
        }
        
        public static string IEC61850GOOSEInputsLabel {
            get {
                return ResourceManager.GetString("IEC61850GOOSEInputsLabel", resourceCulture);
            }
        }
        
        public static string IEC61850GooseOutput {
            get {
                return ResourceManager.GetString("IEC61850GooseOutput", resourceCulture);
            }
        }
        
        public static string IEC61850GOOSEOutputs {
            get {
                return ResourceManager.GetString("IEC61850GOOSEOutputs", resourceCulture);
            }
        }
        
        public static string IEC61850Help {
            get {
                return ResourceManager.GetString("IEC61850Help", resourceCulture);
            }
        }
        
        public static string IEC61850ImportFromSCL {
            get {
                return ResourceManager.GetString("IEC61850ImportFromSCL", resourceCulture);
            }
        }
        
        public static string IEC61850LogicalModelEdit {
            get {
                return ResourceManager.GetString("IEC61850LogicalModelEdit", resourceCulture);
            }
        }
        
        public static string IEC61850Measurments {
            get {
                return ResourceManager.GetString("IEC61850Measurments", resourceCulture);
            }
        }
        
        public static string IEC61850NecessaryParametersSelection {
            get {
                return ResourceManager.GetString("IEC61850NecessaryParametersSelection", resourceCulture);
            }
        }
        
        public static string IEC61850ObjectName {
            get {
                return ResourceManager.GetString("IEC61850ObjectName", resourceCulture);
            }
        }
        
        public static string IEC61850OpcExport {
            get {
                return ResourceManager.GetString("IEC61850OpcExport", resourceCulture);
            }
        }
        
        public static string IEC61850OutputGooseMessageLabel {
            get {
                return ResourceManager.GetString("IEC61850OutputGooseMessageLabel", resourceCulture);
            }
        }
        
        public static string IEC61850Protections {
            get {
                return ResourceManager.GetString("IEC61850Protections", resourceCulture);
            }
        }
        
        public static string IEC61850ReceiveFromDevice {
            get {
                return ResourceManager.GetString("IEC61850ReceiveFromDevice", resourceCulture);
            }
        }
        
        public static string IEC61850ReduceDescriptionsLength {
            get {
                return ResourceManager.GetString("IEC61850ReduceDescriptionsLength", resourceCulture);
            }
        }
        
        public static string IEC61850RemoveNumbersFromSignal {
            get {
                return ResourceManager.GetString("IEC61850RemoveNumbersFromSignal", resourceCulture);
            }
        }
        
        public static string IEC61850SaveAs {
            get {
                return ResourceManager.GetString("IEC61850SaveAs", resourceCulture);
            }
        }
        
        public static string IEC61850SaveAsSCL {
            get {
                return ResourceManager.GetString("IEC61850SaveAsSCL", resourceCulture);
            }
        }
        
        public static string IEC61850SaveAsXmlForOpc {
            get {
                return ResourceManager.GetString("IEC61850SaveAsXmlForOpc", resourceCulture);
            }
        }
        
        public static string IEC61850SendToDevice {
            get {
                return ResourceManager.GetString("IEC61850SendToDevice", resourceCulture);
            }
        }
        
        public static string IEC61850Settings {
            get {
                return ResourceManager.GetString("IEC61850Settings", resourceCulture);
            }
        }
        
        public static string IEC61850Signals {
            get {
                return ResourceManager.GetString("IEC61850Signals", resourceCulture);
            }
        }
        
        public static string IEC61850SwitchStates {
            get {
                return ResourceManager.GetString("IEC61850SwitchStates", resourceCulture);
            }
        }
        
        public static string IEC61850Telecommands {
            get {
                return ResourceManager.GetString("IEC61850Telecommands", resourceCulture);
            }
        }
        
        public static string IECAddressing {
            get {
                return ResourceManager.GetString("IECAddressing", resourceCulture);
            }
        }
        
        public static string IECGOSTCOTs {
            get {
                return ResourceManager.GetString("IECGOSTCOTs", resourceCulture);
            }
        }
        
        public static string IECObjAddrSize {
            get {
                return ResourceManager.GetString("IECObjAddrSize", resourceCulture);
            }
        }
        
        public static string IECTitSVA {
            get {
                return ResourceManager.GetString("IECTitSVA", resourceCulture);
            }
        }
        
        public static string IfRelativeDeviationExceeded {
            get {
                return ResourceManager.GetString("IfRelativeDeviationExceeded", resourceCulture);
            }
        }
        
        public static string IMEI {
            get {
                return ResourceManager.GetString("IMEI", resourceCulture);
            }
        }
        
        public static string ImportTypeFilter {
            get {
                return ResourceManager.GetString("ImportTypeFilter", resourceCulture);
            }
        }
        
        public static string IncompatibleDevicesInInterfaces {
            get {
                return ResourceManager.GetString("IncompatibleDevicesInInterfaces", resourceCulture);
            }
        }
        
        public static string Index {
            get {
                return ResourceManager.GetString("Index", resourceCulture);
            }
        }
        
        public static string IndexMarker {
            get {
                return ResourceManager.GetString("IndexMarker", resourceCulture);
            }
        }
        
        public static string Indication {
            get {
                return ResourceManager.GetString("Indication", resourceCulture);
            }
        }
        
        public static string InfoAbout {
            get {
                return ResourceManager.GetString("InfoAbout", resourceCulture);
            }
        }
        
        public static string InformationInputsOutputsParameters {
            get {
                return ResourceManager.GetString("InformationInputsOutputsParameters", resourceCulture);
            }
        }
        
        public static string Input {
            get {
                return ResourceManager.GetString("Input", resourceCulture);
            }
        }
        
        public static string InputDTSKPR {
            get {
                return ResourceManager.GetString("InputDTSKPR", resourceCulture);
            }
        }
        
        public static string InputDTSMP {
            get {
                return ResourceManager.GetString("InputDTSMP", resourceCulture);
            }
        }
        
        public static string InputDTUKPR {
            get {
                return ResourceManager.GetString("InputDTUKPR", resourceCulture);
            }
        }
        
        public static string InputDTUMP {
            get {
                return ResourceManager.GetString("InputDTUMP", resourceCulture);
            }
        }
        
        public static string InputKPR01 {
            get {
                return ResourceManager.GetString("InputKPR01", resourceCulture);
            }
        }
        
        public static string InputMP04 {
            get {
                return ResourceManager.GetString("InputMP04", resourceCulture);
            }
        }
        
        public static string InputTitKPR {
            get {
                return ResourceManager.GetString("InputTitKPR", resourceCulture);
            }
        }
        
        public static string InputTitMP {
            get {
                return ResourceManager.GetString("InputTitMP", resourceCulture);
            }
        }
        
        public static string InputTsCp2 {
            get {
                return ResourceManager.GetString("InputTsCp2", resourceCulture);
            }
        }
        
        public static string InputTsKPR {
            get {
                return ResourceManager.GetString("InputTsKPR", resourceCulture);
            }
        }
        
        public static string InputTsMP {
            get {
                return ResourceManager.GetString("InputTsMP", resourceCulture);
            }
        }
        
        public static string InputTuKPR {
            get {
                return ResourceManager.GetString("InputTuKPR", resourceCulture);
            }
        }
        
        public static string InputTuMP {
            get {
                return ResourceManager.GetString("InputTuMP", resourceCulture);
            }
        }
        
        public static string InstallingNecessaryDiskPartitioningUtilities {
            get {
                return ResourceManager.GetString("InstallingNecessaryDiskPartitioningUtilities", resourceCulture);
            }
        }
        
        public static string InstallService {
            get {
                return ResourceManager.GetString("InstallService", resourceCulture);
            }
        }
        
        public static string InterfaceConverter {
            get {
                return ResourceManager.GetString("InterfaceConverter", resourceCulture);
            }
        }
        
        public static string InterfaceParameters {
            get {
                return ResourceManager.GetString("InterfaceParameters", resourceCulture);
            }
        }
        
        public static string InvalidTemplateFile {
            get {
                return ResourceManager.GetString("InvalidTemplateFile", resourceCulture);
            }
        }
        
        public static string IPAddress1 {
            get {
                return ResourceManager.GetString("IPAddress1", resourceCulture);
            }
        }
        
        public static string IPAddress2 {
            get {
                return ResourceManager.GetString("IPAddress2", resourceCulture);
            }
        }
        
        public static string IPAddress3 {
            get {
                return ResourceManager.GetString("IPAddress3", resourceCulture);
            }
        }
        
        public static string IPAddress4 {
            get {
                return ResourceManager.GetString("IPAddress4", resourceCulture);
            }
        }
        
        public static string IPAddress5 {
            get {
                return ResourceManager.GetString("IPAddress5", resourceCulture);
            }
        }
        
        public static string IPAddress6 {
            get {
                return ResourceManager.GetString("IPAddress6", resourceCulture);
            }
        }
        
        public static string IPAddress7 {
            get {
                return ResourceManager.GetString("IPAddress7", resourceCulture);
            }
        }
        
        public static string IPAddress8 {
            get {
                return ResourceManager.GetString("IPAddress8", resourceCulture);
            }
        }
        
        public static string IPAddresses {
            get {
                return ResourceManager.GetString("IPAddresses", resourceCulture);
            }
        }
        
        public static string IPAddressFormat {
            get {
                return ResourceManager.GetString("IPAddressFormat", resourceCulture);
            }
        }
        
        public static string IPAddressMP1 {
            get {
                return ResourceManager.GetString("IPAddressMP1", resourceCulture);
            }
        }
        
        public static string IPAddressMP2 {
            get {
                return ResourceManager.GetString("IPAddressMP2", resourceCulture);
            }
        }
        
        public static string IPAddressSIM {
            get {
                return ResourceManager.GetString("IPAddressSIM", resourceCulture);
            }
        }
        
        public static string IsAbsent {
            get {
                return ResourceManager.GetString("IsAbsent", resourceCulture);
            }
        }
        
        public static string IuAnalogInput {
            get {
                return ResourceManager.GetString("IuAnalogInput", resourceCulture);
            }
        }
        
        public static string IuDiscreteInputs {
            get {
                return ResourceManager.GetString("IuDiscreteInputs", resourceCulture);
            }
        }
        
        public static string IuDoubleDiscreteInput {
            get {
                return ResourceManager.GetString("IuDoubleDiscreteInput", resourceCulture);
            }
        }
        
        public static string IuEnergyOutput {
            get {
                return ResourceManager.GetString("IuEnergyOutput", resourceCulture);
            }
        }
        
        public static string IuOutputTu {
            get {
                return ResourceManager.GetString("IuOutputTu", resourceCulture);
            }
        }
        
        public static string IuOutputTu3 {
            get {
                return ResourceManager.GetString("IuOutputTu3", resourceCulture);
            }
        }
        
        public static string IuState {
            get {
                return ResourceManager.GetString("IuState", resourceCulture);
            }
        }
        
        public static string Journal {
            get {
                return ResourceManager.GetString("Journal", resourceCulture);
            }
        }
        
        public static string JournalPollingPeriods {
            get {
                return ResourceManager.GetString("JournalPollingPeriods", resourceCulture);
            }
        }
        
        public static string Ki {
            get {
                return ResourceManager.GetString("Ki", resourceCulture);
            }
        }
        
        public static string KiName {
            get {
                return ResourceManager.GetString("KiName", resourceCulture);
            }
        }
        
        public static string Ku {
            get {
                return ResourceManager.GetString("Ku", resourceCulture);
            }
        }
        
        public static string KuName {
            get {
                return ResourceManager.GetString("KuName", resourceCulture);
            }
        }
        
        public static string Lan {
            get {
                return ResourceManager.GetString("Lan", resourceCulture);
            }
        }
        
        public static string LanMp1 {
            get {
                return ResourceManager.GetString("LanMp1", resourceCulture);
            }
        }
        
        public static string LanMP2 {
            get {
                return ResourceManager.GetString("LanMP2", resourceCulture);
            }
        }
        
        public static string LanParametersTemplate {
            get {
                return ResourceManager.GetString("LanParametersTemplate", resourceCulture);
            }
        }
        
        public static string LANTemplateName {
            get {
                return ResourceManager.GetString("LANTemplateName", resourceCulture);
            }
        }
        
        public static string LimitMaxNumberAccountingBeforeAdd {
            get {
                return ResourceManager.GetString("LimitMaxNumberAccountingBeforeAdd", resourceCulture);
            }
        }
        
        public static string LimitMaxNumberIUBeforeAdd {
            get {
                return ResourceManager.GetString("LimitMaxNumberIUBeforeAdd", resourceCulture);
            }
        }
        
        public static string LinearV {
            get {
                return ResourceManager.GetString("LinearV", resourceCulture);
            }
        }
        
        public static string LinkedChannelsPU {
            get {
                return ResourceManager.GetString("LinkedChannelsPU", resourceCulture);
            }
        }
        
        public static string ListOfDevicesShort {
            get {
                return ResourceManager.GetString("ListOfDevicesShort", resourceCulture);
            }
        }
        
        public static string LoadAuditService {
            get {
                return ResourceManager.GetString("LoadAuditService", resourceCulture);
            }
        }
        
        public static string LoadAuthorizeService {
            get {
                return ResourceManager.GetString("LoadAuthorizeService", resourceCulture);
            }
        }
        
        public static string LoadingAddressSpace {
            get {
                return ResourceManager.GetString("LoadingAddressSpace", resourceCulture);
            }
        }
        
        public static string LoadingAddressSpaceFailed {
            get {
                return ResourceManager.GetString("LoadingAddressSpaceFailed", resourceCulture);
            }
        }
        
        public static string LoadingAddressSpaceTitle {
            get {
                return ResourceManager.GetString("LoadingAddressSpaceTitle", resourceCulture);
            }
        }
        
        public static string LoadingDictionary {
            get {
                return ResourceManager.GetString("LoadingDictionary", resourceCulture);
            }
        }
        
        public static string LoadingDictionaryFailed {
            get {
                return ResourceManager.GetString("LoadingDictionaryFailed", resourceCulture);
            }
        }
        
        public static string LoadingFailed {
            get {
                return ResourceManager.GetString("LoadingFailed", resourceCulture);
            }
        }
        
        public static string LoadProfileStorageDepth {
            get {
                return ResourceManager.GetString("LoadProfileStorageDepth", resourceCulture);
            }
        }
        
        public static string LoadUSBDeviceIdentifications {
            get {
                return ResourceManager.GetString("LoadUSBDeviceIdentifications", resourceCulture);
            }
        }
        
        public static string Location {
            get {
                return ResourceManager.GetString("Location", resourceCulture);
            }
        }
        
        public static string Log {
            get {
                return ResourceManager.GetString("Log", resourceCulture);
            }
        }
        
        public static string LogAccSrv {
            get {
                return ResourceManager.GetString("LogAccSrv", resourceCulture);
            }
        }
        
        public static string LogASUTP {
            get {
                return ResourceManager.GetString("LogASUTP", resourceCulture);
            }
        }
        
        public static string LogChannel {
            get {
                return ResourceManager.GetString("LogChannel", resourceCulture);
            }
        }
        
        public static string LogCutPeriod {
            get {
                return ResourceManager.GetString("LogCutPeriod", resourceCulture);
            }
        }
        
        public static string LogDefAddr {
            get {
                return ResourceManager.GetString("LogDefAddr", resourceCulture);
            }
        }
        
        public static string LogErrors {
            get {
                return ResourceManager.GetString("LogErrors", resourceCulture);
            }
        }
        
        public static string LogHotserver {
            get {
                return ResourceManager.GetString("LogHotserver", resourceCulture);
            }
        }
        
        public static string LogHotserverChans {
            get {
                return ResourceManager.GetString("LogHotserverChans", resourceCulture);
            }
        }
        
        public static string LogHotserverMsg {
            get {
                return ResourceManager.GetString("LogHotserverMsg", resourceCulture);
            }
        }
        
        public static string LogHotserverRecv {
            get {
                return ResourceManager.GetString("LogHotserverRecv", resourceCulture);
            }
        }
        
        public static string LogHSState {
            get {
                return ResourceManager.GetString("LogHSState", resourceCulture);
            }
        }
        
        public static string LogicalAddress {
            get {
                return ResourceManager.GetString("LogicalAddress", resourceCulture);
            }
        }
        
        public static string LogicalSubtype {
            get {
                return ResourceManager.GetString("LogicalSubtype", resourceCulture);
            }
        }
        
        public static string LogLCD {
            get {
                return ResourceManager.GetString("LogLCD", resourceCulture);
            }
        }
        
        public static string LogManager {
            get {
                return ResourceManager.GetString("LogManager", resourceCulture);
            }
        }
        
        public static string LogModem {
            get {
                return ResourceManager.GetString("LogModem", resourceCulture);
            }
        }
        
        public static string LogMsgService {
            get {
                return ResourceManager.GetString("LogMsgService", resourceCulture);
            }
        }
        
        public static string LogNTP {
            get {
                return ResourceManager.GetString("LogNTP", resourceCulture);
            }
        }
        
        public static string LogPath {
            get {
                return ResourceManager.GetString("LogPath", resourceCulture);
            }
        }
        
        public static string LogQuery {
            get {
                return ResourceManager.GetString("LogQuery", resourceCulture);
            }
        }
        
        public static string LogQueues {
            get {
                return ResourceManager.GetString("LogQueues", resourceCulture);
            }
        }
        
        public static string LogRadioWatch {
            get {
                return ResourceManager.GetString("LogRadioWatch", resourceCulture);
            }
        }
        
        public static string LogRetranslation {
            get {
                return ResourceManager.GetString("LogRetranslation", resourceCulture);
            }
        }
        
        public static string LogRSync {
            get {
                return ResourceManager.GetString("LogRSync", resourceCulture);
            }
        }
        
        public static string LogSaveToDB {
            get {
                return ResourceManager.GetString("LogSaveToDB", resourceCulture);
            }
        }
        
        public static string LogSbor {
            get {
                return ResourceManager.GetString("LogSbor", resourceCulture);
            }
        }
        
        public static string LogServer {
            get {
                return ResourceManager.GetString("LogServer", resourceCulture);
            }
        }
        
        public static string LogServerData {
            get {
                return ResourceManager.GetString("LogServerData", resourceCulture);
            }
        }
        
        public static string LogSpvis {
            get {
                return ResourceManager.GetString("LogSpvis", resourceCulture);
            }
        }
        
        public static string LogSubblocks {
            get {
                return ResourceManager.GetString("LogSubblocks", resourceCulture);
            }
        }
        
        public static string LogTelemechanics {
            get {
                return ResourceManager.GetString("LogTelemechanics", resourceCulture);
            }
        }
        
        public static string LogTimeSync {
            get {
                return ResourceManager.GetString("LogTimeSync", resourceCulture);
            }
        }
        
        public static string LogTSTII {
            get {
                return ResourceManager.GetString("LogTSTII", resourceCulture);
            }
        }
        
        public static string LogWatchdog {
            get {
                return ResourceManager.GetString("LogWatchdog", resourceCulture);
            }
        }
        
        public static string LowPriorityQueueSize {
            get {
                return ResourceManager.GetString("LowPriorityQueueSize", resourceCulture);
            }
        }
        
        public static string mA0_5Sensor {
            get {
                return ResourceManager.GetString("mA0_5Sensor", resourceCulture);
            }
        }
        
        public static string MAC {
            get {
                return ResourceManager.GetString("MAC", resourceCulture);
            }
        }
        
        public static string MACAddress {
            get {
                return ResourceManager.GetString("MACAddress", resourceCulture);
            }
        }
        
        public static string MainChannel {
            get {
                return ResourceManager.GetString("MainChannel", resourceCulture);
            }
        }
        
        public static string MainChannelTM {
            get {
                return ResourceManager.GetString("MainChannelTM", resourceCulture);
            }
        }
        
        public static string MainControllerInHotReserve {
            get {
                return ResourceManager.GetString("MainControllerInHotReserve", resourceCulture);
            }
        }
        
        public static string MainRole {
            get {
                return ResourceManager.GetString("MainRole", resourceCulture);
            }
        }
        
        public static string MakingCopies {
            get {
                return ResourceManager.GetString("MakingCopies", resourceCulture);
            }
        }
        
        public static string ManagingDiskGroup {
            get {
                return ResourceManager.GetString("ManagingDiskGroup", resourceCulture);
            }
        }
        
        public static string ManualData {
            get {
                return ResourceManager.GetString("ManualData", resourceCulture);
            }
        }
        
        public static string ManualStart {
            get {
                return ResourceManager.GetString("ManualStart", resourceCulture);
            }
        }
        
        public static string MaximumAccepted {
            get {
                return ResourceManager.GetString("MaximumAccepted", resourceCulture);
            }
        }
        
        public static string MaximumNumberOfWaveformsEnvelopes {
            get {
                return ResourceManager.GetString("MaximumNumberOfWaveformsEnvelopes", resourceCulture);
            }
        }
        
        public static string MaximumTransmited {
            get {
                return ResourceManager.GetString("MaximumTransmited", resourceCulture);
            }
        }
        
        public static string MaxLogSize {
            get {
                return ResourceManager.GetString("MaxLogSize", resourceCulture);
            }
        }
        
        public static string MaxRecordsCount {
            get {
                return ResourceManager.GetString("MaxRecordsCount", resourceCulture);
            }
        }
        
        public static string MD5Template {
            get {
                return ResourceManager.GetString("MD5Template", resourceCulture);
            }
        }
        
        public static string MeasurementID {
            get {
                return ResourceManager.GetString("MeasurementID", resourceCulture);
            }
        }
        
        public static string MeasurementQueue {
            get {
                return ResourceManager.GetString("MeasurementQueue", resourceCulture);
            }
        }
        
        public static string Measurer {
            get {
                return ResourceManager.GetString("Measurer", resourceCulture);
            }
        }
        
        public static string MeasureSettings {
            get {
                return ResourceManager.GetString("MeasureSettings", resourceCulture);
            }
        }
        
        public static string MemoryData {
            get {
                return ResourceManager.GetString("MemoryData", resourceCulture);
            }
        }
        
        public static string Metric {
            get {
                return ResourceManager.GetString("Metric", resourceCulture);
            }
        }
        
        public static string MinCycCycle {
            get {
                return ResourceManager.GetString("MinCycCycle", resourceCulture);
            }
        }
        
        public static string MIROSVersion {
            get {
                return ResourceManager.GetString("MIROSVersion", resourceCulture);
            }
        }
        
        public static string Modem {
            get {
                return ResourceManager.GetString("Modem", resourceCulture);
            }
        }
        
        public static string ModemExtParametrs {
            get {
                return ResourceManager.GetString("ModemExtParametrs", resourceCulture);
            }
        }
        
        public static string ModemParametrs {
            get {
                return ResourceManager.GetString("ModemParametrs", resourceCulture);
            }
        }
        
        public static string ModemResetActivity {
            get {
                return ResourceManager.GetString("ModemResetActivity", resourceCulture);
            }
        }
        
        public static string ModemResetDuration {
            get {
                return ResourceManager.GetString("ModemResetDuration", resourceCulture);
            }
        }
        
        public static string ModemResetPort {
            get {
                return ResourceManager.GetString("ModemResetPort", resourceCulture);
            }
        }
        
        public static string ModemResetTimeout {
            get {
                return ResourceManager.GetString("ModemResetTimeout", resourceCulture);
            }
        }
        
        public static string ModeReserve {
            get {
                return ResourceManager.GetString("ModeReserve", resourceCulture);
            }
        }
        
        public static string Modification {
            get {
                return ResourceManager.GetString("Modification", resourceCulture);
            }
        }
        
        public static string ModificationTemplate {
            get {
                return ResourceManager.GetString("ModificationTemplate", resourceCulture);
            }
        }
        
        public static string ModInputTii {
            get {
                return ResourceManager.GetString("ModInputTii", resourceCulture);
            }
        }
        
        public static string ModInputTit {
            get {
                return ResourceManager.GetString("ModInputTit", resourceCulture);
            }
        }
        
        public static string ModInputTs {
            get {
                return ResourceManager.GetString("ModInputTs", resourceCulture);
            }
        }
        
        public static string ModInputTs3 {
            get {
                return ResourceManager.GetString("ModInputTs3", resourceCulture);
            }
        }
        
        public static string ModOutputTu {
            get {
                return ResourceManager.GetString("ModOutputTu", resourceCulture);
            }
        }
        
        public static string ModOutputTu3 {
            get {
                return ResourceManager.GetString("ModOutputTu3", resourceCulture);
            }
        }
        
        public static string ModulesGroup {
            get {
                return ResourceManager.GetString("ModulesGroup", resourceCulture);
            }
        }
        
        public static string MonitorConnection {
            get {
                return ResourceManager.GetString("MonitorConnection", resourceCulture);
            }
        }
        
        public static string Monitoring {
            get {
                return ResourceManager.GetString("Monitoring", resourceCulture);
            }
        }
        
        public static string MonState {
            get {
                return ResourceManager.GetString("MonState", resourceCulture);
            }
        }
        
        public static string MonthlyDataStorageDepth {
            get {
                return ResourceManager.GetString("MonthlyDataStorageDepth", resourceCulture);
            }
        }
        
        public static string MonthlyProfile {
            get {
                return ResourceManager.GetString("MonthlyProfile", resourceCulture);
            }
        }
        
        public static string MonthlyProfile_Abbrv {
            get {
                return ResourceManager.GetString("MonthlyProfile_Abbrv", resourceCulture);
            }
        }
        
        public static string MoveAndCopyFileCommandsFailed {
            get {
                return ResourceManager.GetString("MoveAndCopyFileCommandsFailed", resourceCulture);
            }
        }
        
        public static string MoveTo {
            get {
                return ResourceManager.GetString("MoveTo", resourceCulture);
            }
        }
        
        public static string MPHotReservePriority {
            get {
                return ResourceManager.GetString("MPHotReservePriority", resourceCulture);
            }
        }
        
        public static string MPIpTitle {
            get {
                return ResourceManager.GetString("MPIpTitle", resourceCulture);
            }
        }
        
        public static string MPNumberInHotStandby {
            get {
                return ResourceManager.GetString("MPNumberInHotStandby", resourceCulture);
            }
        }
        
        public static string MPNumberInHotStandbyShort {
            get {
                return ResourceManager.GetString("MPNumberInHotStandbyShort", resourceCulture);
            }
        }
        
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }
        
        public static string NameAndVersionTemplate {
            get {
                return ResourceManager.GetString("NameAndVersionTemplate", resourceCulture);
            }
        }
        
        public static string NameBox {
            get {
                return ResourceManager.GetString("NameBox", resourceCulture);
            }
        }
        
        public static string NameDeviceLCD {
            get {
                return ResourceManager.GetString("NameDeviceLCD", resourceCulture);
            }
        }
        
        public static string NameDeviceRCH {
            get {
                return ResourceManager.GetString("NameDeviceRCH", resourceCulture);
            }
        }
        
        public static string NameGroup {
            get {
                return ResourceManager.GetString("NameGroup", resourceCulture);
            }
        }
        
        public static string NetGate {
            get {
                return ResourceManager.GetString("NetGate", resourceCulture);
            }
        }
        
        public static string NetGates {
            get {
                return ResourceManager.GetString("NetGates", resourceCulture);
            }
        }
        
        public static string NetMask {
            get {
                return ResourceManager.GetString("NetMask", resourceCulture);
            }
        }
        
        public static string NetworkConfig {
            get {
                return ResourceManager.GetString("NetworkConfig", resourceCulture);
            }
        }
        
        public static string NetworkInterfaceOperatingMode {
            get {
                return ResourceManager.GetString("NetworkInterfaceOperatingMode", resourceCulture);
            }
        }
        
        public static string NetworkInterfaces {
            get {
                return ResourceManager.GetString("NetworkInterfaces", resourceCulture);
            }
        }
        
        public static string NetworkName {
            get {
                return ResourceManager.GetString("NetworkName", resourceCulture);
            }
        }
        
        public static string NetworkSettings {
            get {
                return ResourceManager.GetString("NetworkSettings", resourceCulture);
            }
        }
        
        public static string NewIPAddress {
            get {
                return ResourceManager.GetString("NewIPAddress", resourceCulture);
            }
        }
        
        public static string NextControllerWriteConfigQuestion {
            get {
                return ResourceManager.GetString("NextControllerWriteConfigQuestion", resourceCulture);
            }
        }
        
        public static string NextDay {
            get {
                return ResourceManager.GetString("NextDay", resourceCulture);
            }
        }
        
        public static string NoAvalilableDevicesFound {
            get {
                return ResourceManager.GetString("NoAvalilableDevicesFound", resourceCulture);
            }
        }
        
        public static string NoError {
            get {
                return ResourceManager.GetString("NoError", resourceCulture);
            }
        }
        
        public static string NoFilesToSend {
            get {
                return ResourceManager.GetString("NoFilesToSend", resourceCulture);
            }
        }
        
        public static string NormalPriorityQueueSize {
            get {
                return ResourceManager.GetString("NormalPriorityQueueSize", resourceCulture);
            }
        }
        
        public static string NoSeason {
            get {
                return ResourceManager.GetString("NoSeason", resourceCulture);
            }
        }
        
        public static string NotEnoughRights {
            get {
                return ResourceManager.GetString("NotEnoughRights", resourceCulture);
            }
        }
        
        public static string NoTransition {
            get {
                return ResourceManager.GetString("NoTransition", resourceCulture);
            }
        }
        
        public static string NotRegistered {
            get {
                return ResourceManager.GetString("NotRegistered", resourceCulture);
            }
        }
        
        public static string NTPActive {
            get {
                return ResourceManager.GetString("NTPActive", resourceCulture);
            }
        }
        
        public static string NTPPeriodSync {
            get {
                return ResourceManager.GetString("NTPPeriodSync", resourceCulture);
            }
        }
        
        public static string NTPPriority {
            get {
                return ResourceManager.GetString("NTPPriority", resourceCulture);
            }
        }
        
        public static string NTPServer {
            get {
                return ResourceManager.GetString("NTPServer", resourceCulture);
            }
        }
        
        public static string NTPServer2 {
            get {
                return ResourceManager.GetString("NTPServer2", resourceCulture);
            }
        }
        
        public static string NTPTimeConfig {
            get {
                return ResourceManager.GetString("NTPTimeConfig", resourceCulture);
            }
        }
        
        public static string NumberMeasurements {
            get {
                return ResourceManager.GetString("NumberMeasurements", resourceCulture);
            }
        }
        
        public static string NumberOfPieces {
            get {
                return ResourceManager.GetString("NumberOfPieces", resourceCulture);
            }
        }
        
        public static string NumberSequentially {
            get {
                return ResourceManager.GetString("NumberSequentially", resourceCulture);
            }
        }
        
        public static string NumberSequentiallyForAllocatedAddresses {
            get {
                return ResourceManager.GetString("NumberSequentiallyForAllocatedAddresses", resourceCulture);
            }
        }
        
        public static string NumberSymbol {
            get {
                return ResourceManager.GetString("NumberSymbol", resourceCulture);
            }
        }
        
        public static string ObjectModel {
            get {
                return ResourceManager.GetString("ObjectModel", resourceCulture);
            }
        }
        
        public static string OID {
            get {
                return ResourceManager.GetString("OID", resourceCulture);
            }
        }
        
        public static string OneToOne {
            get {
                return ResourceManager.GetString("OneToOne", resourceCulture);
            }
        }
        
        public static string OpcControllerSearchSelectForAddPrompt {
            get {
                return ResourceManager.GetString("OpcControllerSearchSelectForAddPrompt", resourceCulture);
            }
        }
        
        public static string OpcTag {
            get {
                return ResourceManager.GetString("OpcTag", resourceCulture);
            }
        }
        
        public static string Open {
            get {
                return ResourceManager.GetString("Open", resourceCulture);
            }
        }
        
        public static string OpenSelected {
            get {
                return ResourceManager.GetString("OpenSelected", resourceCulture);
            }
        }
    }
}
