using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for CurrentMeteringsGraphView.xaml
    /// </summary>
    public partial class CurrentMeteringsGraphView : UserControl
    {
        public CurrentMeteringsGraphView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
