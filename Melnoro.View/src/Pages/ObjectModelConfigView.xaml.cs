using System.Windows.Controls;

namespace Melnoro.View.Pages
{
    /// <summary>
    /// Interaction logic for ObjectModelConfigView.xaml
    /// </summary>
    public partial class ObjectModelConfigView : UserControl
    {
        public ObjectModelConfigView()
        {
            InitializeComponent();
        }
    }
}
