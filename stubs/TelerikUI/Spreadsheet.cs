// Stand-in for Telerik UI for WPF: RadSpreadsheet, the control that shows a workbook of Telerik Document
// Processing (here the stubs/TelerikDocuments model).
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Controls
{
    public class RadSpreadsheet : Control
    {
        public static readonly DependencyProperty WorkbookProperty =
            DependencyProperty.Register("Workbook", typeof(Workbook), typeof(RadSpreadsheet), new PropertyMetadata(null));

        public Workbook Workbook
        {
            get { return (Workbook)GetValue(WorkbookProperty); }
            set { SetValue(WorkbookProperty, value); }
        }
    }
}
