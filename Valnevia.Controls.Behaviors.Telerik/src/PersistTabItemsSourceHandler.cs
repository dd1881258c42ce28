using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Valnevia.Controls.Behaviors.Telerik
{
    /// <summary>
    /// PersistTab form RadTabControl behavior class
    /// </summary>
    public class PersistTabItemsSourceHandler
    {
        public RadTabControl Tab { get; private set; }

        public PersistTabItemsSourceHandler(RadTabControl tab)
        {
            Tab = tab;
            Tab.Loaded += TabLoaded;
        }

        /// <summary>
        /// Loading the tabs on application start
        /// </summary>
        private void TabLoaded(object sender, RoutedEventArgs e)
        {
            // The handler subscribes to the collection as it stands when the tab loads; a
            // collection assigned later to ItemsSource is not followed.
            AttachCollectionChangedEvent();
            // Tabs are built only after loading, so any items present before then appear here
            // rather than through CollectionChanged.
            LoadItemsSource();
        }

        /// <summary>
        /// Initial loading tab selection from the the ViewModel on startup.
        /// </summary>
        private void LoadItemsSource()
        {
            if (Tab == null) return;

            var itemsSource = Tab.GetValue(PersistTabBehavior.ItemsSourceProperty) as IEnumerable;
            if (itemsSource == null) return;

            Load(itemsSource);
        }

        /// <summary>
        /// After Telerik Tabs are laoded assign the [CollectionChanged] event on the ObserveableCollection object
        /// in the ViewModel
        /// </summary>
        private void AttachCollectionChangedEvent()
        {
            if (Tab == null) return;

            var itemsSource = Tab.GetValue(PersistTabBehavior.ItemsSourceProperty) as INotifyCollectionChanged;
            if (itemsSource == null) return;

            itemsSource.CollectionChanged -= SourceCollectionChanged;
            itemsSource.CollectionChanged += SourceCollectionChanged;
        }

        /// <summary>
        /// Loading the tabs based on the value on the [ItemsSource] DP.
        /// </summary>
        public void Load()
        {
            if (Tab == null) return;
            var itemsSource = Tab.GetValue(PersistTabBehavior.ItemsSourceProperty) as IEnumerable;
            if (itemsSource == null) return;

            Load(itemsSource);
        }

        /// <summary>
        /// Synchronize the Telerik.TabControl.TabItems with the presenter entities based on the [sourceItems] collection
        /// </summary>
        private void Load(IEnumerable sourceItems)
        {
            if (Tab == null) return;

            //Convert the input sourceItems to a List
            var sourceList = new List<object>();
            foreach (var sourceItem in sourceItems)
                sourceList.Add(sourceItem);

            //Remove any TabItems from the tabControl.Items collection that don't exists on [sourceItems] collection
            for (var i = Tab.Items.Count; i > 0; i--)
            {
                var currentTabItem = (RadTabItem)Tab.Items[i - 1];
                // Matching uses the item's Equals through List.Contains, while RemoveTabItem
                // matches by reference, so the two can disagree for items that override Equals.
                if (!sourceList.Contains(currentTabItem.DataContext))
                    RemoveTabItem(currentTabItem.DataContext);
                else
                    sourceList.Remove(currentTabItem.DataContext);
            }

            //Add any new entites in the [sourceItems] collection that doesn't exists on tabControl.Items
            foreach (var view in sourceList)
                AddTabItem(view);

            // Runs after adding so the view model's selected item can find its tab; if that value
            // is null, the selection made while adding stays.
            SelectItem();
        }

        /// <summary>
        /// Handle any changes to the underlying ObservableCollection object on the presenter
        /// </summary>
        private void SourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only Add and Remove are handled; Reset, Replace and Move leave the tabs unchanged
            // until Load runs again.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var view in e.NewItems)
                        AddTabItem(view);
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var view in e.OldItems)
                        RemoveTabItem(view);
                    break;
            }
        }


        // Load any selected item from the ViewModel and Highlight it
        private void SelectItem()
        {
            if (Tab == null) return;
            var selectedTabPropertyValue = Tab.GetValue(PersistTabBehavior.SelectedItemProperty);

            if (selectedTabPropertyValue == null) return;

            foreach (RadTabItem tab in Tab.Items)
            {
                // Reference comparison, so the selected value must be the same instance as a tab's
                // DataContext.
                if (tab.DataContext != selectedTabPropertyValue) continue;
                tab.IsSelected = true;
                break;
            }
        }

        /// <summary>
        /// Removed a Telerik.TabItem from the Tab.Items collection if it exists on the presenter that supplied
        /// the event
        /// </summary>
        private void RemoveTabItem(object view)
        {
            if (Tab == null) return;

            //Check if the TabItem from the presenter exists on the tab control
            var currentTabItem = Tab.Items.Cast<RadTabItem>().FirstOrDefault(t => t.DataContext == view);

            //Then remove it from the Tab.Items
            if (currentTabItem != null)
                Tab.Items.Remove(currentTabItem);
        }

        private void AddTabItem(object view)
        {
            if (Tab == null) return;

            //Create the content of the TabItem which will be the view for the presenter that created the event
            var content = new ContentControl();
            // A binding with no path takes the whole DataContext, so the content shows the view
            // item the tab was created for.
            content.SetBinding(ContentControl.ContentProperty, new System.Windows.Data.Binding());

            //Add a new RadTabItem to the Tab.Items collection
            var tab = new RadTabItem { DataContext = view, Content = content };
            Tab.Items.Add(tab);

            //Hightlight the created Tab if there isn't already another tab highlighted
            if (Tab.SelectedItem == null)
                tab.IsSelected = true;
        }

        /// <summary>
        /// Unsubscribes from whatever collection ItemsSource holds now, which is only the one
        /// subscribed to if it has not been replaced. Calling this twice throws, because Tab is
        /// null after the first call.
        /// </summary>
        public void Dispose()
        {
            var itemsSource = Tab.GetValue(PersistTabBehavior.ItemsSourceProperty) as INotifyCollectionChanged;
            if (itemsSource != null)
                itemsSource.CollectionChanged -= SourceCollectionChanged;

            // After this every guarded method returns at once.
            Tab = null;
        }
    }
}
