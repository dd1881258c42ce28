/*
 * Sets ru-RU as the culture for the startup thread and also tries to make it the default culture
 * by writing private static fields of CultureInfo through reflection. OnStartup then marks the
 * settings folder as not content-indexed, sets the journal writer's product name and connects
 * RadResources to the Telerik localization manager. It also initializes the MVVM Light dispatcher
 * helper and shows the loading window bound to a new StartViewModel. Startup failures are logged
 * with their stack traces and rethrown.
 */
#region Using Directives

using System;
using System.Windows;
using System.Windows.Automation;
using Valnevia.Controls;
using NLog;
using NLog.LogReceiverService;
using GalaSoft.MvvmLight.Threading;
using Melnoro.ViewModel;
using Telerik.Windows.Controls;



#endregion

namespace Melnoro
{
    #region Using Directives
    
    using System;
    using System.Diagnostics;
    using System.Threading;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using Telerik.Windows.Automation.Peers;

    #endregion

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    /// <remarks>
    /// Класс App - это точка входа в приложение. Он задает культуру ru-RU
    /// и получает кастомное поведение через виртуальный метод OnStartup().
    /// </remarks>
    public partial class App
    {
        /// <summary>
        /// A static constructor runs before the first App instance is created, so the culture is in
        /// place before OnStartup and any window exists.
        /// </summary>
        static App()
        {
	        Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("ru-RU");
	        Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");
	        SetDefaultCulture(new System.Globalization.CultureInfo("ru-RU"));
        }

        /// <summary>
        /// Writes four private static CultureInfo fields by name with SetField, in two try blocks
        /// holding two different pairs of names. If one pair is missing, the other pair is still
        /// tried. Any exception is swallowed, so where neither pair exists only the thread cultures
        /// set above take effect.
        /// </summary>
        public static void SetDefaultCulture(System.Globalization.CultureInfo culture)
        {
	        Type type = typeof(System.Globalization.CultureInfo);
	        
	        try
	        {
		        type.InvokeMember("s_userDefaultCulture",
			        System.Reflection.BindingFlags.SetField |
			        System.Reflection.BindingFlags.NonPublic |
			        System.Reflection.BindingFlags.Static, null, culture, new object[] { culture });
		        type.InvokeMember("s_userDefaultUICulture",
			        System.Reflection.BindingFlags.SetField |
			        System.Reflection.BindingFlags.NonPublic |
			        System.Reflection.BindingFlags.Static, null, culture, new object[] { culture });
	        }
	        catch
	        {}
	        
	        try
	        {
		        type.InvokeMember("m_userDefaultCulture",
			        System.Reflection.BindingFlags.SetField |
			        System.Reflection.BindingFlags.NonPublic |
			        System.Reflection.BindingFlags.Static, null, culture, new object[] { culture });
		        type.InvokeMember("m_userDefaultUICulture",
			        System.Reflection.BindingFlags.SetField |
			        System.Reflection.BindingFlags.NonPublic |
			        System.Reflection.BindingFlags.Static, null, culture, new object[] { culture });
	        }
	        catch
	        {}	        		
        }

        /// <summary>
        /// The order matters: the localization manager and the dispatcher helper are set before the
        /// StartView and its view model are built, because the view model's constructor starts
        /// background loading at once.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                TurnOffIndexing();
                // Records written to the journal service carry this program as their product.
                Valnevia.Journal.JournalWriter.Init("Melnoro");
                base.OnStartup(e);
                LocalizationManager.Manager = new LocalizationManager { ResourceManager = global::Localization.RadResources.ResourceManager};
                DispatcherHelper.Initialize(); //инциализация диспетчера для поддержки многопоточности
                AutomationManager.AutomationMode = default(AutomationMode);
                var view = new View.StartView { DataContext = new StartViewModel() };
	            view.Show();
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при запуске: \r\n" + ex.StackTrace);
                // The inner exception gets its own log entry with its own stack trace, because the
                // first entry records only the outer trace.
                if (ex.InnerException != null)
                {
                    LogManager.GetCurrentClassLogger().Error(ex.InnerException, "\r\n" + ex.InnerException.StackTrace);
                }
                // The bare throw rethrows the same exception with its original stack, so a failed
                // startup is not hidden after it has been logged.
                throw;
            }
        }

        private void TurnOffIndexing()
        {
            try
            {
                // The folder is CommonDocuments combined with the ValneviaFolder setting. Any
                // failure here is only logged, and startup continues.
                var folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                                    global::Melnoro.Properties.Settings.Default.ValneviaFolder);

                // The new flag is OR-ed into the folder's current attributes, so attributes
                // already set, such as Directory, stay in place.
                System.IO.File.SetAttributes(folder, System.IO.File.GetAttributes(folder) | System.IO.FileAttributes.NotContentIndexed);
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке отключить индексирование в папке ПО МИР");
            }

        }
    }
}
