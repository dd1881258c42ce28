using System.Windows.Controls;
using System.Windows;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Interaction logic for TemplateDeviceView.xaml
    /// </summary>
    public partial class TemplateDeviceView : UserControl
    {
        public TemplateDeviceView()
        {
            // Builds the controls declared in the XAML; the view has no other setup.
            InitializeComponent();
        }

        private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A TreeView's selection can not be bound: the chosen group or template is handed to the view model.
            var vm = DataContext as TemplateDeviceViewModel;
            if (vm != null)
                vm.SelectedItem = e.NewValue as TemplateNode;
        }
    }
}
