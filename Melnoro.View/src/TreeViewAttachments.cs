/*
 * Registers two bubbling routed events, ItemsDragOver and ItemsDragEnd, owned by
 * TreeViewAttachments. It also supplies the Add and Remove handler accessors that XAML uses to
 * attach handlers. Both events use the bool-returning ItemsDragHandler delegate. The accessors act
 * only on RadTreeView instances and do nothing for any other element.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Melnoro.ViewModel;

namespace Melnoro.View
{
    /// <summary>
    /// Both events bubble, so a RadTreeView's handler also receives these events when they are
    /// raised on elements inside it.
    /// </summary>
    public static class TreeViewAttachments
    {
        #region Routed Events

        // ItemsDragOver
        public static readonly RoutedEvent ItemsDragOverEvent =
                EventManager.RegisterRoutedEvent(
                    "ItemsDragOver", RoutingStrategy.Bubble, typeof(ItemsDragHandler), typeof(TreeViewAttachments));

        /// <summary>
        /// Handlers take ItemsDragArgs from Melnoro.ViewModel and return bool, unlike the void
        /// RoutedEventHandler.
        /// </summary>
        public delegate bool ItemsDragHandler(object obj, ItemsDragArgs args);

        public static void AddItemsDragOverHandler(DependencyObject d, ItemsDragHandler handler)
        {
            // An element that is not a RadTreeView is ignored without error, so attaching the
            // handler to another control has no effect.
            RadTreeView treeView = d as RadTreeView;
            if (treeView != null)
            {
                treeView.AddHandler(ItemsDragOverEvent, handler);
            }
        }
        public static void RemoveItemsDragOverHandler(DependencyObject d, ItemsDragHandler handler)
        {
            RadTreeView treeView = d as RadTreeView;
            if (treeView != null)
            {
                // Removing a handler from a non-RadTreeView also does nothing.
                treeView.RemoveHandler(ItemsDragOverEvent, handler);
            }
        }

        // ItemsDragEnd
        public static readonly RoutedEvent ItemsDragEndEvent =
                EventManager.RegisterRoutedEvent(
                    "ItemsDragEnd", RoutingStrategy.Bubble, typeof(ItemsDragHandler), typeof(TreeViewAttachments));

        /// <summary>
        /// Follows the same RadTreeView-only rule as the ItemsDragOver accessors.
        /// </summary>
        public static void AddItemsDragEndHandler(DependencyObject d, ItemsDragHandler handler)
        {
            RadTreeView treeView = d as RadTreeView;
            if (treeView != null)
            {
                treeView.AddHandler(ItemsDragEndEvent, handler);
            }
        }
        public static void RemoveItemsDragEndHandler(DependencyObject d, ItemsDragHandler handler)
        {
            RadTreeView treeView = d as RadTreeView;
            if (treeView != null)
            {
                treeView.RemoveHandler(ItemsDragEndEvent, handler);
            }
        }

        #endregion
    }
}
