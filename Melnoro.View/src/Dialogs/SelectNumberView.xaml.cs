using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectNumberView.xaml
    /// </summary>
    public partial class SelectNumberView : UserControl
    {
        public SelectNumberView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
