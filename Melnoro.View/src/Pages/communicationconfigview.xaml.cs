/*
 * Code-behind for the communication settings page that forwards key events to the bound view
 * model's help handler.
 */
namespace Melnoro.View.Pages
{
    using System.Windows.Controls;
    using System.Windows.Input;

    using Melnoro.ViewModel.PageViewModels.Communication;

    /// <summary>
    /// Логика взаимодействия для CommunicationConfigView.xaml
    /// </summary>
    public partial class CommunicationConfigView : UserControl
    {


        public CommunicationConfigView()
        {
            InitializeComponent();
        }

        private void ShowHelp(object sender, KeyEventArgs e)
        {
            // DataContext is read at each key event, so whichever model is bound at that moment
            // receives the call.
            var vmd = this.DataContext as CommunicationConfigViewModel;
            vmd.ShowHelp(sender, e);
        }

    }
}
