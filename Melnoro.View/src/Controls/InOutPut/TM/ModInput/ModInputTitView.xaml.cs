/*
 * Code-behind for a WPF view: the constructor sets up InputDataGrid and hooks its selection
 * changes, drags from the grid are cancelled, and each context-menu opening gives OnPopupMenu the
 * selected cells and two menu items.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Melnoro.View.Controls.InOutPut.TM.ModInput
{
    /// <summary>
    /// ModInputTitView.xaml 的交互逻辑
    /// </summary>
    public partial class ModInputTitView
    {
        public ModInputTitView()
        {
            // Loads the XAML that creates InputDataGrid, so it must run before InitSfDataGrid.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancelling at every query aborts any drag from the grid as soon as it starts.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Only OnEvent and OnRequestAndEvents are passed here, leaving
            // OnConstantlyUpdateValueOnController out of this view's menu list.
            List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(OnEvent);
            menuItems.Add(OnRequestAndEvents);
            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }
    }
}
