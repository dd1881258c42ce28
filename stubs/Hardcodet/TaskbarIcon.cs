// Stand-in for Hardcodet's WPF NotifyIcon: TaskbarIcon (a tray icon with balloon tips, on the Windows Forms
// NotifyIcon), BalloonIcon and the XML namespace http://www.hardcodet.net/taskbar.
using System;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.hardcodet.net/taskbar", "Hardcodet.Wpf.TaskbarNotification")]

namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }

    /// <summary>
    /// A tray icon shown while the element lives; balloon tips and the tray's clicks come back as routed events.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        public static readonly RoutedEvent TrayBalloonTipClickedEvent =
            EventManager.RegisterRoutedEvent("TrayBalloonTipClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly RoutedEvent TrayMouseDoubleClickEvent =
            EventManager.RegisterRoutedEvent("TrayMouseDoubleClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        private System.Windows.Forms.NotifyIcon _icon;

        public TaskbarIcon()
        {
            Visibility = Visibility.Collapsed;
            Loaded += (s, e) => CreateIcon();
            Unloaded += (s, e) => Dispose();
        }

        public event RoutedEventHandler TrayBalloonTipClicked
        {
            add { AddHandler(TrayBalloonTipClickedEvent, value); }
            remove { RemoveHandler(TrayBalloonTipClickedEvent, value); }
        }

        public event RoutedEventHandler TrayMouseDoubleClick
        {
            add { AddHandler(TrayMouseDoubleClickEvent, value); }
            remove { RemoveHandler(TrayMouseDoubleClickEvent, value); }
        }

        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            CreateIcon();
            _icon.ShowBalloonTip(10000, title ?? string.Empty, message ?? string.Empty, ToToolTipIcon(symbol));
        }

        public void Dispose()
        {
            if (_icon == null) return;
            _icon.Visible = false;
            _icon.Dispose();
            _icon = null;
        }

        private void CreateIcon()
        {
            if (_icon != null) return;
            _icon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Visible = true
            };
            _icon.BalloonTipClicked += (s, e) => Dispatcher.Invoke(() => RaiseEvent(new RoutedEventArgs(TrayBalloonTipClickedEvent, this)));
            _icon.MouseDoubleClick += (s, e) => Dispatcher.Invoke(() => RaiseEvent(new RoutedEventArgs(TrayMouseDoubleClickEvent, this)));
        }

        private static System.Windows.Forms.ToolTipIcon ToToolTipIcon(BalloonIcon symbol)
        {
            switch (symbol)
            {
                case BalloonIcon.Info: return System.Windows.Forms.ToolTipIcon.Info;
                case BalloonIcon.Warning: return System.Windows.Forms.ToolTipIcon.Warning;
                case BalloonIcon.Error: return System.Windows.Forms.ToolTipIcon.Error;
                default: return System.Windows.Forms.ToolTipIcon.None;
            }
        }
    }
}
