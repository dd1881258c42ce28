/*
 * Creates the view from XAML, lets the base class set up and follow its grid, and blocks any drag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Melnoro.ViewModel;

namespace Melnoro.View.Controls.InOutPut.PU.SubInput
{
    /// <summary>
    /// SubInputTitView.xaml 的交互逻辑
    /// </summary>
    public partial class SubInputTitView : BaseGridInputView
    {
        public SubInputTitView()
        {
            // InputDataGrid is created here, so this call must stay first.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Stops the drag and marks the event handled.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
