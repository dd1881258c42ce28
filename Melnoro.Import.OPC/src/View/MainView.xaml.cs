/*
 * Main window that lives in the system tray. It listens on the default messenger for
 * new-configuration, balloon-tip and shutdown messages, shows tray balloons for them, and reopens
 * on a balloon click or tray double-click. Closing only hides the window unless a shutdown message
 * arrived first.
 */
using Melnoro.Import.OPC.Messages;
using Melnoro.Import.OPC.Model.Properties;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Media;
using System.Windows;
using Dialogs;
using NLog;
using System.Windows.Markup;

namespace Melnoro.Import.OPC.View
{
   public partial class MainView
   {
      private readonly Helper _helper;
      private DateTime _prevNotifyTime;
      private bool _needClose;

      public MainView()
      {
         InitializeComponent();
         _helper = new Helper(this, Messenger.Default);
         _helper.RegisterDialogHandler<WpfDialogView>();
         // MinValue makes the first new-configuration balloon always show.
         _prevNotifyTime = DateTime.MinValue;
         Messenger.Default.Register<NewConfigDetected>(this, OnNewConfigDetected);
         Messenger.Default.Register<ShutdownNotifyMessage>(this, OnShutdown);
         Messenger.Default.Register<ShowBalloonTip>(this, OnShowBalloonTipMessage);

         // Makes WPF formatting in bindings follow the current culture, ru-RU after App startup,
         // rather than the default en-US language.
         Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
      }

      private void OnShutdown(ShutdownNotifyMessage obj)
      {
         try
         {
            _needClose = true;

            Close();
         }
         catch (Exception ex)
         {
            LogManager.GetCurrentClassLogger().Error(ex);
         }
      }

      private void OnShowBalloonTipMessage(ShowBalloonTip msg)
      {
         Tray.ShowBalloonTip(msg.Title, msg.Text, Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
      }

      private void OnNewConfigDetected(NewConfigDetected obj)
      {
         // Throttles balloons and sounds to one per 10 seconds: shown at 0 s, one at 6 s is
         // dropped, one at 11 s is shown.
         if ((DateTime.Now - _prevNotifyTime).TotalSeconds > 10)
         {
            Tray.ShowBalloonTip(Model.Properties.Resources.NewConfigBalloonTitle, string.Format(Model.Properties.Resources.NewConfigBallonText, obj.ConfigDescriptor.ControllerName, obj.ConfigDescriptor.ControllerItemId), Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
            _prevNotifyTime = DateTime.Now;
            SystemSounds.Asterisk.Play();
         }
      }

      private void Tray_TrayBalloonTipClicked(object sender, RoutedEventArgs e)
      {
         Show();
         Activate();
      }

      private void Tray_TrayMouseDoubleClick(object sender, RoutedEventArgs e)
      {
         Show();
         Activate();
      }

      /// <summary>
      /// Closing by the user hides the window to the tray; only OnShutdown's flag lets it really
      /// close.
      /// </summary>
      private void Window_Closing(object sender, CancelEventArgs e)
      {
         if (!_needClose)
         {
            e.Cancel = true;
            Hide();
         }
      }
   }
}
