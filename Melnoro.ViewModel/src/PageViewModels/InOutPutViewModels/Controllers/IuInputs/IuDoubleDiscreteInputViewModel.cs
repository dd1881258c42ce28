/*
 * Presents one IU double discrete input (IuInputDTS) for editing. It offers two pickers, an "off"
 * source and an "on" source, each listing the input's candidate discrete sources sorted by name.
 * It also exposes the chosen sources and their names, the main and extended addresses, and several
 * grid properties of the wrapped input. Reads and writes go straight to the model object captured
 * in the constructor. The Activity and source setters raise change notifications so bound views
 * re-read.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task.IU;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    public sealed class IuDoubleDiscreteInputViewModel : BaseInputWithCenterAOIViewModel
    {
        private readonly IuInputDTS _input;

        public IuDoubleDiscreteInputViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            // The base-class Input is cast to IuInputDTS. If it is another type, _input is null
            // and both source lists come back empty.
            _input = Input as IuInputDTS;
        }

        public override bool Activity
        {
            get
            {
                return Input.Activity;
            }
            set
            {
                Input.Activity = value;
                RaisePropertyChanged(() => Activity);
                // MeasurementID is notified along with Activity, so bindings to it re-read
                // whenever activity is toggled.
                RaisePropertyChanged(()=>MeasurementID);                
            }
        }

        public ObservableCollection<IuDiscreteInput> SourceOff
        {
            get
            {
                var sourceInputs = _input?.Source;
                // With no input or no source collection, an empty list is returned so the picker
                // still binds to something.
                if (sourceInputs == null) return new ObservableCollection<IuDiscreteInput>();
                var list = sourceInputs.ToList();
                // Sorting uses string.CompareTo, which orders text rather than numbers. For
                // example, names "K2", "K10" and "K1" come out as "K1", "K10", "K2".
                list.Sort( (x, y) => x.Name.CompareTo(y.Name));
                // Each read builds a new collection from a copied list, so adding to or removing
                // from it never changes the model's Source.
                return new ObservableCollection<IuDiscreteInput>(list);
            }
        }

        public ObservableCollection<IuDiscreteInput> SourceOn
        {
            get
            {
                var sourceInputs = _input?.Source;
                if (sourceInputs == null) return new ObservableCollection<IuDiscreteInput>();
                var list = sourceInputs.ToList();
                list.Sort( (x, y) => x.Name.CompareTo(y.Name));
                // SourceOn is built exactly like SourceOff, so both pickers offer the same sorted
                // candidates.
                return new ObservableCollection<IuDiscreteInput>(list);
            }
        }

        public IuDiscreteInput SelectedInputOff
        {
            get { return _input.SourceOff; }
            set
            {
                // Re-selecting the current source returns early, so no notification is raised and
                // OnUpdateProperties is not called.
                if (value == _input.SourceOff) return;
                _input.SourceOff = value;
                RaisePropertyChanged(()=>SelectedInputOff);
                OnUpdateProperties();
            }
        }

        public IuDiscreteInput SelectedInputOn
        {
            get { return _input.SourceOn; }
            set
            {
                if (value == _input.SourceOn) return;
                _input.SourceOn = value;
                RaisePropertyChanged(()=>SelectedInputOn);
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// These names fall back to an empty string while no source is chosen. The source setters
        /// do not raise notifications for them.
        /// </summary>
        public string SelectedInputOffName { get { return SelectedInputOff != null ? SelectedInputOff.Name : string.Empty; } }
        public string SelectedInputOnName { get { return SelectedInputOn != null ? SelectedInputOn.Name : string.Empty; } }

        public string AddressMain
        {
            // The address is read and written through the model's AdrMain and SetAdrMain, and no
            // change notification is raised here.
            get { return _input.AdrMain(); }
            set {_input.SetAdrMain(value); }
        }

        /// <summary>Расширенный адрес (источник)</summary>
        public string AddressExtended
        {
            get { return _input.AdrExtended(); }
            set {_input.SetAdrExtended(value); }
        }

        public Grid.IPropertyBase AdrHiadr { get { return Input.Properties.AdrHiadr; } }
        public Grid.IPropertyBase TypeValue { get { return Input.Properties.TypeParameter; } }
        public Grid.IPropertyBase PeriodMeasure { get { return Input.Properties.PeriodMeasure; } }
        public Grid.IPropertyBase PeriodPolling { get { return Input.Properties.PeriodPolling; } }        
    }

}
