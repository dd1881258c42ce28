// Settings of the templates the Melnoro installation deploys (the IU templates the OPC import
// checks for before it runs): the Melnoro program folder under Program Files, its template folder
// and the template files, one a line.
namespace Melnoro.Dictionary.DeployXML.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public sealed partial class SettingsTemplates : global::System.Configuration.ApplicationSettingsBase {
        
        private static SettingsTemplates defaultInstance = ((SettingsTemplates)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new SettingsTemplates())));
        
        public static SettingsTemplates Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("VALNEVIA\\Melnoro")]
        public string MelnoroPath {
            get {
                return ((string)(this["MelnoroPath"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("xmlbase")]
        public string TemplatesFolder {
            get {
                return ((string)(this["TemplatesFolder"]));
            }
        }
        
        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("dic_melnoro_templates.lib.xml")]
        public string Templates {
            get {
                return ((string)(this["Templates"]));
            }
        }
    }
}
