/*
 * Code-behind for a grid output view on the grid input base class, doing grid setup there and
 * cancelling drags out of the grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.IuInput
{
    /// <summary>
    /// Логика взаимодействия для IuOutputTu3View.xaml
    /// </summary>
    public partial class IuOutputTu3View : BaseGridInputView
    {
        public IuOutputTu3View()
        {
            InitializeComponent();
            InitSfDataGrid(this.InputDataGrid);
            
            // Subscribed after the base setup, once the grid exists.
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancelled drags end with no drop.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
