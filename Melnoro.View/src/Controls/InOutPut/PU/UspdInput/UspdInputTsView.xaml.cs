/*
 * Code-behind for a grid input view that prepares InputDataGrid when constructed and cancels every
 * drag begun in it.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Melnoro.ViewModel;

#endregion

namespace Melnoro.View.Controls.InOutPut.PU.UspdInput
{
    /// <summary>
    /// 变压器输入视图
    /// </summary>
    public partial class UspdInputTsView
    {
        public UspdInputTsView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            // Attaching after InitializeComponent and InitSfDataGrid means the handler is never
            // bound to a null grid.
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
