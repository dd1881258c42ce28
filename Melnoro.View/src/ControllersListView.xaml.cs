/*
 * Code-behind for the controllers list window, which forwards user actions on its controller tree
 * to the ControllersListViewModel. Closing this window shuts down the whole application, and first
 * render triggers the view model's first logon. A right click selects the tree item under the
 * pointer, so later actions work on that item. Only controller objects can be renamed in place,
 * and StartEditNameSelectedItem starts that editing from code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xaml;
using Dialogs;
using GalaSoft.MvvmLight.Messaging;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.TreeView;
using System.Windows.Markup;
using Melnoro.ViewModel.Main;

namespace Melnoro.View
{
	public partial class ControllersListView
    {
        private readonly Helper _helper;

        public ControllersListView()
        {
		    InitializeComponent();
            // Unlike ContentControllerView, this window creates its helper in the constructor, so
            // the dialog view is registered before the window is shown.
            _helper = new Helper(this, Messenger.Default);
            _helper.RegisterDialogHandler<WpfDialogView>();
            Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        public void StartEditNameSelectedItem()
        {
            var item = LinkTree.SelectedContainer;
            // When nothing is selected there is no container, and the call does nothing.
            if (item == null) return;
            LinkTree.SelectedContainer.IsInEditMode = true;
        }

        private object SelectedItem => LinkTree.SelectedItem;

        private void ControllersListView_OnClosed(object sender, EventArgs e)
        {
            // Closing this window ends the application, even if other windows are open.
            System.Windows.Application.Current.Shutdown();
        }

        private void RadTreeView_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Walks up the visual tree from the clicked element until it reaches a RadTreeViewItem
            // or runs out of parents. A click on empty tree space leaves item null.
            var item =
                VisualTreeHelper.GetParent(e.OriginalSource as UIElement) as UIElement;
            while (!(item is RadTreeViewItem) && item != null)
                item = VisualTreeHelper.GetParent(item) as UIElement;
            var treeViewItem = item as RadTreeViewItem;
            if (treeViewItem != null)
            {
                // If the clicked item is not the current selection, the selection is cleared
                // first, then the clicked item is selected and focused.
                if (treeViewItem.DataContext != LinkTree.SelectedItem)
                    LinkTree.SelectedItem = null;
                treeViewItem.IsSelected = true;
                treeViewItem.Focus();
                // Marks the event handled only when an item was hit. A click on empty space clears
                // the selection and lets the event bubble on.
                e.Handled = true;
            }
            else
                LinkTree.SelectedItem = null;
        }

        private void ControllersListView_OnContentRendered(object sender, EventArgs e)
        {
            (DataContext as ControllersListViewModel).FirstLogon();
        }

        private void RadPaneGroup_KeyDown(object sender, KeyEventArgs e)
        {
            (DataContext as ControllersListViewModel).ShowHelp(sender, e);
        }

        private void LinkTree_PreviewEditStarted(object sender, RadTreeViewItemEditedEventArgs e)
        {
            // Setting Handled cancels the edit. Only ControllerMainViewModel and
            // ControllerMainReserveViewModel nodes can be renamed; nodes of every other type stay
            // read-only.
            e.Handled = !IsControllerObject(e.OldValue);
        }

        private bool IsControllerObject(object obj)
        {
            return obj is ControllerMainViewModel || obj is ControllerMainReserveViewModel;
        }
    }
}
