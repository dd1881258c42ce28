/*
 * Code-behind for the oscillogram page, which turns a double-click in its list into the view
 * model's download-and-view command.
 */
using System.Windows.Controls;
using System.Windows.Input;

using Melnoro.ViewModel.PageViewModels.Oscillograms;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for OscilogramsPageView.xaml
    /// </summary>
    public partial class OscilogramsPageView : UserControl
    {
        #region .ctor

        /// <summary>
        /// .ctor
        /// </summary>
        public OscilogramsPageView()
        { InitializeComponent(); }

        #endregion .ctor


        #region EventHandlers/ListBox

        /// <summary>
        /// Does nothing unless the DataContext is an OscillogramsViewModel. The command is executed
        /// with a null parameter, so it acts on whatever selection the view model holds.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (DataContext is not OscillogramsViewModel vm)
                return;
            vm.DownloadAndViewSelectedOscCommand.Execute(null);
        }

        #endregion EventHandlers/ListBox
    }
}
