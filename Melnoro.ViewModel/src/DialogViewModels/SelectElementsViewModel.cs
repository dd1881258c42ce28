/*
 * Backs a dialog listing ElementFromSelectList items whose IDs lie between idMin and idMax; the
 * window type decides which controls are visible. The add, change and remove commands edit the
 * observable list, and each ends with CheckFreeID, which moves _freeID toward an unused ID for the
 * next Add. The parameterless constructor leaves both range bounds and _freeID at 0.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using Grid;
    using Melnoro.Model.Services;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public class SelectElementsViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Name format for new elements, e.g. ID 7 gives "[7]".
        /// </summary>
        public const string TemplateElementName = @"[{0}]";

        private readonly ObservableCollection<ElementFromSelectList> _selectionData;
        private ElementFromSelectList _selectedItem;
        private readonly TypeWindowSelectElements _type;

        /// <summary>
        /// ID the next Add will use. It starts at _minID and is only changed by CheckFreeID.
        /// </summary>
        private int _freeID;
        private readonly int _minID, _maxID;

        public SelectElementsViewModel()
        {
            _selectionData = new ObservableCollection<ElementFromSelectList>();
            _type = TypeWindowSelectElements.Default;
        }

        public SelectElementsViewModel(List<ElementFromSelectList> selectionData, TypeWindowSelectElements type = TypeWindowSelectElements.Default, int idMin = 0, int idMax = int.MaxValue)
        {
            _selectionData = new ObservableCollection<ElementFromSelectList>(selectionData);
            _type = type;
            _minID = idMin;
            _maxID = idMax;
            _freeID = _minID;
            this.CheckFreeID();
        }

        #region Свойства для заполнения данными

        public ObservableCollection<ElementFromSelectList> SelectionData => _selectionData;

        public ElementFromSelectList SelectedItem
        {
            get => _selectedItem;
            // No change notification; the commands read it when they run.
            set => _selectedItem = value;
        }

        #endregion

        #region Видимость элементов

        /// <summary>
        /// Default shows only checkboxes, WithChangeItems adds the add/remove commands, and
        /// SelectAndCloseItems swaps checkboxes for buttons.
        /// </summary>
        public bool IsVisibleAddRemoveCommands => _type == TypeWindowSelectElements.WithChangeItems;

        public bool IsVisibleCheckboxItems => _type != TypeWindowSelectElements.SelectAndCloseItems;

        public bool IsVisibleButtons => _type == TypeWindowSelectElements.SelectAndCloseItems;

        #endregion

        #region Команды для добавления, изменения значения и удаления элементов

        private ICommand _changeElementCommand;

        public ICommand ChangeElementCommand =>
            _changeElementCommand ?? (_changeElementCommand = new MelnoroCommand(this.ChangeElement, this.CanChangeElement));

        private bool CanChangeElement()
        {
            // Change needs both a selection and room for one more element, even though it removes
            // one as it adds one.
            return this.CanRemoveElement() && this.CanAddElement();
        }

        private void ChangeElement()
        {
            if (SelectedItem == null)
                return;
            // The current ID is offered in an input dialog bounded by the same range.
            var vmodel = new ChangeIntValueViewModel(SelectedItem.ID, _minID, _maxID, Strings.Properties.Resources.IdentIED);
            if (Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM,
                    vmodel,
                    global::Common.Strings.Properties.Resources.Change,
                    MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                return;
            // Cancel, an unchanged value, or a value already used by another element ends the
            // command with no change.
            if (SelectedItem.ID == vmodel.Value)
                return;
            if (_selectionData.Any(item => item.ID == vmodel.Value))
                return;
            // The replacement keeps the Selected flag but gets a fresh "[ID]" name. It is appended
            // at the end rather than put at the old position.
            var newElem = new ElementFromSelectList(vmodel.Value, string.Format(TemplateElementName, vmodel.Value), SelectedItem.Selected);
            _selectionData.Add(newElem);
            // Removal comes after the Add because the new element reads SelectedItem.Selected
            // first.
            _selectionData.Remove(SelectedItem);
            this.RaisePropertyChanged(@"SelectionData");
            this.CheckFreeID();
        }

        private ICommand _addElementCommand;

        public ICommand AddElementCommand =>
            _addElementCommand ?? (_addElementCommand = new MelnoroCommand(this.AddElement, this.CanAddElement));

        private bool CanAddElement()
        {
            // Computed in long so a full int range cannot overflow: 0 to int.MaxValue gives
            // 2147483648 slots, and the range 1..3 allows 3 elements.
            var maxCountOfElement = (long)_maxID - (long)_minID + 1L;
            return _selectionData.Count < maxCountOfElement;
        }

        private void AddElement()
        {
            // The new element starts unselected and takes the ID that CheckFreeID left in _freeID.
            var newElem = new ElementFromSelectList(_freeID, string.Format(TemplateElementName, _freeID), false);
            _selectionData.Add(newElem);
            this.RaisePropertyChanged(@"SelectionData");
            this.CheckFreeID();
        }

        private ICommand _removeElementCommand;

        public ICommand RemoveElementCommand =>
            _removeElementCommand ?? (_removeElementCommand = new MelnoroCommand(this.RemoveElement, this.CanRemoveElement));

        private bool CanRemoveElement()
        {
            return SelectedItem != null;
        }

        private void RemoveElement()
        {
            // _freeID is never lowered here, so a removed ID is reused only once the search in
            // CheckFreeID wraps around.
            _selectionData.Remove(SelectedItem);
            this.CheckFreeID();
        }

        private void CheckFreeID()
        {
            // With no elements _freeID keeps its previous value, so emptying the list does not
            // reset it to _minID.
            if (_selectionData.IsNullOrEmpty())
                return;
            // Raises _freeID to one past the largest ID and never lowers it. For example, IDs 3
            // and 8 with _freeID at 5 give 9.
            foreach (var elem in _selectionData)
            {
                if (elem.ID >= _freeID)
                    _freeID = elem.ID + 1;
            }
            // Only when that went past _maxID is the lowest unused ID searched for. For example,
            // range 0..9 with IDs 0, 1, 3 and 9 and _freeID at 10 gives 2. If every ID is taken,
            // _freeID stays above _maxID.
            if (_freeID <= _maxID)
                return;

            // если вышли за пределы используем самый первый свободный идентификатор
            for (int i = _minID; i <= _maxID; i++)
            {
                if (_selectionData.Any(item => item.ID == i))
                    continue;
                _freeID = i;
                break;
            }
        }

        #endregion
    }
}
