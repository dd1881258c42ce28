/*
 * Shows a grid view built like the other input views, with the same setup, selection hook and drag
 * cancelling, whose context menu hands the current cell selection together with the OnEvent and
 * OnRequestAndEvents items to OnPopupMenu each time it opens.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interactivity;

namespace Melnoro.View.Controls.InOutPut.TM.UspdInput
{
	/// <summary>
	/// Interaction logic for UspdInputTiiView.xaml
	/// </summary>
	public partial class UspdInputTiiView 
	{
		public UspdInputTiiView()
		{
			InitializeComponent();
			InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
		}

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void ContextMenu_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // A fresh list is built on every opening, always in the order OnEvent then
            // OnRequestAndEvents, so OnPopupMenu receives the selection current at that moment.
            var menuItems = new List<MenuItem>
            {
                OnEvent, OnRequestAndEvents
            };

            OnPopupMenu(InputDataGrid.GetSelectedCells(), menuItems);
        }

    }
}
