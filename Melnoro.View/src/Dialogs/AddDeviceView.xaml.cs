/*
 * Switches a device-adding view between search mode and normal mode. The search and cancel buttons
 * set SearchModeOn. Choosing an ObjectTemplate in the drop-down hint writes its TemplateObject
 * into the AddObjectViewModel held as AddDevicesDialog's DataContext, then ends search mode.
 * SearchModeOff mirrors the flag, so markup can bind to either one.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Valnevia.Controls.Smart.Wpf.Components;
using Melnoro.ViewModel.DialogViewModels;
using static Melnoro.ViewModel.DialogViewModels.GroupsOnProperties;

namespace Melnoro.View.Dialogs
{
    /// <summary>
    /// Логика взаимодействия для AddDeviceView.xaml
    /// </summary>
    public partial class AddDeviceView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Does nothing when the DataContext is not an AddObjectViewModel or the selected item is
        /// not an ObjectTemplate; search mode then stays as it was.
        /// </summary>
        private void TextBoxDropDownHint_OnSelect(object sender, SelectionChanged e)
        {
            var vm = AddDevicesDialog.DataContext as AddObjectViewModel;
            if (vm != null)
            {
                var objectTemplate = e.Value as ObjectTemplate;
                if (objectTemplate != null)
                {
                    vm.SelectedSubType = objectTemplate.TemplateObject;
                    SearchModeOn = false;
                }
            }
        }

        private bool _searchModeOn = false;

        public bool SearchModeOn
        {
            get { return _searchModeOn; }
            // Raises notifications for both properties on every assignment, even when the value is
            // unchanged, because SearchModeOff has no field of its own.
            private set
            {
                _searchModeOn = value;
                RaisePropertyChanged("SearchModeOn");
                RaisePropertyChanged("SearchModeOff");
            }
        }
        public bool SearchModeOff
        {
            get { return !SearchModeOn; }
        }
        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchModeOn = true;
        }

        private void ButtonCancelSearch_Click(object sender, RoutedEventArgs e)
        {
            SearchModeOn = false;
        }

        public event PropertyChangedEventHandler PropertyChanged; // это событие генерируется при измении свойств

        public AddDeviceView() : base()
        {
            InitializeComponent();
        }

        public void RaisePropertyChanged(string propertyName)
        {
            // Copies the delegate to a local before the null check, so an unsubscribe between the
            // check and the call cannot leave a null handler.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
