namespace Melnoro.ViewModel.Properties
{
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.11.0.0")]
    public sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VALNEVIA\\Melnoro")]
        public string MelnoroPath
        {
            get
            {
                return ((string)(this["MelnoroPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MelnoroDic.sdf")]
        public string DictionaryBaseName
        {
            get
            {
                return ((string)(this["DictionaryBaseName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("AddressSpaceNG.xml")]
        public string AddressSpaceStoreXML
        {
            get
            {
                return ((string)(this["AddressSpaceStoreXML"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Utils")]
        public string Utils
        {
            get
            {
                return ((string)(this["Utils"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RunDataCollectors {
            get {
                return ((bool)(this["RunDataCollectors"]));
            }
            set {
                this["RunDataCollectors"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VALNEVIA\\Logs\\Melnoro")]
        public string LogsPath
        {
            get
            {
                return ((string)(this["LogsPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("!Melnoro")]
        public string CurrentLogFile
        {
            get
            {
                return ((string)(this["CurrentLogFile"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ControllerConfiguratorVALNEVIA.pdf")]
        public string ManualFileName
        {
            get
            {
                return ((string)(this["ManualFileName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("YOUR_REGISTRY_ACCESS_KEY")]
        public string RegistryDiskPartAccessKey
        {
            get
            {
                return ((string)(this["RegistryDiskPartAccessKey"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HostAccess")]
        public string RegistryAccessKeyName
        {
            get
            {
                return ((string)(this["RegistryAccessKeyName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SystemArchFileName")]
        public string RegistrySystemArchFileName
        {
            get
            {
                return ((string)(this["RegistrySystemArchFileName"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("USBDevicesDesc")]
        public string RegistryUsbDevicesDescription
        {
            get
            {
                return ((string)(this["RegistryUsbDevicesDescription"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("HKEY_CURRENT_USER\\SOFTWARE\\VALNEVIA\\Melnoro\\DiskParts")]
        public string RegistryDiskPartParamsPath
        {
            get
            {
                return ((string)(this["RegistryDiskPartParamsPath"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("ControllerConfiguratorVALNEVIA.chm")]
        public string HelpFileName {
            get {
                return ((string)(this["HelpFileName"]));
            }
            set {
                this["HelpFileName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("!lib60870")]
        public string Lib60870LogFile {
            get {
                return ((string)(this["Lib60870LogFile"]));
            }
            set {
                this["Lib60870LogFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VALNEVIA\\Logs\\Melnoro\\Plugins\\Lib60870")]
        public string Lib60870LogsPath {
            get {
                return ((string)(this["Lib60870LogsPath"]));
            }
            set {
                this["Lib60870LogsPath"] = value;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VALNEVIA\\Melnoro\\Doc")]
        public string DocMelnoroPath
        {
            get
            {
                return ((string)(this["DocMelnoroPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Doc")]
        public string DocPath
        {
            get
            {
                return ((string)(this["DocPath"]));
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("*.lib.xml")]
        public string OPCTemplateExt {
            get {
                return ((string)(this["OPCTemplateExt"]));
            }
            set {
                this["OPCTemplateExt"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("!Error")]
        public string ErrorLogFile {
            get {
                return ((string)(this["ErrorLogFile"]));
            }
            set {
                this["ErrorLogFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("172.22.91.210")]
        public string DlmsTestHost {
            get {
                return ((string)(this["DlmsTestHost"]));
            }
            set {
                this["DlmsTestHost"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4060")]
        public int DlmsTestPort {
            get {
                return ((int)(this["DlmsTestPort"]));
            }
            set {
                this["DlmsTestPort"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10.0.0.10")]
        public string FactoryIPAddress {
            get {
                return ((string)(this["FactoryIPAddress"]));
            }
            set {
                this["FactoryIPAddress"] = value;
            }
        }
    }
}
