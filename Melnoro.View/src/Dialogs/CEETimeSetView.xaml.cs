using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CEETimeSetView.xaml
    /// </summary>
    public partial class CEETimeSetView : UserControl
    {
        public CEETimeSetView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }

        private CEETimeSetViewModel ViewModel => DataContext as CEETimeSetViewModel;

        private void ShowHelp(object sender, KeyEventArgs e)
        {
            // F1 opens the help topic of the meters' time setting.
            ViewModel?.ShowHelp(sender, e);
        }

        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            // The view model runs the chosen operation on the checked meters.
            ViewModel?.StartButton_Click(sender, e);
        }

        private void RequestButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.RequestButton_Click(sender, e);
        }
    }
}
