using System.Windows.Controls;

namespace Melnoro.View.Pages.Journals
{
    /// <summary>
    /// Interaction logic for UspdJournalView.xaml
    /// </summary>
    public partial class UspdJournalView : UserControl
    {
        public UspdJournalView()
        {
            // Loads the XAML layout; this view has no other code-behind logic.
            InitializeComponent();
        }
    }
}
