/*
 * Exposes an SfDataGrid's selected items as an attached property value. When that value changes on
 * a grid, the change callback subscribes to the grid's SelectedItems CollectionChanged event. Each
 * later selection change then writes the grid's own SelectedItems collection back into the
 * attached property through SetSelectedItems. Setting the property on any other element throws.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace Valnevia.Controls.Behaviors.Syncfusion
{
    public class SfDataGridAttach
    {
        /// <summary>
        ///     Dependecy property for Selecteditems in SfDataGrid. 
        /// </summary>
        public static readonly DependencyProperty SelectedItemsProperty =
                DependencyProperty.RegisterAttached("SelectedItems", typeof(ObservableCollection<object>),
                 typeof(SfDataGridAttach), new PropertyMetadata(new ObservableCollection<object>(),
                 OnSelectedItemsChanged));

        /// <summary>
        /// Sets the selected items.
        /// </summary>
        /// <param name="element">Dependency object</param>
        /// <param name="value">property value</param>
        /// <exception cref="System.NotSupportedException">This property can be used only with SfDataGrid.</exception>
        public static void SetSelectedItems(DependencyObject element, object
         value)
        {
            // The type check runs before SetValue, so elements other than SfDataGrid never store a
            // value.
            if (element is global::Syncfusion.UI.Xaml.Grid.SfDataGrid)
            {
                element.SetValue(SelectedItemsProperty, value);
            }
            else
            {
                throw new NotSupportedException(
                 "This property can be used only with SfDataGrid");
            }
        }
        /// <summary>
        /// Gets the selected items.
        /// </summary>
        /// <param name="element">The element.</param>
        public static object GetSelectedItems(DependencyObject element)
        {
            // There is no type check here, so any element returns its stored value or the shared
            // default.
            return element.GetValue(SelectedItemsProperty);
        }

        private static void OnSelectedItemsChanged(DependencyObject d,
         DependencyPropertyChangedEventArgs args)
        {
            var target = d as global::Syncfusion.UI.Xaml.Grid.SfDataGrid;
            // The change callback does nothing for elements that are not grids.
            if (target == null)
            {
                return;
            }

            ((global::Syncfusion.UI.Xaml.Grid.SfGridBase)target).SelectedItems.CollectionChanged += (sender, e) =>
            {
                // Passing the grid's own collection goes through the same type check, and a value
                // that differs from the stored one raises the change callback again.
                SetSelectedItems(target, ((global::Syncfusion.UI.Xaml.Grid.SfGridBase)target).SelectedItems);
            };
        }
    }

}
