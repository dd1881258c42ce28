/*
 * Hooks its data grid into the base InitSfDataGrid and selection handler, and cancels drags raised
 * on the grid.
 */
using System.Windows;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Controls.InOutPut.PU.IuInput
{
    /// <summary>
    /// Логика взаимодействия для IuOutputTuView.xaml
    /// </summary>
    public partial class IuOutputTuView : BaseGridInputView
    {
        public IuOutputTuView()
        {
            // Loads the XAML first, because InputDataGrid is null before this call.
            InitializeComponent();
            InitSfDataGrid(InputDataGrid);
            InputDataGrid.SelectionChanged += InputDataGridOnSelectionChanged;
        }

        private void InputDataGrid_PreviewQueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            e.Action = DragAction.Cancel;
            // Setting Handled stops the event here, keeping the cancel from being reset later.
            e.Handled = true;
        }
    }
}
