/*
 * Code-behind for a grid input view. Construction prepares InputDataGrid and hooks its selection
 * handler, and a drag handler cancels any drag started from the grid.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;


#endregion

namespace Melnoro.View.Controls.InOutPut.PU
{
    /// <summary>
    /// PUE状态输入视图
    /// </summary>
    public partial class IuStateView 
    {
        public IuStateView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
     
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancelling at the first continue query aborts the drag-and-drop, and marking it
            // handled stops the event routing further.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
