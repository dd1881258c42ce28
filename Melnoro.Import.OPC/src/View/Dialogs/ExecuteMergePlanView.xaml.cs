using System.Windows.Controls;

namespace Melnoro.Import.OPC.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ExecuteMergePlanView.xaml
    /// </summary>
    public partial class ExecuteMergePlanView : UserControl
    {
        public ExecuteMergePlanView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
