/*
 * Builds a grid view whose grid is initialised by the base class, reports selection changes to the
 * inherited handler, and never lets a drag finish.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.IuInput
{
    /// <summary>
    /// Логика взаимодействия для IuOutputTu3View.xaml
    /// </summary>
    public partial class IuOutputTu3View : BaseGridInputView
    {
        public IuOutputTu3View()
        {
            // This creates InputDataGrid from XAML, so it must precede the calls that use the
            // grid.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel stops the drag at this check, before any drop target is reached.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
