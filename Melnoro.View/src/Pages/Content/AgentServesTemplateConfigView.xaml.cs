using System.Windows.Controls;

namespace Melnoro.View.Pages.Content
{
    /// <summary>
    /// Interaction logic for AgentServesTemplateConfigView.xaml
    /// </summary>
    public partial class AgentServesTemplateConfigView : UserControl
    {
        public AgentServesTemplateConfigView()
        {
            InitializeComponent();
        }
    }
}
