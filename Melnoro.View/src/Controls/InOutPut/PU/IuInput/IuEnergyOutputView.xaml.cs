/*
 * Hosts one data grid, passes it to the inherited InitSfDataGrid, routes its selection changes to
 * the base handler, and cancels any drag started on it.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.IuInput
{
    /// <summary>
    /// Логика взаимодействия для IuEnergyOutputView.xaml
    /// </summary>
    public partial class IuEnergyOutputView : BaseGridInputView
    {
        public IuEnergyOutputView()
        {
            // InputDataGrid stays null until this call builds the XAML tree, so the two lines
            // below depend on it.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            // Marking the event handled stops routing here, so no later handler can undo the
            // cancel.
            e.Handled = true;
        }
    }
}
