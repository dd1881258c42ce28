/*
 * Starts the WPF application. The static constructor pins the thread and process-wide default
 * cultures to ru-RU before any window exists. OnStartup then upgrades user settings, builds every
 * service in the shared SimpleIoc container, initializes the UI dispatcher helper and opens the
 * start window with that container. A settings upgrade failure is only logged, so startup
 * continues with whatever settings load.
 */
using System;
using Grid;
using NLog.Targets;
using Melnoro.Import.OPC.Model;
using Melnoro.Import.OPC.Model.Merging;
using Melnoro.Import.OPC.Properties;
using Melnoro.Model.KP;
using GalaSoft.MvvmLight.Threading;
using Melnoro.Import.OPC.View;
using Melnoro.Import.OPC.ViewModel;
using System.Globalization;
using NLog;

namespace Melnoro.Import.OPC
{
   /// <summary>
   /// Логика взаимодействия для App.xaml
   /// </summary>
   public partial class App
   {
      /// <summary>
      /// Holds the container builder; its constructor does all the registration work, and the
      /// container itself is reached through the static Services.IoC.
      /// </summary>
      private Services _services;

      static App()
      {
         System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
         System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("ru-RU");

         // Setting only the current thread leaves threads started later on the system culture; the
         // reflection below also changes the defaults new threads pick up.
         SetDefaultCulture(new CultureInfo("ru-RU"));
      }

      /// <summary>
      /// Tries two pairs of private static CultureInfo field names. A pair the running runtime
      /// lacks throws and is skipped, so at most the matching pair takes effect and the method
      /// never fails.
      /// </summary>
      public static void SetDefaultCulture(CultureInfo culture)
      {
         System.Type type = typeof(CultureInfo);

         try
         {
            type.InvokeMember("s_userDefaultCulture",
                              System.Reflection.BindingFlags.SetField |
                              System.Reflection.BindingFlags.NonPublic |
                              System.Reflection.BindingFlags.Static,
                              null,
                              culture,
                              new object[] { culture });

            type.InvokeMember("s_userDefaultUICulture",
                              System.Reflection.BindingFlags.SetField |
                              System.Reflection.BindingFlags.NonPublic |
                              System.Reflection.BindingFlags.Static,
                              null,
                              culture,
                              new object[] { culture });
         }
         catch
         {
            //Ignore this
         }

         try
         {
            type.InvokeMember("m_userDefaultCulture",
                              System.Reflection.BindingFlags.SetField |
                              System.Reflection.BindingFlags.NonPublic |
                              System.Reflection.BindingFlags.Static,
                              null,
                              culture,
                              new object[] { culture });

            type.InvokeMember("m_userDefaultUICulture",
                              System.Reflection.BindingFlags.SetField |
                              System.Reflection.BindingFlags.NonPublic |
                              System.Reflection.BindingFlags.Static,
                              null,
                              culture,
                              new object[] { culture });
         }
         catch
         {
            //Ignore this
         }
      }

      protected override void OnStartup(System.Windows.StartupEventArgs e)
      {
         base.OnStartup(e);

         try
         {
            OPC.Properties.Settings.Default.Upgrade();
         }
         catch (Exception ex)
         {
            LogManager.GetCurrentClassLogger().Error(ex);
         }

         // Must precede the view model, which resolves its services from the container this
         // constructor fills.
         _services = new Services();

         // Captures the UI dispatcher for later cross-thread updates, so it runs on the UI thread
         // before any view model starts work.
         DispatcherHelper.Initialize();

         new StartView { DataContext = new StartViewModel(Services.IoC) }.Show();
      }
   }
}
