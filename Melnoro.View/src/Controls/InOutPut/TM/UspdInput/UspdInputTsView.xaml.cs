/*
 * Loads the grid view's layout, configures InputDataGrid through the shared routine, subscribes to
 * selection changes and refuses drag and drop.
 */
namespace Melnoro.View.Controls.InOutPut.TM.UspdInput
{
    /// <summary>
    /// Логика взаимодействия для UspdInputTsView.xaml
    /// </summary>
    public partial class UspdInputTsView
    {
        public UspdInputTsView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            e.Action = System.Windows.DragAction.Cancel;
            // Handled keeps the default continue-drag logic from overriding the Cancel set above.
            e.Handled = true;
        }
    }
}
