// Stand-in for Telerik UI for WPF: the drag-and-drop manager (routed DragOver/Drop events raised from the
// WPF drag events of the element), the payload lookup and the tree view's drag options and drag visual.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.DragDrop
{
    public delegate void DragEventHandler(object sender, DragEventArgs e);

    public class DragEventArgs : RoutedEventArgs
    {
        public DragEventArgs(RoutedEvent routedEvent, object source, IDataObject data) : base(routedEvent, source)
        {
            Data = data;
        }

        public IDataObject Data { get; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DragDropManager
    {
        public static readonly RoutedEvent DragOverEvent =
            EventManager.RegisterRoutedEvent("DragOver", RoutingStrategy.Bubble, typeof(DragEventHandler), typeof(DragDropManager));

        public static readonly RoutedEvent DropEvent =
            EventManager.RegisterRoutedEvent("Drop", RoutingStrategy.Bubble, typeof(DragEventHandler), typeof(DragDropManager));

        public static void AddDragOverHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo)
        {
            Add(element, DragOverEvent, System.Windows.DragDrop.DragOverEvent, handler, handledEventsToo);
        }

        public static void AddDropHandler(DependencyObject element, DragEventHandler handler, bool handledEventsToo)
        {
            Add(element, DropEvent, System.Windows.DragDrop.DropEvent, handler, handledEventsToo);
        }

        /// <summary>
        /// Adds the handler for the manager's event and forwards the element's WPF drag event to it.
        /// </summary>
        private static void Add(DependencyObject element, RoutedEvent routedEvent, RoutedEvent wpfEvent,
            DragEventHandler handler, bool handledEventsToo)
        {
            var uiElement = element as UIElement;
            if (uiElement == null) throw new ArgumentException("Drag handlers attach only to a UIElement.", nameof(element));
            uiElement.AddHandler(routedEvent, handler, handledEventsToo);
            uiElement.AddHandler(wpfEvent, new System.Windows.DragEventHandler((s, e) =>
            {
                var args = new DragEventArgs(routedEvent, e.OriginalSource, e.Data) { Effects = e.Effects };
                handler(s, args);
                e.Effects = args.Effects;
                e.Handled = args.Handled;
            }), handledEventsToo);
        }
    }

    public static class DragDropPayloadManager
    {
        /// <summary>Returns the payload stored under the format, or null.</summary>
        public static object GetDataFromObject(object draggedData, string format)
        {
            var data = draggedData as IDataObject;
            if (data == null || !data.GetDataPresent(format)) return null;
            return data.GetData(format);
        }
    }
}

namespace Telerik.Windows.Controls
{
    public enum DropPosition
    {
        Before,
        Inside,
        After
    }

    public enum DropAction
    {
        None,
        Move,
        Copy,
        Link
    }
}

namespace Telerik.Windows.Controls.TreeView
{
    public class TreeViewDragDropOptions
    {
        /// <summary>The payload format under which the options travel with the dragged data.</summary>
        public const string Key = "TreeViewDragDropOptions";

        public RadTreeViewItem DragSourceItem { get; set; }
        public RadTreeViewItem DropTargetItem { get; set; }
        public DropAction DropAction { get; set; }
        public DropPosition DropPosition { get; set; }
        public object DragVisual { get; set; }

        /// <summary>Shows the current drop action on the drag visual.</summary>
        public void UpdateDragVisual()
        {
            if (DragVisual is TreeViewDragVisual visual)
            {
                visual.IsDropPossible = DropAction != DropAction.None;
                visual.DropTarget = DropTargetItem?.DataContext;
            }
        }
    }

    public class TreeViewDragVisual : ContentControl
    {
        public bool IsDropPossible { get; set; }
        public object DropTarget { get; set; }
        public string DropActionText { get; set; }
        public DataTemplate DropTargetTemplate { get; set; }
    }
}
