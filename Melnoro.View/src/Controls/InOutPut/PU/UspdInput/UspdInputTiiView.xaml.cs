/*
 * Code-behind for a parameter grid view that prepares InputDataGrid at construction and refuses
 * drag-and-drop out of it.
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
    /// PUE带电设备参数输入视图
    /// </summary>
    public partial class UspdInputTiiView
    {
        public UspdInputTiiView()
        {
            // Runs before the grid is touched, because InputDataGrid is only assigned by
            // InitializeComponent.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
