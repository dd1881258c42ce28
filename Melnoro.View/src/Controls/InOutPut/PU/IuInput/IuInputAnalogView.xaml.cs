/*
 * Prepares a grid-based view: base setup gets the grid, the inherited handler receives selection
 * changes, and drag operations on the grid are stopped.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.IuInput
{

    /// <summary>
    /// Логика взаимодействия для IuInputAnalogView.xaml
    /// </summary>
    public partial class IuInputAnalogView : BaseGridInputView
    {
        public IuInputAnalogView()
        {
            // The calls below use InputDataGrid, which exists only after this loads the XAML.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            // Handled ends the routing so the cancel set above stays in effect.
            e.Handled = true;
        }
    }
}
