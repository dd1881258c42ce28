/*
 * Code-behind for a WPF view that prepares InputDataGrid, hooks its selection changes, cancels
 * drags from the grid, and on each context-menu opening passes the selected cells and two menu
 * items to OnPopupMenu.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Melnoro.View.Controls.InOutPut.TM.ModInput
{
    /// <summary>
    /// ModInputTsView.xaml 的交互逻辑
    /// </summary>
    public partial class ModInputTsView
    {
        public ModInputTsView()
        {
            // Must run before InitSfDataGrid, since InputDataGrid comes from the XAML loaded here.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancel plus Handled means no drag from the grid goes on past its first query.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Just two items are passed here, with no OnConstantlyUpdateValueOnController, and the
            // list is rebuilt on every opening.
            List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(OnEvent);
            menuItems.Add(OnRequestAndEvents);
            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }
    }
}
