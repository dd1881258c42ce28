/*
 * Constructs the output grid view from its XAML layout, runs the shared grid setup and the
 * selection hook, and then refuses drag and drop by cancelling each drag when it is first queried.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.ModInput
{
    /// <summary>
    /// Логика взаимодействия для Output3GridView.xaml
    /// </summary>
    public partial class Output3GridView
    {
        public Output3GridView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            // Marking the event handled keeps the default continue-drag logic from replacing
            // Cancel with Continue or Drop.
            e.Handled = true;
        }
    }
}
