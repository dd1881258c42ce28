/*
 * Exposes the address-space tree for a developer view and tracks the object selected in it. On
 * first read, Root wraps the MelnoroRoot of the IAddressSpace taken from the service locator,
 * using a new AddressSpaceFilter, unless a value was assigned first. SelectionChangedCommand turns
 * a selection change into SelectedItems, which then holds the base object of the first added tree
 * item.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Melnoro.Model;
using Melnoro.Model.Services;
using Melnoro.Model.SharedClasses.Extensions;
using Melnoro.Model.KP;
using Melnoro.Strings;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.IKPBasis.KP;
using Grid;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class DeveloperViewModel: ViewModelBase
    {
        private AddressSpaceTreeWrapper _root;
        private IEnumerable<IObjectBase> _selectedItems;
        private RelayCommand<SelectionChangedEventArgs> _selectionChangedCommand;

        public DeveloperViewModel()
        {
        }

        public AddressSpaceTreeWrapper Root
        {
            get
            {
                return _root ?? (_root = new AddressSpaceTreeWrapper(ServiceLocator.Current.GetInstance<IAddressSpace>().MelnoroRoot(), new AddressSpaceFilter(), null));
            }
            set
            {
                _root = value;
                RaisePropertyChanged(() => Root);
            }
        }

        public IEnumerable<IObjectBase> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                _selectedItems = value;
                RaisePropertyChanged(() => SelectedItems);
            }
        }

        private void SelectionChanged(SelectionChangedEventArgs args)
        {
            // Every added item must be an AddressSpaceTreeWrapper, or Cast throws; only the first
            // one is used.
            var selected = new List<AddressSpaceTreeWrapper>(args.AddedItems.Cast<AddressSpaceTreeWrapper>()).FirstOrDefault();
            // When nothing was added, as on a plain deselection, SelectedItems keeps its previous
            // value.
            if (selected != null)
            {
                SelectedItems = new[] { selected.BaseObject };
            }
        }

        public RelayCommand<SelectionChangedEventArgs> SelectionChangedCommand
        {
            get
            {
                return _selectionChangedCommand ?? (_selectionChangedCommand = new MelnoroCommand<SelectionChangedEventArgs>(SelectionChanged));
            }
        }
    }
}
