using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for VectorDiagramView.xaml
    /// </summary>
    public partial class VectorDiagramView : UserControl
    {
        public VectorDiagramView()
        {
            InitializeComponent();
        }
    }
}
