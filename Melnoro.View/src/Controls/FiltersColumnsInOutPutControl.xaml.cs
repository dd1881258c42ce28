/*
 * Lets the user show or hide grid columns by column group. Setting GroupsItem runs
 * GroupsItemPropertyChanged, which copies the groups into Groups and calls SetItemSource to
 * publish their header texts as ListItemsGroups. That raises PropertyChanged, so bindings on the
 * list refresh. Group_OnChecked maps a check box back to a group by its header text and toggles
 * the columns that carry that group's Name. ColumnsItem is registered without a callback, so
 * setting it does not fill Columns, and the check boxes have no effect until Columns is assigned.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using GridViewColumn = Telerik.Windows.Controls.GridViewColumn;

namespace Melnoro.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для FiltersColumnsInOutPutControl.xaml
    /// </summary>
    public partial class FiltersColumnsInOutPutControl : UserControl, System.ComponentModel.INotifyPropertyChanged

    {
        private List<string> _listItemsGroups;

        public static DependencyProperty ColumnsItemProperty;
        public static DependencyProperty GroupsItemProperty;

        public FiltersColumnsInOutPutControl()
        {
            InitializeComponent();
        }

        #region Properties

        public List<GridViewColumn> Columns { get; set; }
        public List<GridViewColumnGroup> Groups { get; set; }

        public object ColumnsItem
        {
            get { return GetValue(ColumnsItemProperty); }
            set { SetValue(ColumnsItemProperty, value); }
        }

        public object GroupsItem
        {
            get { return GetValue(GroupsItemProperty); }
            set { SetValue(GroupsItemProperty, value); }
        }

        /// <summary>
        /// The setter raises PropertyChanged on every assignment, including when the same list is
        /// assigned again.
        /// </summary>
        public List<string> ListItemsGroups
        {
            get { return _listItemsGroups; }
            set { _listItemsGroups = value; RaisePropertyChanged("ListItemsGroups"); }
        }

        #endregion

        /// <summary>
        /// The new value is expected to be a collection of GridViewColumnGroup. Any other type, or
        /// null, leaves the group list empty.
        /// </summary>
        private static void GroupsItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var groups = e.NewValue as IEnumerable<GridViewColumnGroup>;
            (d as FiltersColumnsInOutPutControl).Groups = groups != null ? groups.ToList() : new List<GridViewColumnGroup>();
            (d as FiltersColumnsInOutPutControl).SetItemSource();
        }

        private void SetItemSource()
        {
            // Groups is null only before the first GroupsItem change, because the callback never
            // assigns null, only a list that may be empty.
            if (Groups != null)
            {
                // Gives one header text per group, in group order. For example, groups headed
                // Input and Output give the list Input, Output.
                ListItemsGroups = Groups.Select(prop => prop.Header.ToString()).ToList();
            }
           
        }

        /// <summary>
        /// A group's check box shows (checked) or hides (unchecked) the columns that stand under the group
        /// whose Header is the box's text.
        /// </summary>
        private void Group_OnChecked(object sender, RoutedEventArgs e)
        {
            var box = sender as CheckBox;
            if (box == null || Groups == null || Columns == null) return;
            // A box whose Content is not a string matches no group. If two groups share a header
            // text, the first one is used.
            var group = Groups.FirstOrDefault(g => g.Header != null && g.Header.ToString() == box.Content as string);
            if (group == null) return;
            // Columns are matched on the group's Name, while the box was matched on the group's
            // Header.
            foreach (var column in Columns.Where(c => c.ColumnGroupName == group.Name))
                column.IsVisible = box.IsChecked == true;
        }

        static FiltersColumnsInOutPutControl()
        {
            ColumnsItemProperty = DependencyProperty.Register("ColumnsItem", typeof(object), typeof(FiltersColumnsInOutPutControl),
                new FrameworkPropertyMetadata());
            GroupsItemProperty = DependencyProperty.Register("GroupsItem", typeof(object), typeof(FiltersColumnsInOutPutControl),
                new FrameworkPropertyMetadata(GroupsItemPropertyChanged));
            
        }

        #region INotifyPropertyChanged implementation

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            // The handler is copied to a local first, so an unsubscribe between the null check and
            // the call cannot leave it null.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
