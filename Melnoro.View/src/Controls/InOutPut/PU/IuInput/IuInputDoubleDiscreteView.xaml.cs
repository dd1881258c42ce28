/*
 * Gives its grid to the inherited InitSfDataGrid, forwards the grid's selection changes to the
 * base handler, and aborts drags on the grid.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.IuInput
{
    /// <summary>
    /// Логика взаимодействия для IuInputDoubleDiscreteView.xaml
    /// </summary>
    public partial class IuInputDoubleDiscreteView : BaseGridInputView
    {
        public IuInputDoubleDiscreteView()
        {
            // Order matters: InputDataGrid is set by this XAML load and used by the next two
            // lines.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            // Handled keeps the event from travelling further, so the cancel is not overridden.
            e.Handled = true;
        }
    }
}
