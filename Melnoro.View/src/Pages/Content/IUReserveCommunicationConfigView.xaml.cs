using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for IUReserveCommunicationConfigView.xaml
    /// </summary>
    public partial class IUReserveCommunicationConfigView : UserControl
    {
        public IUReserveCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
