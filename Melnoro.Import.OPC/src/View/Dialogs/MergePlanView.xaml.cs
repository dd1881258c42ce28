using System.Windows.Controls;

namespace Melnoro.Import.OPC.View.Dialogs
{
    /// <summary>
    /// Interaction logic for MergePlanView.xaml
    /// </summary>
    public partial class MergePlanView : UserControl
    {
        public MergePlanView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
