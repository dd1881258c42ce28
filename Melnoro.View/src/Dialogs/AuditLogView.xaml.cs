using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for AuditLogView.xaml
    /// </summary>
    public partial class AuditLogView : UserControl
    {
        public AuditLogView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
