/*
 * Binds an SfDataGrid of input channel rows and edits their period settings through copy, paste,
 * defaults and a context menu. When SelectedController changes, a static callback rebuilds three
 * eight-slot flag arrays (hidden, address hidden, editable) from the controller's channels and
 * raises change notifications for bound columns. A derived view must pass its grid to
 * InitSfDataGrid before any handler that reads InputDataGrid runs. Grid selection is stored in
 * SelectedCells as row and column pairs, which Default_OnClick later reads, and InputView_OnLoaded
 * restores a cell range from SelectCells. Copy, paste and the period menu commands pass the
 * selected cells to CopyPasteLogic, which writes pasted values or fixed defaults into the row
 * objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels;
using Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs;
using Melnoro.View.Comparers;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using MessageBox = System.Windows.MessageBox;

namespace Melnoro.View.Controls.InOutPut
{
    /// <summary>
    /// Implements INotifyPropertyChanged as well as using dependency properties because the flag
    /// arrays and NamesPu getters are plain CLR properties and need explicit notifications to reach
    /// bindings.
    /// </summary>
    public class BaseGridInputView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every instance shares one list of eight channel labels; UpdateIsHiden
        /// replaces it with a fresh list each time any instance gets a new controller.
        /// </summary>
        private static ObservableCollection<string> _namesPu = new ObservableCollection<string>(){"K1","K2","K3","K4","K5","K6","K7","K8"};
        /// <summary>
        /// Both selection properties are registered in the static constructor rather than inline.
        /// </summary>
        public static readonly DependencyProperty SelectedCellsProperty;
        public static readonly DependencyProperty SelectCellsProperty;

        public static readonly DependencyProperty InputSourceProperty =
            DependencyProperty.Register(
                "InputSource",
                typeof(object),
                typeof(BaseGridInputView),
                new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty InputProperty =
            DependencyProperty.Register(
                "Input",
                typeof(object),
                typeof(BaseGridInputView),
                new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The changed callback rebuilds the channel flags, so setting a new controller is what
        /// unhides its columns.
        /// </summary>
        public static readonly DependencyProperty SelectedControllerProperty =
            DependencyProperty.Register(
                "SelectedController",
                typeof(object),
                typeof(BaseGridInputView),
                new FrameworkPropertyMetadata(null, UpdateIsHiden));


        /// <summary>
        /// Each flag array has eight slots indexed by a channel's NumberSection; true means hidden,
        /// so all channels start hidden until a controller is set.
        /// </summary>
        private bool[] _isHidden;
        private bool[] _isHiddenAddressPu;
        public SfDataGrid InputDataGrid;
        /// <summary>
        /// True marks a channel as editable; UpdateIsHiden sets it to false for reserve channels.
        /// </summary>
        private bool[] _isEdit;

        /// <summary>
        /// Fill values for the three period menu commands: 0 for event, 100 for request and events,
        /// and 1000 for constant update.
        /// </summary>
        private readonly int defaultValuePeriodEvents = 0;
        private readonly int defaultValuePeriodRequestAndEvents = 100;
        private readonly int defaultValuePeriodConstantlyUpdateValueOnController = 1000;

        /// <summary>
        /// Mapping names of the only two columns the period menu accepts; any other selected column
        /// disables the whole menu in OnPopupMenu.
        /// </summary>
        private const string defaultStringPeriodMeasure = "PeriodMeasure.ValueUnit";
        private const string defaultStringPollingPeriod = "PeriodPolling.ValueUnit";

        /// <summary>
        /// Compared against MenuItem.Name, so the menu items in the XAML must use these exact
        /// names.
        /// </summary>
        private const string StringNameItemMenuConstantlyUpdateValueOnController =
            "OnConstantlyUpdateValueOnController";

        private const string StringNameItemMenuEvent =
            "OnEvent";

        /// <summary>
        /// One shared list of comparers; InitSfDataGrid adds these same instances to each grid it
        /// is given.
        /// </summary>
        private static readonly IEnumerable<SortComparer> SortComparersInputDataGrid =
            new List<SortComparer>
            {
                new SortComparer
                {
                    // Gives the Description and Name columns natural ordering, so a label ending
                    // in 2 sorts before one ending in 10.
                    PropertyName = "Description",
                    Comparer = new NaturalSortDescComparer(invertNotConverted: true)
                },

                new SortComparer
                {
                    PropertyName = "Name",
                    Comparer = new NaturalSortNameComparer(invertNotConverted: true)
                },
            };

        static BaseGridInputView()
        {
            SelectCellsProperty = DependencyProperty.Register(
                "SelectCells",
                typeof(object),
                typeof(BaseGridInputView),
                new FrameworkPropertyMetadata(null));

            // The default list object is held in the property metadata and shared by every
            // instance until InputDataGridOnSelectionChanged assigns a new list.
            SelectedCellsProperty = DependencyProperty.Register(
                "SelectedCells",
                typeof(object),
                typeof(BaseGridInputView),
                new FrameworkPropertyMetadata(new List<KeyValuePair<object, object>>()));
        }

        public BaseGridInputView()
        {
            // Writes the backing fields directly, so no PropertyChanged event is raised during
            // construction.
            _isHidden = new[] {true, true, true, true, true, true, true, true};
            _isHiddenAddressPu = new[] {true, true, true, true, true, true, true, true};
            _isEdit = new bool[] {true, true, true, true, true, true, true, true};
        }

        public object Input
        {
            get { return GetValue(InputProperty); }
            set { SetValue(InputProperty, value); }
        }

        public object InputSource
        {
            get { return GetValue(InputSourceProperty); }
            set { SetValue(InputSourceProperty, value); }
        }

        /// <summary>
        /// The setter is private; UpdateIsHiden assigns a new array and then changes its elements
        /// in place.
        /// </summary>
        public bool[] IsHiddenAddressPu
        {
            get { return _isHiddenAddressPu; }
            private set
            {
                _isHiddenAddressPu = value;
                OnPropertyChanged(nameof(IsHiddenAddressPu));
            }
        }


        public bool[] IsHidden
        {
            get { return _isHidden; }
            private set
            {
                _isHidden = value;
                OnPropertyChanged(nameof(IsHidden));
            }
        }

        public object SelectCells
        {
            get { return GetValue(SelectCellsProperty); }
            set { SetValue(SelectCellsProperty, value); }
        }

        public object SelectedCells
        {
            get { return GetValue(SelectedCellsProperty); }
            set { SetValue(SelectedCellsProperty, value); }
        }

        public object SelectedController
        {
            get { return GetValue(SelectedControllerProperty); }
            set { SetValue(SelectedControllerProperty, value); }
        }


        /// <summary>
        /// Exposes the shared static list, so a new list assigned in UpdateIsHiden appears only
        /// when this getter is read again.
        /// </summary>
        public static ObservableCollection<string> NamesPu => _namesPu;

        /// <summary>
        /// NamesPu0 to NamesPu7 each return one slot of the shared list, or an empty string if the
        /// list is null or too short.
        /// </summary>
        public string NamesPu0
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 1)
                {
                    return _namesPu[0];
                }

                return string.Empty;
            }
        }

        public string NamesPu1
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 2)
                {
                    return _namesPu[1];
                }

                return string.Empty;
            }
        }

        public string NamesPu2
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 3)
                {
                    return _namesPu[2];
                }

                return string.Empty;
            }
        }

        public string NamesPu3
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 4)
                {
                    return _namesPu[3];
                }

                return string.Empty;
            }
        }

        public string NamesPu4
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 5)
                {
                    return _namesPu[4];
                }

                return string.Empty;
            }
        }

        public string NamesPu5
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 6)
                {
                    return _namesPu[5];
                }

                return string.Empty;
            }
        }

        public string NamesPu6
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 7)
                {
                    return _namesPu[6];
                }

                return string.Empty;
            }
        }

        public string NamesPu7
        {
            get
            {
                if (_namesPu != null && _namesPu.Count >= 8)
                {
                    return _namesPu[7];
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Indexed by channel number like IsHidden; a reserve channel's slot holds false.
        /// </summary>
        public bool[] IsEdit
        {
            get { return _isEdit; }
            private set
            {
                _isEdit = value;
                OnPropertyChanged(nameof(IsEdit));
            }
        }

        /// <summary>
        /// Runs whenever SelectedController changes. It first recreates any flag array that is
        /// null, then resets every flag to hidden and editable and unhides only the channels the
        /// new controller actually has.
        /// </summary>
        private static void UpdateIsHiden(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the instance comes from d; a sender of another type is
            // ignored.
            var baseGridInputView = d as BaseGridInputView;
            if (baseGridInputView == null) return;
            // Null arrays are filled even when the new value is not a Controller, so clearing the
            // controller never leaves the bindings with nulls.
            if (baseGridInputView.IsHidden == null)
                baseGridInputView.IsHidden = new[] {true, true, true, true, true, true, true, true};
            if (baseGridInputView.IsHiddenAddressPu == null)
                baseGridInputView.IsHiddenAddressPu = new[] {true, true, true, true, true, true, true, true};
            if (baseGridInputView.IsEdit == null)
                baseGridInputView.IsEdit = new[] {true, true, true, true, true, true, true, true};

            // Clearing the controller or setting another type stops here and keeps the previous
            // flags as they are.
            var controller = e.NewValue as Controller;
            if (controller == null) return;
            // Fresh arrays make each controller's flags start from all hidden, so no channel from
            // the previous controller stays visible.
            baseGridInputView.IsHidden = new[] {true, true, true, true, true, true, true, true};
            baseGridInputView.IsHiddenAddressPu = new[] {true, true, true, true, true, true, true, true};
            baseGridInputView.IsEdit = new[] {true, true, true, true, true, true, true, true};
            controller.OnQNX();
            controller.OnLinux();
            // When the controller supports addressing tables, every address flag stays true;
            // otherwise each channel present gets its address flag cleared too.
            var supportAddressingTables = controller.SupportAddressingTables();
            _namesPu = new ObservableCollection<string>() { "K1", "K2", "K3", "K4", "K5", "K6", "K7", "K8" };
            // Iterates over a copy made by ToList, so the loop does not enumerate the controller's
            // own collection directly.
            foreach (var item in controller.Centers.ToList())
            {
                var num = item.NumberSection;
                // Numbers below 0, at or above MaxChannels, or past the eighth slot are skipped.
                // For example, with MaxChannels 4, a channel numbered 5 stays hidden.
                if (num >= 0 && num < controller.MaxChannels() && num < baseGridInputView.IsHidden.Count())
                {
                    baseGridInputView.IsHidden[item.NumberSection] = false;
                    if (!supportAddressingTables)
                    {
                        baseGridInputView.IsHiddenAddressPu[item.NumberSection] = false;
                    }

                    // Only ChannelPU entries change IsEdit; a reserve PU becomes read-only and
                    // other channel types stay editable.
                    var pu = item as ChannelPU;
                    if (pu != null) baseGridInputView.IsEdit[pu.NumberSection] = !pu.IsReserve;
                }
            }

            // The setters above raised their events before the elements were changed, so the
            // events are raised again here so bindings read the final values.
            baseGridInputView.UpdateProperty();
        }

        private void UpdateProperty()
        {
            OnPropertyChanged(nameof(IsHidden));
            OnPropertyChanged(nameof(IsHiddenAddressPu));
            OnPropertyChanged(nameof(IsEdit));
        }

        /// <summary>
        /// The three period commands all write one fixed value into every selected cell through
        /// CopyPasteLogic.SetDefaultValue. An exception stops the loop, so cells before it keep
        /// their new values and the rest are unchanged.
        /// </summary>
        protected internal void Event(SfDataGrid inputDataGrid)
        {
            try
            {
                foreach (GridCellInfo item in inputDataGrid.GetSelectedCells())
                {
                    CopyPasteLogic.SetDefaultValue(item.RowData, item.Column.MappingName, defaultValuePeriodEvents);
                }
            }
            catch (Exception _)
            {
                //ignore
            }
        }

        protected internal void RequestAndEvents(SfDataGrid inputDataGrid)
        {
            try
            {
                foreach (GridCellInfo item in inputDataGrid.GetSelectedCells())
                {
                    CopyPasteLogic.SetDefaultValue(item.RowData, item.Column.MappingName,
                        defaultValuePeriodRequestAndEvents);
                }
            }
            catch (Exception _)
            {
                //ignore
            }
        }

        protected internal void ConstantlyUpdateValueOnController(SfDataGrid inputDataGrid)
        {
            try
            {
                foreach (GridCellInfo item in inputDataGrid.GetSelectedCells())
                {
                    CopyPasteLogic.SetDefaultValue(item.RowData, item.Column.MappingName,
                        defaultValuePeriodConstantlyUpdateValueOnController);
                }
            }
            catch (Exception _)
            {
                //ignore
            }
        }

        /// <summary>
        /// Tries to paste into every selected cell and shows one warning box if any cell failed.
        /// </summary>
        protected internal void Paste(SfDataGrid inputDataGrid)
        {
            var success = true;
            try
            {
                foreach (GridCellInfo gridCellInfo in inputDataGrid.GetSelectedCells())
                {
                    var b = CopyPasteLogic.SetValue(gridCellInfo.RowData, gridCellInfo.Column.MappingName);
                    // Once a cell returns false, success stays false and the remaining cells are
                    // still attempted. An exception ends the loop, and the warning then appears
                    // only if an earlier cell had already returned false.
                    if (success) success = b;
                }
            }
            catch (Exception ex)
            {
                //ignore
            }

            if (!success)
                MessageBox.Show("Данные были скопированы не полностью, возможно тип копируемого объекта не соответсвует типу ячейки",
                    "Ошибка", MessageBoxButton.OK, MessageBoxImage.Hand);
        }




        /// <summary>
        /// Restores a rectangular selection from the first entry of SelectCells. The first and last
        /// columns whose name matches that entry's value, and the first and last rows whose Toi
        /// matches that entry's key, give the two corners.
        /// </summary>
        protected internal void InputView_OnLoaded(object sender, RoutedEventArgs e)
        {
            var @this = sender as BaseGridInputView;
            if (@this == null) return;
            // Any other value, including a null or empty list, leaves the grid selection
            // unchanged.
            var selectCells = SelectCells as List<KeyValuePair<object, object>>;
            if (selectCells == null || !selectCells.Any()) return;
            var firstOrDefault = @this.InputDataGrid.Columns
                .FirstOrDefault(x =>
                    CopyPasteLogic.GetName(x.MappingName, ".ValueUnit", true)
                        .Equals(selectCells.FirstOrDefault().Value));
            var gridColumn = @this.InputDataGrid.Columns
                .LastOrDefault(x =>
                    CopyPasteLogic.GetName(x.MappingName, ".ValueUnit", true)
                        .Equals(selectCells.FirstOrDefault().Value));
            // Rows can only be found when the grid's items source is an ObservableCollection of
            // ModInputTitViewModel.
            var collection = @this.InputDataGrid.ItemsSource as ObservableCollection<ModInputTitViewModel>;
            if (collection == null) return;
            // When the key is not a BaseInputViewModel, both predicates return false, so the row
            // bounds come back as null.
            var firstRow = collection.FirstOrDefault(x =>
            {
                var baseInputViewModel = selectCells.FirstOrDefault().Key as BaseInputViewModel;
                return baseInputViewModel != null && x.Toi.Equals(baseInputViewModel.Toi);
            });
            var lastRow = collection.LastOrDefault(x =>
            {
                var baseInputViewModel = selectCells.FirstOrDefault().Key as BaseInputViewModel;
                return baseInputViewModel != null && x.Toi.Equals(baseInputViewModel.Toi);
            });
            @this.InputDataGrid.SelectCells(firstRow, firstOrDefault, lastRow, gridColumn);
        }

        /// <summary>
        /// Replaces SelectedCells with a new list on every selection change, so code holding an
        /// earlier list does not see later selections.
        /// </summary>
        protected internal void InputDataGridOnSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            SelectedCells = GetKeyValuePairs();
        }

        /// <summary>
        /// Each selected cell becomes a pair of its row object and a SelectedItem made from the
        /// column's name and the number found in its mapping name.
        /// </summary>
        private List<KeyValuePair<object, object>> GetKeyValuePairs()
        {
            var pairs = new List<KeyValuePair<object, object>>();
            foreach (GridCellInfo gridCellInfo in InputDataGrid.GetSelectedCells())
            {
                var key = gridCellInfo.RowData;
                var name = GetName(gridCellInfo.Column.MappingName);
                var no = GetNum(gridCellInfo.Column.MappingName);
                var key1 = new SelectedItem(name, no);
                pairs.Add(new KeyValuePair<object, object>(key, key1));
            }

            return pairs;
        }

        /// <summary>
        /// Passes -1 to CopyPasteLogic.GetNum; Default_OnClick also uses -1 as the number when an
        /// entry has none.
        /// </summary>
        private static int GetNum(string name)
        {
            return CopyPasteLogic.GetNum(name, "(.)ValueUnit", -1);
        }

        private static string GetName(string name)
        {
            return CopyPasteLogic.GetName(name, ".ValueUnit", true);
        }

        /// <summary>
        /// Must run before the other handlers, since they read InputDataGrid without checking for
        /// null. Calling it twice on the same grid adds the comparers a second time.
        /// </summary>
        protected internal void InitSfDataGrid(SfDataGrid dataGrid)
        {
            InputDataGrid = dataGrid;
            if (InputDataGrid != null && !SortComparersInputDataGrid.IsNullOrEmpty())
            {
                foreach (var sortComparer in SortComparersInputDataGrid)
                {
                    InputDataGrid.SortComparers.Add(sortComparer);
                }
            }
        }

        /// <summary>
        /// The grid's copy event and the Copy menu item both copy the current selection through
        /// CopyPasteLogic.CopyObject.
        /// </summary>
        protected internal void InputGridViewSync_OnGridCopyContent(object sender, GridCopyPasteEventArgs e)
        {
            CopyPasteLogic.CopyObject(InputDataGrid.GetSelectedCells());
        }

        protected internal void Copy_OnClick(object sender, RoutedEventArgs e)
        {
            CopyPasteLogic.CopyObject(InputDataGrid.GetSelectedCells());
        }

        protected internal void Paste_OnClick(object sender, RoutedEventArgs e)
        {
            var listInfoCell = InputDataGrid.GetSelectedCells();
        }

        /// <summary>
        /// Enables or disables the period menu items from the selected cells; the selection may
        /// contain only the measure period and polling period columns.
        /// </summary>
        private protected void OnPopupMenu(List<GridCellInfo> listInfoCell, List<MenuItem> menuItems)
        {
            var existsOneItem = false;
            var existsTwotItem = false;
            // One selected cell from any other column disables every item and exits. With no cells
            // selected, neither flag is set and no item is changed.
            foreach (var item in listInfoCell)
            {
                if (item.Column.MappingName != defaultStringPeriodMeasure &&
                    item.Column.MappingName != defaultStringPollingPeriod)
                {
                    foreach (var menuItem in menuItems)
                    {
                        menuItem.IsEnabled = false;
                    }

                    return;
                }

                // Each cell is checked by the guard above, so only these two columns reach here.
                if (item.Column.MappingName == defaultStringPeriodMeasure)
                    existsOneItem = true;
                else if (item.Column.MappingName == defaultStringPollingPeriod)
                    existsTwotItem = true;
            }

            // If the selection has any measure period cell, the first branch wins, even when
            // polling cells are selected as well.
            foreach (var item in menuItems)
            {
                // Measure period: constant update is disabled, the event item is enabled and
                // relabelled, and every other item is enabled.
                if (existsOneItem)
                {
                    if (item.Name == StringNameItemMenuConstantlyUpdateValueOnController)
                    {
                        item.IsEnabled = !existsOneItem;
                    }
                    else if (item.Name == StringNameItemMenuEvent)
                    {
                        item.IsEnabled = existsOneItem;
                        item.Header = "Выдавать по событию";
                    }
                    else
                    {
                        item.IsEnabled = existsOneItem;
                    }
                }
                else if (existsTwotItem)
                {
                    // Polling period only: constant update and the event item are enabled, the
                    // event item gets a different label, and every other item is disabled.
                    if (item.Name == StringNameItemMenuConstantlyUpdateValueOnController)
                    {
                        item.IsEnabled = existsTwotItem;
                    }
                    else if (item.Name == StringNameItemMenuEvent)
                    {
                        item.IsEnabled = existsTwotItem;
                        item.Header = "Отключить опрос";
                    }
                    else
                    {
                        item.IsEnabled = !existsTwotItem;
                    }
                }
            }
        }

        protected internal void Event_OnClick(object sender, RoutedEventArgs e)
        {
            Event(InputDataGrid);
        }

        protected internal void RequestAndEvents_OnClick(object sender, RoutedEventArgs e)
        {
            RequestAndEvents(InputDataGrid);
        }

        protected internal void ConstantlyUpdateValueOnController_OnClick(object sender, RoutedEventArgs e)
        {
            ConstantlyUpdateValueOnController(InputDataGrid);
        }

        /// <summary>
        /// Marking the event handled stops the grid's own paste, so only Paste writes the values.
        /// </summary>
        internal void InputGridViewSync_OnGridPasteContent(object sender, GridCopyPasteEventArgs e)
        {
            e.Handled = true;
            Paste(InputDataGrid);
        }

        /// <summary>
        /// Applies the default value to each selected cell, then refreshes the changed properties
        /// once per row view model.
        /// </summary>
        protected internal void Default_OnClick(object sender, RoutedEventArgs e)
        {
            // Reads the list built by GetKeyValuePairs. The metadata default is an empty list, so
            // before any selection the loop does nothing.
            var selectedCells = SelectedCells as List<KeyValuePair<object, object>>;
            if (selectedCells == null) return;
            var dictionary = new Dictionary<BaseInputViewModel, IList<string>>();
            foreach (var keyValuePair in selectedCells)
            {
                var baseInputViewModel = keyValuePair.Key as BaseInputViewModel;
                var str = string.Empty;
                var num = -1;
                // Entries that are not SelectedItem use their value's text and keep -1 as the
                // number.
                var item = keyValuePair.Value as SelectedItem;
                if (item != null)
                {
                    str = item.Name;
                    num = item.Key;
                }
                else
                {
                    str = keyValuePair.Value.ToString();
                }

                if (baseInputViewModel != null)
                {
                    var input = baseInputViewModel.Input;
                    // For a PU column, CopyPasteLogic gives both the property name and the center
                    // number; for any other column the name is used as is and the number comes
                    // from SelectedItem.
                    var puPropertyName = CopyPasteLogic.IsPu(str)
                        ? CopyPasteLogic.GetName(CopyPasteLogic.GetPuPropertyName(str), "Pu", true)
                        : str;
                    var noCenterPU = CopyPasteLogic.IsPu(str) ? CopyPasteLogic.GetNumberCenterPu(str) : (short) num;
                    // A true result means a value changed; a false result adds nothing to the
                    // refresh list.
                    if (input.DefaultForSelectedPUUpdated(puPropertyName, noCenterPU))
                    {
                        OnPropertyChanged(str);
                        if (dictionary.ContainsKey(baseInputViewModel))
                        {
                            dictionary[baseInputViewModel].Add(str);
                        }
                        else
                        {
                            dictionary[baseInputViewModel] = new List<string>() {str};
                        }

                        // A number 0 or above also refreshes the numbered form of the name; for
                        // example, the name Period with number 3 adds Period3ValueUnit.
                        if (noCenterPU >= 0)
                            dictionary[baseInputViewModel].Add(str + noCenterPU + "ValueUnit");
                    }
                }
            }

            // The dictionary groups names by row, so RefreshPropertiesByName runs once per view
            // model with all of its changed names.
            if (!dictionary.IsNullOrEmpty())
            {
                foreach (var keyValuePair in dictionary)
                {
                    if (keyValuePair.Key != null && !keyValuePair.Value.IsNullOrEmpty())
                    {
                        keyValuePair.Key.RefreshPropertiesByName(keyValuePair.Value);
                    }
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Reading the delegate into a local first means a handler removed on another thread
            // between the check and the call cannot cause a null call.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
