/*
 * Code-behind for the IEC 60870 protocol configuration page, which mirrors the row selection of
 * two grids into lists held by the view model. Each grid's SelectionChanged handler takes the
 * IEC60870ProtocolConfigViewModel from DataContext. It then passes the event to UpdateSelection
 * together with SelectedMeasurements or SelectedGroupMeasurements. UpdateSelection removes the
 * deselected InputOutput rows from that list and then adds the newly selected ones.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Grid;
using Melnoro.Model.KP;
using Melnoro.ViewModel.PageViewModels.Addressing.Protocols;
using Syncfusion.UI.Xaml.Grid;

namespace Melnoro.View.Pages
{
	public partial class IEC60870ProtocolConfigView : UserControl
	{
		public IEC60870ProtocolConfigView()
		{
			this.InitializeComponent();
		}

        private void UpdateSelection(GridSelectionChangedEventArgs e, IList<InputOutput> SelectedIO)
        {
            // Returns at once when the event or the target list is null, or when the event has
            // neither removed nor added items.
            if (e == null || (e.RemovedItems.IsNullOrEmpty() && e.AddedItems.IsNullOrEmpty()) || SelectedIO == null) return;
            if (!e.RemovedItems.IsNullOrEmpty())
            {
                // Unwraps each entry from GridRowInfo to its RowData. Entries that are not
                // GridRowInfo, or whose data is not an InputOutput, become null and are skipped
                // below.
                IEnumerable<InputOutput> result = e.RemovedItems.Select(co => (co as GridRowInfo)?.RowData as InputOutput);
                if (!result.IsNullOrEmpty())
                {
                    foreach (InputOutput item in result)
                    {
                        if (item != null)
                        {
                            SelectedIO.Remove(item);
                        }
                    }
                }
            }
            // Removals run before additions, so a row reported both as removed and as added ends
            // up in the target list.
            if (!e.AddedItems.IsNullOrEmpty())
            {
                IEnumerable<InputOutput> result = e.AddedItems.Select(co => (co as GridRowInfo)?.RowData as InputOutput);
                if (!result.IsNullOrEmpty())
                {
                    foreach (InputOutput item in result)
                    {
                        // No duplicate check is made before Add.
                        if (item != null) SelectedIO.Add(item);
                    }
                }
            }
        }

        private void SfDataGrid_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (!(sender is SfDataGrid) || e == null) return;
            IEC60870ProtocolConfigViewModel model = DataContext as IEC60870ProtocolConfigViewModel;
            if (model == null) return;
            // Keeps SelectedMeasurements in step with this grid; SfDataGrid_SelectionChanged_1
            // does the same for SelectedGroupMeasurements.
            UpdateSelection(e, model.SelectedMeasurements);
        }

        private void SfDataGrid_SelectionChanged_1(object sender, GridSelectionChangedEventArgs e)
        {
            if (!(sender is SfDataGrid) || e == null) return;
            IEC60870ProtocolConfigViewModel model = DataContext as IEC60870ProtocolConfigViewModel;
            if (model == null) return;
            UpdateSelection(e, model.SelectedGroupMeasurements);
        }
    }
}
