/*
 * Connects its data grid to the inherited InitSfDataGrid and selection handler, and cancels any
 * drag from the grid so rows cannot be dragged out.
 */
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.ModInput
{
    /// <summary>
    /// Логика взаимодействия для ModOutputTuView.xaml
    /// </summary>
    public partial class ModOutputTuView : BaseGridInputView
    {
        public ModOutputTuView()
        {
            // InputDataGrid is created by this XAML load, so InitSfDataGrid and the subscription
            // below must follow it.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel aborts the drag as soon as this check runs.
            e.Action = DragAction.Cancel;
            // Handled halts further routing, so the cancel is final.
            e.Handled = true;
        }
    }
}
