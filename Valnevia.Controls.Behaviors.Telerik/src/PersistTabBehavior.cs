using System.Collections.Generic;
using System.Windows;
using Telerik.Windows.Controls;

namespace Valnevia.Controls.Behaviors.Telerik
{
    /// <summary>
    /// Attached properties that keep the tabs of a RadTabControl in step with a view model: ItemsSource
    /// gives one tab per item (PersistTabItemsSourceHandler), SelectedItem follows the selected tab both
    /// ways (PersistTabSelectedItemHandler).
    /// </summary>
    public static class PersistTabBehavior
    {
        private static readonly Dictionary<RadTabControl, PersistTabItemsSourceHandler> ItemSourceHandlers =
            new Dictionary<RadTabControl, PersistTabItemsSourceHandler>();

        private static readonly Dictionary<RadTabControl, PersistTabSelectedItemHandler> SelectedItemHandlers =
            new Dictionary<RadTabControl, PersistTabSelectedItemHandler>();

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.RegisterAttached("ItemsSource", typeof(object), typeof(PersistTabBehavior),
                new PropertyMetadata(null, OnItemsSourcePropertyChanged));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.RegisterAttached("SelectedItem", typeof(object), typeof(PersistTabBehavior),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemPropertyChanged));

        public static object GetItemsSource(DependencyObject obj)
        {
            return obj.GetValue(ItemsSourceProperty);
        }

        public static void SetItemsSource(DependencyObject obj, object value)
        {
            obj.SetValue(ItemsSourceProperty, value);
        }

        public static object GetSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(SelectedItemProperty);
        }

        public static void SetSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// A new source replaces the handler of the tab control; the old one lets go of its collection.
        /// </summary>
        private static void OnItemsSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = d as RadTabControl;
            if (tab == null) return;

            PersistTabItemsSourceHandler handler;
            if (ItemSourceHandlers.TryGetValue(tab, out handler))
            {
                ItemSourceHandlers.Remove(tab);
                handler.Dispose();
            }

            if (e.NewValue == null) return;
            ItemSourceHandlers.Add(tab, new PersistTabItemsSourceHandler(tab));
            if (!SelectedItemHandlers.ContainsKey(tab))
                SelectedItemHandlers.Add(tab, new PersistTabSelectedItemHandler(tab));
        }

        private static void OnSelectedItemPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tab = d as RadTabControl;
            if (tab == null) return;

            PersistTabSelectedItemHandler handler;
            if (!SelectedItemHandlers.TryGetValue(tab, out handler))
            {
                handler = new PersistTabSelectedItemHandler(tab);
                SelectedItemHandlers.Add(tab, handler);
            }
            handler.ChangeSelectionFromProperty();
        }
    }
}
