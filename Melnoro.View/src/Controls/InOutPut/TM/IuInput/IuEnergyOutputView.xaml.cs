/*
 * Code-behind for a WPF view: the constructor loads the XAML, prepares InputDataGrid and hooks its
 * selection changes, and a drag-preview handler stops drags from the grid.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.IuInput
{
    /// <summary>
    /// IuEnergyOutputView.xaml 的交互逻辑
    /// </summary>
    public partial class IuEnergyOutputView
    {
        public IuEnergyOutputView()
        {
            // InitializeComponent must run first, because InputDataGrid comes from the loaded
            // XAML.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }


        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancelling on every query aborts a drag as soon as it starts, and marking it handled
            // keeps ordinary handlers later on the route from seeing it.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
