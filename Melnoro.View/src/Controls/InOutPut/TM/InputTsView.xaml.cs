using System.Windows;

namespace Melnoro.View.Controls.InOutPut.TM
{
    /// <summary>
    /// Interaction logic for InputTsView.xaml
    /// </summary>
    public partial class InputTsView : BaseGridInputView
    {
        public InputTsView()
        {
            InitializeComponent();

            // Для корректной работы связи столбца минимума и столбцов пределов.
            InitSfDataGrid(InputDataGrid);

            // для TSDTempGridInputView это событие производные классы не должны брать.
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        /// <summary>
        /// Cancels every drag from this grid so rows and cells cannot be dragged out.
        /// </summary>
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

    }
}
