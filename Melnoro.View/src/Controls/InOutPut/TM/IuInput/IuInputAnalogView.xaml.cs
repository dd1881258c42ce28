/*
 * Code-behind for a WPF view: the constructor sets up InputDataGrid and hooks its selection
 * changes, drags from the grid are cancelled, and each context-menu opening passes the selected
 * cells and three menu items to OnPopupMenu.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.IuInput
{
    /// <summary>
    /// IuInputAnalogView.xaml 的交互逻辑
    /// </summary>
    public partial class IuInputAnalogView
    {
        public IuInputAnalogView()
        {
            // Runs before InitSfDataGrid so the grid from the XAML exists when it is set up.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }


        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
           // A fresh list is built on each opening, and OnPopupMenu gets the items in this order.
           List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(OnEvent);
            menuItems.Add(OnRequestAndEvents);
            menuItems.Add(OnConstantlyUpdateValueOnController);
            // Cells are read when the menu opens, so the menu works on the current selection.
            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }
    }
}
