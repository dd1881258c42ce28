using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for TuneView.xaml
    /// </summary>
    public partial class TuneView : UserControl
    {
        public TuneView()
        {
            InitializeComponent();
        }
    }
}
