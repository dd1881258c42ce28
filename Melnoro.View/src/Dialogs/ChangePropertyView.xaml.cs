using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ChangePropertyView.xaml
    /// </summary>
    public partial class ChangePropertyView : UserControl
    {
        public ChangePropertyView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
