/*
 * Wires its data grid into the inherited setup and selection handling, and cancels every drag that
 * reaches its drag handler.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.IuInput
{
    /// <summary>
    /// Логика взаимодействия для IuInputDiscreteView.xaml
    /// </summary>
    public partial class IuInputDiscreteView : BaseGridInputView
    {
        public IuInputDiscreteView()
        {
            // Runs before InitSfDataGrid, since that call needs the InputDataGrid created from
            // XAML here.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel aborts the drag on this check, so items cannot be dropped elsewhere.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
