/*
 * Code-behind for a WPF view that sets up InputDataGrid, hooks its selection changes, cancels
 * drags from the grid and, on each context-menu opening, passes the selected cells and three menu
 * items to OnPopupMenu.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.IuInput
{
    /// <summary>
    /// IuStateView.xaml 的交互逻辑
    /// </summary>
    public partial class IuStateView
    {
        public IuStateView()
        {
            // Has to come first, because InputDataGrid exists only after the XAML is loaded.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }


        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancel stops the drag on its first query, and Handled keeps ordinary handlers later
            // on the route from overriding it.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Built anew each opening, so OnPopupMenu always receives these three items in this
            // order.
            List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(OnEvent);
            menuItems.Add(OnRequestAndEvents);
            menuItems.Add(OnConstantlyUpdateValueOnController);
            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }
    }
}
