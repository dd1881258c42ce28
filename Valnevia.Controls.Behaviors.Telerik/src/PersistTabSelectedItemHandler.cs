/*
 * Keeps a RadTabControl's selection and the attached SelectedItem property in step both ways. A UI
 * selection raises SelectionChanged, whose handler finds the selected tab's DataContext in the
 * attached ItemsSource and writes it to SelectedItem. ChangeSelectionFromProperty goes the other
 * way, selecting the tab whose DataContext is the property value. Dispose unhooks the handler and
 * sets Tab to null.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Valnevia.Controls.Behaviors.Telerik
{
    /// <summary>
    /// PersistTab form RadTabControl behavior class
    /// </summary>
    public class PersistTabSelectedItemHandler
    {
        public RadTabControl Tab { get; private set; }

        public PersistTabSelectedItemHandler(RadTabControl tab)
        {
            Tab = tab;
            Tab.SelectionChanged += ChangeSelectionFromUi;
        }

        public void Dispose()
        {
            Tab.SelectionChanged -= ChangeSelectionFromUi;
            Tab = null;
        }

        public void ChangeSelectionFromProperty()
        {
            var selectedTabPropertyValue = Tab.GetValue(PersistTabBehavior.SelectedItemProperty);

            // A null property value clears the UI selection instead of keeping the current tab.
            if(selectedTabPropertyValue == null)
            {
                Tab.SelectedItem = null;
                return;
            }

            foreach (RadTabItem tab in Tab.Items)
            {
                // The match uses reference equality, so an equal but distinct object selects
                // nothing.
                if (tab.DataContext != selectedTabPropertyValue) continue;
                if (tab.IsSelected) break;
                tab.IsSelected = true;
                break;
            }
        }

        /// <summary>
        /// Tab Selection change from the UI.
        /// </summary>
        private void ChangeSelectionFromUi(object sender, SelectionChangedEventArgs e)
        {
            // Only the first added item counts, and a change that only deselects is ignored.
            if (e.AddedItems.Count < 1) return;
            var selectedTabItem = e.AddedItems[0] as RadTabItem;

            if (selectedTabItem != null)
                SelectedItemProperty(selectedTabItem);
        }

        private void SelectedItemProperty(RadTabItem selectedTabItem)
        {
            var itemsSource = Tab.GetValue(PersistTabBehavior.ItemsSourceProperty) as IEnumerable;
            if (itemsSource == null) return;

            // Set the SelectedItem property to the TabControlItems DataContext property.
            foreach (var item in itemsSource)
            {
                // A tab whose DataContext is absent from ItemsSource leaves SelectedItem
                // unchanged.
                if (item != selectedTabItem.DataContext) continue;
                PersistTabBehavior.SetSelectedItem(Tab, item);
                break;
            }
        }
    }
}
