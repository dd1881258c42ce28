namespace Valnevia.Controls.StartView
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;

    /// <summary>
    /// Loading screen of a program: shows the product name, version and status text of the start view
    /// model while it loads. When Loading turns false it runs ShowMainViewCommand and collapses, so the
    /// window that hosts it can close.
    /// </summary>
    public class StartViewControl : UserControl
    {
        public static readonly DependencyProperty LoadingProperty =
            DependencyProperty.Register("Loading", typeof(bool), typeof(StartViewControl), new PropertyMetadata(true, OnLoadingChanged));

        public static readonly DependencyProperty StatusTextProperty =
            DependencyProperty.Register("StatusText", typeof(string), typeof(StartViewControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ProductNameProperty =
            DependencyProperty.Register("ProductName", typeof(string), typeof(StartViewControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty VersionProperty =
            DependencyProperty.Register("Version", typeof(string), typeof(StartViewControl), new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty ShowMainViewCommandProperty =
            DependencyProperty.Register("ShowMainViewCommand", typeof(ICommand), typeof(StartViewControl), new PropertyMetadata(null, OnShowMainViewCommandChanged));

        public StartViewControl()
        {
            // The start view model is the DataContext of the hosting window; the control reads its
            // members by these names.
            SetBinding(LoadingProperty, new Binding("Loading"));
            SetBinding(StatusTextProperty, new Binding("StatusText"));
            SetBinding(ProductNameProperty, new Binding("ProductName"));
            SetBinding(VersionProperty, new Binding("Version"));
            SetBinding(ShowMainViewCommandProperty, new Binding("ShowMainViewCommand"));

            var product = new TextBlock { FontSize = 20, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 0, 4) };
            product.SetBinding(TextBlock.TextProperty, new Binding("ProductName") { Source = this });
            var version = new TextBlock { Margin = new Thickness(0, 0, 0, 12) };
            version.SetBinding(TextBlock.TextProperty, new Binding("Version") { Source = this });
            var progress = new ProgressBar { IsIndeterminate = true, Height = 6, Margin = new Thickness(0, 0, 0, 8) };
            var status = new TextBlock { TextWrapping = TextWrapping.Wrap };
            status.SetBinding(TextBlock.TextProperty, new Binding("StatusText") { Source = this });

            var panel = new StackPanel { Margin = new Thickness(24), MinWidth = 320 };
            panel.Children.Add(product);
            panel.Children.Add(version);
            panel.Children.Add(progress);
            panel.Children.Add(status);
            Content = panel;
        }

        public bool Loading
        {
            get { return (bool)GetValue(LoadingProperty); }
            set { SetValue(LoadingProperty, value); }
        }

        public string StatusText
        {
            get { return (string)GetValue(StatusTextProperty); }
            set { SetValue(StatusTextProperty, value); }
        }

        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        public string Version
        {
            get { return (string)GetValue(VersionProperty); }
            set { SetValue(VersionProperty, value); }
        }

        public ICommand ShowMainViewCommand
        {
            get { return (ICommand)GetValue(ShowMainViewCommandProperty); }
            set { SetValue(ShowMainViewCommandProperty, value); }
        }

        private static void OnLoadingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StartViewControl)d).TryFinish();
        }

        private static void OnShowMainViewCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StartViewControl)d).TryFinish();
        }

        /// <summary>
        /// Once loading is over and the command is known, shows the main view once and collapses.
        /// </summary>
        private void TryFinish()
        {
            if (Loading || Visibility == Visibility.Collapsed) return;
            var command = ShowMainViewCommand;
            if (command == null || !command.CanExecute(null)) return;
            command.Execute(null);
            Visibility = Visibility.Collapsed;
        }
    }
}
