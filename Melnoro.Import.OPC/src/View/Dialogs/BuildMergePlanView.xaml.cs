using System.Windows.Controls;

namespace Melnoro.Import.OPC.View.Dialogs
{
    /// <summary>
    /// Interaction logic for BuildMergePlanView.xaml
    /// </summary>
    public partial class BuildMergePlanView : UserControl
    {
        public BuildMergePlanView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
