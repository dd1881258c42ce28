/*
 * Stacked header row for the Syncfusion data grid, with all of its content declared in XAML.
 */
using System.Windows;

namespace Melnoro.View.Controls.InOutPut
{
    /// <summary>
    /// Interaction logic for SubGroupsHeaderColumn.xaml
    /// </summary>
    public partial class SubGroupsHeaderColumn : Syncfusion.UI.Xaml.Grid.StackedHeaderRow
    {
        public SubGroupsHeaderColumn()
        {
            InitializeComponent();
        }
    }
}
