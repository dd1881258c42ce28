using System.Windows.Controls;

namespace ReportLibrary
{
    /// <summary>
    /// Логика взаимодействия для ReportSimpleView.xaml
    /// </summary>
    public partial class ReportSimpleView : UserControl
    {
        /// <summary>
        /// The view of the report window's view model (ReportDialogViewModel) in the dialog window.
        /// </summary>
        public ReportSimpleView()
        {
            InitializeComponent();
        }
    }
}
