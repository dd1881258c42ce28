using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ServiceWorkProgressView.xaml
    /// </summary>
    public partial class ServiceWorkProgressView : UserControl
    {
        public ServiceWorkProgressView()
        {
            InitializeComponent();
        }
    }
}
