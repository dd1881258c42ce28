using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for DiskReplacementWizardView.xaml
    /// </summary>
    public partial class DiskReplacementWizardView : UserControl
    {
        public DiskReplacementWizardView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The steps go by the view model's page index, which runs the step's work and refuses the move when it fails.
        /// </summary>
        private void Back_Click(object sender, RoutedEventArgs e)
        {
            if (Pages.SelectedIndex > 0)
                Pages.SelectedIndex--;
        }

        private void Next_Click(object sender, RoutedEventArgs e)
        {
            if (Pages.SelectedIndex < Pages.Items.Count - 1)
                Pages.SelectedIndex++;
        }

        private void Finish_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
