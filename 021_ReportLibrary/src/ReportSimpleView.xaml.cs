using System.Windows.Controls;

namespace ReportLibrary
{
    /// <summary>
    /// Логика взаимодействия для ReportSimpleView.xaml
    /// </summary>
    public partial class ReportSimpleView : UserControl
    {
        /// <summary>
        /// A view with no content of its own.
        /// </summary>
        public ReportSimpleView()
        {
            InitializeComponent();
        }
    }
}
