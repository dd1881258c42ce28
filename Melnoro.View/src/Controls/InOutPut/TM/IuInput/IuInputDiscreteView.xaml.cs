/*
 * Code-behind for a WPF view that prepares InputDataGrid and hooks its selection changes, cancels
 * every drag from the grid, and on each context-menu opening hands the selected cells and three
 * menu items to OnPopupMenu.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.IuInput
{
    /// <summary>
    /// IuInputDiscreteView.xaml 的交互逻辑
    /// </summary>
    public partial class IuInputDiscreteView
    {
        public IuInputDiscreteView()
        {
            // Must precede InitSfDataGrid, since InputDataGrid is built from the XAML loaded here.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }


        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancel ends the drag at its first query, and Handled keeps ordinary handlers later
            // on the route from acting on it.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
           // Rebuilt on every opening, so each popup gets the same three items in this order.
           List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(OnEvent);
            menuItems.Add(OnRequestAndEvents);
            menuItems.Add(OnConstantlyUpdateValueOnController);
            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }
    }
}
