using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SlowOperationIndicatorView.xaml
    /// </summary>
    public partial class SlowOperationIndicatorView : UserControl
    {
        public SlowOperationIndicatorView()
        {
            InitializeComponent();
        }
    }
}
