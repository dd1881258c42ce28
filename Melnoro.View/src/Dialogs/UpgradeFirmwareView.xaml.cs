using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for UpgradeFirmwareView.xaml
    /// </summary>
    public partial class UpgradeFirmwareView : UserControl
    {
        public UpgradeFirmwareView()
        {
            InitializeComponent();
        }
    }
}
