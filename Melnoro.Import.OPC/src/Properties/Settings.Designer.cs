namespace Melnoro.Import.OPC.Properties
{
   [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
   [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.2.0.0")]
   internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
   {
      private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

      public static Settings Default
      {
         get
         {
            return defaultInstance;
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
      [global::System.Configuration.DefaultSettingValueAttribute(@"VALNEVIA\Melnoro")]
      public string MelnoroPath
      {
         get
         {
            return ((string)(this["MelnoroPath"]));
         }
      }

      [global::System.Configuration.ApplicationScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute(@"VALNEVIA\Melnoro\OPC\Backup")]
      public string OPCBackupPath
      {
         get
         {
            return ((string)(this["OPCBackupPath"]));
         }
      }

      [global::System.Configuration.UserScopedSettingAttribute()]
      [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
      [global::System.Configuration.DefaultSettingValueAttribute("True")]
      public bool AutoImportSafeChanges
      {
         get
         {
            return ((bool)(this["AutoImportSafeChanges"]));
         }
         set
         {
            this["AutoImportSafeChanges"] = value;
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
   }
}
