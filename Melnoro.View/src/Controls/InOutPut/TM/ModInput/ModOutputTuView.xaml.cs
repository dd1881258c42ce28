/*
 * Code-behind for a WPF view: the constructor loads the XAML, sets up InputDataGrid and hooks its
 * selection changes, and drags from the grid are cancelled.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.ModInput
{
    /// <summary>
    /// ModOutputTuView.xaml 的交互逻辑
    /// </summary>
    public partial class ModOutputTuView
    {
        public ModOutputTuView()
        {
            // Comes first, because InputDataGrid is built from the XAML loaded here.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }
        private void InputDataGrid_PreviewQueryContinueDrag(object sender, System.Windows.QueryContinueDragEventArgs e)
        {
            // Cancelling on each query stops every drag from the grid at its start.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
