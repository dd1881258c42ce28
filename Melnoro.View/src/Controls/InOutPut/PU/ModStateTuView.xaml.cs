/*
 * Code-behind for a grid view that sets up InputDataGrid when built and cancels drags that start
 * in it. The Loaded handler has an empty body, so loading adds no extra step.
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
    /// PUE状态输入视图
    /// </summary>
    public partial class ModStateTuView
    {
        public ModStateTuView()
        {
            // InitializeComponent creates the named InputDataGrid, so it has to run before the
            // grid is passed on or subscribed to.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void InputView_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
