/*
 * Code-behind for a grid input view that does the base grid setup and cancels drags; when its
 * context menu opens, it passes three menu items and the selected cells to the base class.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Melnoro.Model;

namespace Melnoro.View.Controls.InOutPut.TM.CeeInput
{
    /// <summary>
    /// Логика взаимодействия для CeeInputAnalogView.xaml
    /// </summary>
    public partial class CeeInputAnalogView : BaseGridInputView
    {
        public CeeInputAnalogView()
        {
            InitializeComponent();
            InitSfDataGrid(this.InputDataGrid);

            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        /// <summary>
        /// Runs on every opening, so a new list is built and the selection is read at that moment.
        /// </summary>
        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            var popupmenuItemList = new List<MenuItem>();
            popupmenuItemList.Add(OnEvent);
            popupmenuItemList.Add(OnRequestAndEvents);
            popupmenuItemList.Add(OnConstantlyUpdateValueOnController);
            // OnPopupMenu receives the items in the order they were added.
            OnPopupMenu(InputDataGrid.GetSelectedCells(), popupmenuItemList);
        }
    }
}
