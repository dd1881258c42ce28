using System.Windows.Controls;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for ListOfWarningsView.xaml
    /// </summary>
    public partial class ListOfWarningsView : UserControl
    {
        public ListOfWarningsView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }
    }
}
