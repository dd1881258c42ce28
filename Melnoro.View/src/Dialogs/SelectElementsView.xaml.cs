/*
 * Closes the hosting window as soon as an item is added to the list selection. It stays open when
 * the SelectElementsViewModel shows checkbox items, when the DataContext is another type, or when
 * the change only removes items.
 */
using System.Windows;
using System.Windows.Controls;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    public partial class SelectElementsView
    {
        public SelectElementsView()
        {
            InitializeComponent();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = DataContext as SelectElementsViewModel;
            if ((vm == null) || vm.IsVisibleCheckboxItems || (e == null) || (e.AddedItems == null) || (e.AddedItems.Count == 0))
                return;
            var wnd = Window.GetWindow(this);
            wnd?.Close();
        }
    }
}
