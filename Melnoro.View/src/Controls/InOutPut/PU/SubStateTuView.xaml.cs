/*
 * Code-behind for a grid input view. The constructor sets up InputDataGrid and its selection
 * handler, a preview drag handler cancels drags, and the Loaded handler has an empty body.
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
    /// PUE水汽输入视图
    /// </summary>
    public partial class SubStateTuView
    {
        

        public SubStateTuView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Handled is set on the preview event, so the bubbling QueryContinueDrag handlers
            // later on the route do not treat the event as pending.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }

        private void InputView_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
