/*
 * Shows or hides grid columns based on the combo box selection. The ColumnsItem dependency
 * property takes a collection of Telerik GridViewColumn objects, and its change callback copies it
 * into the private Column list. ComboBox_SelectionChanged walks that list on each selection.
 * Choosing the AllCenters entry makes every column visible; any other choice keeps only the
 * columns whose ToolTip equals the selected value. ColumnsItem has to be set before the first
 * selection change, because Column stays null until the callback runs.
 */
using Melnoro.Strings.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Telerik.Windows.Controls;

namespace Melnoro.View.Controls
{
    /// <summary>
    /// Логика взаимодействия для ComboBoxCenterControl.xaml
    /// </summary>
    public partial class ComboBoxCenterControl
    {
        #region Constructors

        public ComboBoxCenterControl()
        {
            InitializeComponent();
        }

        #endregion Constructors

        #region Properties

        public static DependencyProperty ColumnsItemProperty;

        /// <summary>
        /// Holds the column objects given through ColumnsItem. The selection handler sets IsVisible
        /// on these same objects, so the grid that owns them sees the change.
        /// </summary>
        private List<GridViewColumn> Column { get; set; }

        #endregion Properties

        #region Fields

        static ComboBoxCenterControl()
        {
            // The metadata has a callback but no default, so ColumnsItem starts as null and the
            // callback first runs when a value is bound or set.
            ColumnsItemProperty = DependencyProperty.Register("ColumnsItem", typeof(object), typeof(ComboBoxCenterControl),
                                                                    new FrameworkPropertyMetadata(ColumnsItemPropertyChanged));

        }

        /// <summary>
        /// The new value is expected to be a collection of GridViewColumn; it becomes the Column list
        /// that the selection filters. Any other type, or null, leaves the list empty.
        /// </summary>
        private static void ColumnsItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var columns = e.NewValue as IEnumerable<GridViewColumn>;
            (d as ComboBoxCenterControl).Column = columns != null ? columns.ToList() : new List<GridViewColumn>();
        }

        #endregion Fields

        #region Methods

        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var box = sender as ComboBoxCenterControl;
            if (box.SelectedItem == Melnoro.Strings.Properties.Resources.AllCenters)
            {
                Column.ForEach(col => { col.IsVisible = true; });
            }
            else
            {
                foreach (GridViewColumn col in Column)
                {
                    // Every column is evaluated again on each selection, so hiding from an earlier
                    // choice does not carry over. Only columns whose ToolTip equals the new value
                    // stay shown.
                    col.IsVisible = col.ToolTip.Equals(box.SelectedValue);
                }
            }
        }

        public object ColumnsItem
        {
            get { return GetValue(ColumnsItemProperty); }
            set { SetValue(ColumnsItemProperty, value); }
        }

        #endregion Methods
    }
}
