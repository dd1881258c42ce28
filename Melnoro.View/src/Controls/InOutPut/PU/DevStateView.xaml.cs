/*
 * Code-behind for a grid input view: it loads the XAML, passes the grid to the base setup and
 * cancels drags started from the grid.
 */
using System.Windows;

namespace Melnoro.View.Controls.InOutPut.PU
{
    /// <summary>
    /// Логика взаимодействия для DevStateView.xaml
    /// </summary>
    public partial class DevStateView : BaseGridInputView
    {
        public DevStateView()
        {
            // InputDataGrid is created here from the XAML, so the grid calls below must come
            // after.
            InitializeComponent();
            InitSfDataGrid(this.InputDataGrid);

            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void InputView_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
