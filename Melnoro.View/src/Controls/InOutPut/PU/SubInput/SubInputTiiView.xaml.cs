/*
 * Loads the markup, sets up the grid through InitSfDataGrid, subscribes a selection handler and
 * cancels every drag from InputDataGrid, the same wiring as the sibling grid views.
 */
#region

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Syncfusion.UI.Xaml.Grid;
using Melnoro.ViewModel;

#endregion

namespace Melnoro.View.Controls.InOutPut.PU.SubInput
{
    /// <summary>
    /// PUE低压参数输入视图
    /// </summary>
    public partial class SubInputTiiView
    {
        public SubInputTiiView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            // Subscribed after InitSfDataGrid, so the selection handler is attached only once the
            // grid has been through that setup.
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
