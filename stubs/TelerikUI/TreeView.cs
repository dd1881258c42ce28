// Stand-in for Telerik UI for WPF: RadTreeView and RadTreeViewItem (selection, editing, scrolling) and the
// edit event arguments.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Telerik.Windows.Controls
{
    public class RadTreeView : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(RadTreeView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(RadTreeView), new PropertyMetadata(false));

        public static readonly DependencyProperty ItemEditTemplateProperty =
            DependencyProperty.Register("ItemEditTemplate", typeof(DataTemplate), typeof(RadTreeView), new PropertyMetadata(null));

        public static readonly RoutedEvent PreviewEditStartedEvent =
            EventManager.RegisterRoutedEvent("PreviewEditStarted", RoutingStrategy.Tunnel,
                typeof(RadTreeViewItemEditedEventHandler), typeof(RadTreeView));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        /// <summary>The template of an item in edit mode (its editor, bound to what the edit changes).</summary>
        public DataTemplate ItemEditTemplate
        {
            get { return (DataTemplate)GetValue(ItemEditTemplateProperty); }
            set { SetValue(ItemEditTemplateProperty, value); }
        }

        public event RadTreeViewItemEditedEventHandler PreviewEditStarted
        {
            add { AddHandler(PreviewEditStartedEvent, value); }
            remove { RemoveHandler(PreviewEditStartedEvent, value); }
        }

        /// <summary>The container of the selected item, when it has been generated.</summary>
        public RadTreeViewItem SelectedContainer
        {
            get { return FindContainer(this, SelectedItem); }
        }

        /// <summary>The scroll viewer of the tree's template.</summary>
        public ScrollViewer ScrollViewer
        {
            get { return FindScrollViewer(this); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        internal void OnItemSelected(RadTreeViewItem item)
        {
            var data = ItemContainerGenerator.ItemFromContainer(item);
            SelectedItem = data == DependencyProperty.UnsetValue ? item : data;
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tree = (RadTreeView)d;
            var old = FindContainer(tree, e.OldValue);
            if (old != null && !Equals(e.OldValue, e.NewValue)) old.IsSelected = false;
            var container = FindContainer(tree, e.NewValue);
            if (container != null) container.IsSelected = true;
        }

        private static RadTreeViewItem FindContainer(ItemsControl parent, object item)
        {
            if (item == null) return null;
            if (parent.ItemContainerGenerator.ContainerFromItem(item) is RadTreeViewItem direct) return direct;
            foreach (var child in parent.Items)
            {
                if (parent.ItemContainerGenerator.ContainerFromItem(child) is RadTreeViewItem container)
                {
                    var found = FindContainer(container, item);
                    if (found != null) return found;
                }
            }
            return null;
        }

        private static ScrollViewer FindScrollViewer(DependencyObject root)
        {
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is ScrollViewer viewer) return viewer;
                var found = FindScrollViewer(child);
                if (found != null) return found;
            }
            return null;
        }
    }

    public class RadTreeViewItem : HeaderedItemsControl
    {
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(RadTreeViewItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsSelectedChanged));

        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(RadTreeViewItem),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(RadTreeViewItem),
                new PropertyMetadata(false, OnIsInEditModeChanged));

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public RadTreeView ParentTreeView
        {
            get { return ItemsControlFromItemContainer(this) is RadTreeView tree ? tree : FindTree(this); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadTreeViewItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadTreeViewItem;
        }

        private static RadTreeView FindTree(DependencyObject d)
        {
            var parent = ItemsControlFromItemContainer(d);
            while (parent != null && !(parent is RadTreeView))
                parent = ItemsControlFromItemContainer(parent);
            return parent as RadTreeView;
        }

        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (RadTreeViewItem)d;
            if ((bool)e.NewValue) item.ParentTreeView?.OnItemSelected(item);
        }

        /// <summary>Entering edit mode raises PreviewEditStarted; a handler that sets Handled cancels the edit.</summary>
        private static void OnIsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (RadTreeViewItem)d;
            if (!(bool)e.NewValue) return;
            var args = new RadTreeViewItemEditedEventArgs(RadTreeView.PreviewEditStartedEvent, item, item.DataContext, null);
            item.RaiseEvent(args);
            if (args.Handled) item.IsInEditMode = false;
        }
    }

    public delegate void RadTreeViewItemEditedEventHandler(object sender, RadTreeViewItemEditedEventArgs e);

    public class RadTreeViewItemEditedEventArgs : Telerik.Windows.RadRoutedEventArgs
    {
        public RadTreeViewItemEditedEventArgs(RoutedEvent routedEvent, object source, object oldValue, object newValue)
            : base(routedEvent, source)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public object OldValue { get; }
        public object NewValue { get; }
    }
}

namespace Telerik.Windows
{
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs()
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}
