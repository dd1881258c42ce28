/*
 * Code-behind for the time configuration control that passes each key press, with its sender and
 * arguments unchanged, to the TimeConfigViewModel's ShowHelp.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Melnoro.ViewModel.PageViewModels.Time;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for TimeConfigView.xaml
    /// </summary>
    public partial class TimeConfigView : UserControl
    {
        public TimeConfigView()
        {
            InitializeComponent();
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // The DataContext must be a TimeConfigViewModel, or par is null here.
            var par = DataContext as TimeConfigViewModel;
            par.ShowHelp(sender, e);
        }
    }
}
