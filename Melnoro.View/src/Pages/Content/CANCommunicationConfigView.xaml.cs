using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for CANCommunicationConfigView.xaml
    /// </summary>
    public partial class CANCommunicationConfigView : UserControl
    {
        public CANCommunicationConfigView()
        {
            InitializeComponent();
        }
    }
}
