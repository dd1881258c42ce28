// Stand-in for Telerik UI for WPF: RadWindow (a header and content shown in a WPF Window of its own),
// DialogParameters and RadWindow.Alert.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class RadWindow : HeaderedContentControl
    {
        private Window _host;
        private bool _sizeToContent;

        public bool? DialogResult { get; set; }

        public ContentControl Owner { get; set; }

        public WindowStartupLocation WindowStartupLocation { get; set; }

        /// <summary>Telerik's flag: true sizes the window to its content.</summary>
        public bool SizeToContent
        {
            get { return _sizeToContent; }
            set
            {
                _sizeToContent = value;
                if (_host != null)
                    _host.SizeToContent = value ? System.Windows.SizeToContent.WidthAndHeight : System.Windows.SizeToContent.Manual;
            }
        }

        public event EventHandler Closed;

        public void Show()
        {
            CreateHost().Show();
        }

        public bool? ShowDialog()
        {
            CreateHost().ShowDialog();
            return DialogResult;
        }

        public void Close()
        {
            if (_host == null) return;
            var host = _host;
            if (DialogResult.HasValue && host.IsLoaded && System.Windows.Interop.ComponentDispatcher.IsThreadModal)
            {
                try { host.DialogResult = DialogResult; } catch (InvalidOperationException) { }
            }
            host.Close();
        }

        private Window CreateHost()
        {
            _host = new Window
            {
                Content = this,
                Title = Header?.ToString(),
                WindowStartupLocation = WindowStartupLocation,
                Owner = Owner == null ? null : Window.GetWindow(Owner),
                SizeToContent = _sizeToContent ? System.Windows.SizeToContent.WidthAndHeight : System.Windows.SizeToContent.Manual
            };
            if (!double.IsNaN(Width)) _host.Width = Width;
            if (!double.IsNaN(Height)) _host.Height = Height;
            _host.Closed += (s, e) =>
            {
                _host.Content = null;
                _host = null;
                Closed?.Invoke(this, EventArgs.Empty);
            };
            return _host;
        }

        /// <summary>Shows a message with an OK button.</summary>
        public static void Alert(DialogParameters parameters)
        {
            var owner = parameters.Owner == null ? null : Window.GetWindow(parameters.Owner);
            var text = parameters.Content?.ToString() ?? string.Empty;
            var caption = parameters.Header?.ToString() ?? string.Empty;
            if (owner != null)
                MessageBox.Show(owner, text, caption, MessageBoxButton.OK);
            else
                MessageBox.Show(text, caption, MessageBoxButton.OK);
        }
    }

    public class DialogParameters
    {
        public object Content { get; set; }
        public object Header { get; set; }
        public ContentControl Owner { get; set; }
    }
}
