using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SetTimeRangeView.xaml
    /// </summary>
    public partial class SetTimeRangeView : UserControl
    {
        public SetTimeRangeView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
