// Stand-in for Telerik UI for WPF: RadSpreadsheet, the control that shows a workbook (stubs/TelerikDocuments).
using System.Windows.Controls;
using Telerik.Windows.Documents.Spreadsheet.Model;

namespace Telerik.Windows.Controls
{
    public class RadSpreadsheet : Control
    {
        public Workbook Workbook { get; set; }
    }
}
