using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for OpcControllerSearchView.xaml
    /// </summary>
    public partial class OpcControllerSearchView : UserControl
    {
        public OpcControllerSearchView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
