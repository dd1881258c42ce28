/*
 * Grid input view that hooks its XAML grid into the base view's setup and selection handling,
 * while its drag handler stops drags.
 */
using System;
using System.Windows;

namespace Melnoro.View.Controls.InOutPut.TM
{
    public partial class InputTitView : BaseGridInputView
    {
        #region Methods

        public InputTitView()
        {
            InitializeComponent();

            // Для корректной работы связи столбца минимума и столбцов пределов.
            InitSfDataGrid(InputDataGrid);

            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        #endregion

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            // Cancelling the drag and marking the event handled ends the drag operation.
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
