using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for GenerateResetTokenView.xaml
    /// </summary>
    public partial class GenerateResetTokenView : UserControl
    {
        public GenerateResetTokenView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
