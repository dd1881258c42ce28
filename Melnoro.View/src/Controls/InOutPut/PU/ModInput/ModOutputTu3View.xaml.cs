/*
 * Sets up an output grid view: XAML first, then base grid setup and selection handling, with
 * dragging refused.
 */
using System;
using System.Windows;
using System.Windows.Controls;


namespace Melnoro.View.Controls.InOutPut.PU.ModInput
{
    /// <summary>
    /// ModOutputTu3View.xaml 的交互逻辑
    /// </summary>
    public partial class ModOutputTu3View : BaseGridInputView
    {
        public ModOutputTu3View()
        {
            // Creates InputDataGrid before the lines below use it.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // The drag is cancelled and the event marked handled.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
