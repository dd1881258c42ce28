/*
 * Stacked header row for the Syncfusion data grid whose content is declared entirely in its XAML.
 */
using System.Windows;

namespace Melnoro.View.Controls.InOutPut
{
    /// <summary>
    /// Interaction logic for GroupsHeaderColumn.xaml
    /// </summary>
    public partial class GroupsHeaderColumn : Syncfusion.UI.Xaml.Grid.StackedHeaderRow
    {
        public GroupsHeaderColumn()
        {
            InitializeComponent();
        }
    }
}
