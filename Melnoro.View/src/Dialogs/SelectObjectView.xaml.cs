using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectObjectView.xaml
    /// </summary>
    public partial class SelectObjectView : UserControl
    {
        public SelectObjectView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
