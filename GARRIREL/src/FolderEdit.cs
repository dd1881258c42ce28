using System.Windows;
using System.Windows.Controls;

namespace GARRIREL
{
    /// <summary>
    /// Folder path: a text box and a button that opens the folder browser. Text is the path.
    /// </summary>
    public class FolderEdit : UserControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(FolderEdit),
                new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        private readonly TextBox _path;
        private readonly Button _browse;

        public FolderEdit()
        {
            _path = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
            _browse = new Button { Content = "...", MinWidth = 24 };
            _path.TextChanged += (s, e) => SetValue(TextProperty, _path.Text);
            _browse.Click += Browse_Click;

            var panel = new DockPanel();
            DockPanel.SetDock(_browse, Dock.Right);
            panel.Children.Add(_browse);
            panel.Children.Add(_path);
            Content = panel;
        }

        public string Text
        {
            get { return GetValue(TextProperty) as string; }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>A read-only box also hides the browse button.</summary>
        public bool IsReadOnly
        {
            get { return _path.IsReadOnly; }
            set
            {
                _path.IsReadOnly = value;
                _browse.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var edit = (FolderEdit)d;
            var text = e.NewValue as string ?? string.Empty;
            if (edit._path.Text != text) edit._path.Text = text;
        }

        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = Text ?? string.Empty })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Text = dialog.SelectedPath;
            }
        }
    }
}
