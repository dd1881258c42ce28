/*
 * Code-behind for an output grid view. Its constructor loads the markup, hands InputDataGrid to
 * InitSfDataGrid and subscribes InputDataGridOnSelectionChanged, while the drag handler stops
 * drags from the grid.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Melnoro.ViewModel;

#endregion

namespace Melnoro.View.Controls.InOutPut.PU
{
    /// <summary>
    /// 水汽输出视图
    /// </summary>
    public partial class OutputTuVIew
    {
        public OutputTuVIew()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Setting Cancel during PreviewQueryContinueDrag ends the drag before any drop can
            // happen.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

    }
}
