/*
 * Code-behind for a grid input view; its only logic is the base grid setup and cancelling drags
 * out of the grid.
 */
using System.Windows;

namespace Melnoro.View.Controls.InOutPut.PU
{
    /// <summary>
    /// Логика взаимодействия для InputTsCp2View.xaml
    /// </summary>
    public partial class InputTsCp2View : BaseGridInputView
    {
        public InputTsCp2View()
        {
            InitializeComponent();
            InitSfDataGrid(this.InputDataGrid);

            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel ends the drag-and-drop without any drop taking place.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }


    }
}
