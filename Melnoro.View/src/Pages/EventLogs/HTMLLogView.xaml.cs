/*
 * Code-behind for a WPF control that opens an HTML log. Its load handler takes the file path from
 * an HtmlLogViewModel data context and navigates the sending WebBrowser to that path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Melnoro.ViewModel.PageViewModels.EventLogs;

namespace Melnoro.View.Pages.EventLogs
{
    /// <summary>
    /// Interaction logic for HTMLLogView.xaml
    /// </summary>
    public partial class HTMLLogView : UserControl
    {
        public HTMLLogView()
        {
            InitializeComponent();
        }
        
        private void WebBrowser_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = this.DataContext as HtmlLogViewModel;
            // Navigation happens only when the view model is present and visible and its path is
            // not blank; new Uri still throws on a relative path.
            if (viewModel != null && viewModel.Visible && !string.IsNullOrWhiteSpace(viewModel.HtmlFilePath))
            {
                var webBrowser = sender as WebBrowser;
                
                if(webBrowser!=null)
                    webBrowser.Navigate(new Uri(viewModel.HtmlFilePath));
            }
        }
    }
}
