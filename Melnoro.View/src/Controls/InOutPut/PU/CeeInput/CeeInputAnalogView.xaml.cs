/*
 * Sets up a data grid view: the grid goes to the inherited InitSfDataGrid, its selection changes
 * go to the inherited handler, and drags on it are refused.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.CeeInput
{
    /// <summary>
    /// Логика взаимодействия для CeeInputAnalogView.xaml
    /// </summary>
    public partial class CeeInputAnalogView : BaseGridInputView
    {
        public CeeInputAnalogView()
        {
            // This must run first, because InputDataGrid is assigned only when the XAML is loaded
            // here.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancel ends a drag at its next continue check, so no drop can complete.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
