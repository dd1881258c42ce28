using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for AgentOperatorPanelConfigView.xaml
    /// </summary>
    public partial class AgentOperatorPanelConfigView : UserControl
    {
        public AgentOperatorPanelConfigView()
        {
            InitializeComponent();
        }
    }
}
