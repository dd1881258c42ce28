/*
 * Loads the XAML layout, prepares InputDataGrid through the shared setup routine, subscribes to
 * its selection changes and stops drag and drop by cancelling it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Melnoro.View.Controls.InOutPut.TM.SubInput
{
    /// <summary>
    /// Логика взаимодействия для SubInputTiView.xaml
    /// </summary>
    public partial class SubInputTiView
    {
        public SubInputTiView()
        {
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            // Subscribed after setup, so any selection change made inside InitSfDataGrid is not
            // reported to the handler.
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            e.Handled = true;
        }
    }
}
