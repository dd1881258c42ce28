/*
 * Code-behind for the configuration page built around the Telerik tree DeviceTree. Drag-over and
 * drop handlers registered in the constructor let one component be moved inside another only when
 * the target's BaseObject accepts it through CanMove. A valid drop is turned into an
 * ItemsDragEndEvent raised on the tree, and the actual move is left to handlers of that event. A
 * right-click handler selects the tree item under the pointer or clears the selection. Size and
 * scroll handlers share two properties so that a resize restores the last vertical offset the
 * scroll viewer reached by itself.
 */
namespace Melnoro.View.Pages
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using Melnoro.ViewModel;
    using Melnoro.ViewModel.PageViewModels;
    using Melnoro.ViewModel.PageViewModels.Service;
    using Telerik.Windows.Controls.TreeView;
    using Telerik.Windows.Controls;
    using Telerik.Windows.DragDrop;
    using DragEventArgs = Telerik.Windows.DragDrop.DragEventArgs;
    using DragEventHandler = Telerik.Windows.DragDrop.DragEventHandler;
    /// <summary>
    /// Логика взаимодействия для ConfigPage.xaml
    /// </summary>
    public partial class ConfigPageView
    {

        public ConfigPageView()
        {
            InitializeComponent();
            // Passing true for handledEventsToo makes these handlers run even when the tree's own
            // drag-drop logic has already marked the event handled.
            DragDropManager.AddDragOverHandler(this.DeviceTree, new DragEventHandler(this.OnDragOver), true);
            DragDropManager.AddDropHandler(this.DeviceTree, new DragEventHandler(this.DeviceTree_OnDrop), true);
        }

        private void OnDragOver(object sender, DragEventArgs e)
        {
            // Only tree drag payloads are processed; for anything else the drop action is left
            // untouched.
            if (!(DragDropPayloadManager.GetDataFromObject(e.Data, TreeViewDragDropOptions.Key) is TreeViewDragDropOptions options))
            {
                return;
            }

            // Both the dragged item and the target item must wrap a ComponentConfigViewModel, and
            // the drop must land inside the target rather than before or after it.
            if (options.DropPosition == DropPosition.Inside && options.DragSourceItem != null
                && options.DropTargetItem != null
                && options.DragSourceItem.DataContext is ComponentConfigViewModel
                && options.DropTargetItem.DataContext is ComponentConfigViewModel)
            {
                var dragedObjectTemplate = (options.DragSourceItem.DataContext as ComponentConfigViewModel).BaseObject;
                var targetObjetTemplate = (options.DropTargetItem.DataContext as ComponentConfigViewModel).BaseObject;

                // The target's template decides through CanMove whether it may contain the dragged
                // template.
                if (options.DropPosition == DropPosition.Inside && targetObjetTemplate.CanMove(dragedObjectTemplate))
                {
                    options.DropAction = DropAction.Move;

                    // The visual is refreshed after AllowDrop is set, and then it is given the
                    // move caption and the KpTemplate resource for the target.
                    var visual = options.DragVisual as TreeViewDragVisual;
                    visual.AllowDrop = true;
                    options.UpdateDragVisual();

                    visual.DropActionText = "Перенести в ";
                    visual.DropTargetTemplate = this.FindResource("KpTemplate") as DataTemplate;
                    return;
                }
            }

            // Every rejected case falls through to here, so the drag visual shows that no drop is
            // allowed.
            options.DropAction = DropAction.None;
            options.UpdateDragVisual();
        }

        private void DeviceTree_OnDrop(object sender, DragEventArgs e)
        {
            // The event is marked handled before any check, so the drop is consumed even when it
            // is then ignored.
            e.Handled = true;
            var options = DragDropPayloadManager.GetDataFromObject(e.Data, TreeViewDragDropOptions.Key) as TreeViewDragDropOptions;
            // A None action here means that OnDragOver rejected the last target.
            if (options == null || options.DropAction == DropAction.None)
                return;

            if (options.DropTargetItem == null)
                return;

            var treeView = sender as RadTreeView;

            // The source and target data contexts are carried in an ItemsDragArgs that is raised
            // as ItemsDragEndEvent.
            var args = new ItemsDragArgs(options.DragSourceItem.DataContext, options.DropTargetItem.DataContext, TreeViewAttachments.ItemsDragEndEvent);
            treeView.RaiseEvent(args);
            options.DropAction = DropAction.None;
        }

        private void DeviceTree_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            // The handler walks up the visual tree from the clicked element to the nearest
            // RadTreeViewItem, if there is one.
            UIElement parent = VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            while (parent != null && !(parent is RadTreeViewItem))
            {
                parent = VisualTreeHelper.GetParent(parent) as UIElement;
            }


            var item = parent as RadTreeViewItem;

            // A right-click on empty space clears the selection.
            if (item is null)
            {
                DeviceTree.SelectedItem = null;
                return;
            }


            // An item that is already selected keeps its selection, and the event is only marked
            // handled.
            if (item.IsSelected)
            {
                e.Handled = true;
            }
            else
            {

                // If a different item was selected, the selection is cleared first; then this item
                // is selected and given focus.
                if (item.DataContext != DeviceTree.SelectedItem)
                    DeviceTree.SelectedItem = null;
                item.IsSelected = true;

                item.Focus();
                e.Handled = true;
            }
        }











        /// <summary>
        /// Последний зарегистрированный сдвиг ScrollView в последнем событии ScrollChanged.
        /// </summary>
        private double CorrectOffset { get; set; }

        // true, если следует восстановить смещение ScrollView к последнему зарегистрированному значению.
        private bool MustPreserveCurrentOffset { get; set; }

        #region Events

        /// <summary>
        /// A resize sets the flag so that the ScrollChanged event it causes restores CorrectOffset
        /// instead of recording the reset offset.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // При изменении размера необходимо предотвратить автоматический сброс смещения.
            MustPreserveCurrentOffset = true;
            FixScroll(this.CorrectOffset);
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Example: the user scrolls to 120, so CorrectOffset becomes 120; a resize then makes
            // the viewer jump to 0, and the next ScrollChanged sees the flag and scrolls back to
            // 120.
            if (!MustPreserveCurrentOffset)
            {
                // ScrollView достигнул конечного сдвига самостоятельно. Обновите сдвиг.
                CorrectOffset = e.VerticalOffset;
            }
            else
            {
                // Корректирую смещение ScrollView (вручную или при изменении размера).
                FixScroll(this.CorrectOffset);
            }

            // The flag is cleared after one event, so only the first ScrollChanged that follows a
            // resize is corrected.
            MustPreserveCurrentOffset = false;
        }

        private void FixScroll(double offset)
        {
            // The comparison skips a needless scroll request when the viewer already sits at the
            // wanted offset.
            if (DeviceTree.ScrollViewer.VerticalOffset != offset)
            {
                DeviceTree.ScrollViewer.ScrollToVerticalOffset(offset);
            }
        }

        private void OnLayoutUpdated(object sender, EventArgs e)
        {
        }

        #endregion

    }

    /// <summary>
    /// Its handler gets the ServiceViewModel from CommonServiceLocator and tells it to raise a
    /// property-change notification.
    /// </summary>
    public class ConfigInterfacesTemplateSelector : DataTemplateSelector
    {
        private void Interface_PropertiesChanged(object sender, EventArgs e)
        {
            var serviceViewModel = CommonServiceLocator.ServiceLocator.Current.GetInstance<ServiceViewModel>();
            serviceViewModel.OnPropertyChanged();
        }
    }
}
