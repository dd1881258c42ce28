/*
 * Code-behind for a WPF view: InputDataGrid is set up and its selection changes are hooked in the
 * constructor, drags from it are cancelled, and every context-menu opening sends the current
 * selected cells and three menu items to OnPopupMenu.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.IuInput
{
    /// <summary>
    /// IuInputDoubleDiscreteView.xaml 的交互逻辑
    /// </summary>
    public partial class IuInputDoubleDiscreteView
    {
        public IuInputDoubleDiscreteView()
        {
            // The XAML loaded here creates InputDataGrid, so this comes before InitSfDataGrid.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }


        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancelling on each query means no drag from the grid ever completes.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
          // A new list per opening keeps the three items, in this order, the same for every popup.
          List<MenuItem> menuItems = new List<MenuItem>();
            menuItems.Add(OnEvent);
            menuItems.Add(OnRequestAndEvents);
            menuItems.Add(OnConstantlyUpdateValueOnController);
            // Selection is read at opening time, so the menu acts on the cells selected right now.
            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }
    }
}
