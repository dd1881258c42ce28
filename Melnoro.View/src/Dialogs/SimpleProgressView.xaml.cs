using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SimpleProgressView.xaml
    /// </summary>
    public partial class SimpleProgressView : UserControl
    {
        public SimpleProgressView()
        {
            InitializeComponent();
        }
    }
}
