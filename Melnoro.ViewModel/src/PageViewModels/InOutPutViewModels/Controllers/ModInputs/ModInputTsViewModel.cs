/*
 * Presents one TS input module as a grid row. The constructor casts the wrapped InputOutput to
 * ModInputTS and exposes the module's shared settings plus eight per-channel inversion flags,
 * which are read through the module's indexer. Setters write straight into the model and then
 * raise change notifications; the mask setter also re-announces the derived SelectedMaskGroups
 * text. UpdateColumn rebuilds the per-channel period array from the module's centers and
 * re-announces every per-channel column, so it has to run after the centers change before the grid
 * shows them. Any PropertyChanged raised by the model re-raises the inversion and mask properties.
 */
using Grid;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.ModInputs
{
    public sealed class ModInputTsViewModel : BaseInputWithCenterAOIViewModel
    {
        /// <summary>
        /// Null when the wrapped input is not a ModInputTS, because the constructor uses an
        /// as-cast; NameTs3 and UpdateColumn test for that case.
        /// </summary>
        private readonly ModInputTS _input;

        public ModInputTsViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            _input = Input as ModInputTS;
            // The handler is attached to Input rather than _input, so model changes are relayed
            // even when the cast gave null.
            Input.PropertyChanged += _input_PropertyChanged;
        }

        public OIDNumeric OidNumeric
        {
            get
            {
                return OIDNumeric.FromToi(Toi);
            }
        }

        public string NameTs3
        {
            get
            {
                if (_input != null)
                {
                    // An empty string is returned both when the input is not a ModInputTS and when
                    // it has no DTS, so the binding never receives null.
                    if (_input.DTS == null)
                        return string.Empty;
                    return _input.DTS.Name;
                }
                return string.Empty;
            }
        }

        public bool Inversion
        {
            get
            {
                // The property's Value must hold a boxed bool; any other content makes this cast
                // throw InvalidCastException.
                return (bool)Input.Properties.Inversion.Value;
            }
            set
            {
                // The model is updated first so that the notification and OnUpdateProperties that
                // follow see the new value.
                Input.Properties.Inversion.Set(value);
                RaisePropertyChanged(() => Inversion);
                OnUpdateProperties();
            }
        }

        public IPropertyBase PeriodMeasure
        {
            get
            {
                return Input.Properties.PeriodMeasure;
            }
        }

        public IPropertyBase PriorityQueue
        {
            get
            {
                return Input.Properties.PriorityQueue;
            }
        }

        public uint MaskGroups
        {
            get
            {
                return Input.MaskGroups;
            }
            set
            {
                Input.MaskGroups = value;
                RaisePropertyChanged(() => MaskGroups);
                // SelectedMaskGroups is computed from MaskGroups, so it has to be announced here
                // as well or its text would stay stale.
                RaisePropertyChanged(() => SelectedMaskGroups);
                OnUpdateProperties();
            }
        }

        public string SelectedMaskGroups
        {
            get
            {
                // Builds a comma-separated list of the positions that are true in the array from
                // MasksCenters.ArrayToMaskGroups; for example, true at positions 0 and 2 gives "0,
                // 2".
                string result = string.Empty;
                bool[] array = MasksCenters.ArrayToMaskGroups(MaskGroups);
                for (int i = 0; i < array.Count(); i++)
                {
                    if (array.ElementAt(i))
                    {
                        result = (
                            string.IsNullOrEmpty(result) ? i.ToString() : string.Format(result + ", " + i.ToString()));
                    }
                }

                // Only the low byte of MaskGroups is tested: when it is zero, the resource text
                // for no selected centers is returned in place of the list.
                if ((byte)MaskGroups == 0)
                    return Strings.Properties.Resources.CentersDoesNotSelected;
                return result;
            }
        }

        public IPropertyBase TimeSwitching
        {
            get
            {
                return Input.Properties.TimeSwitching;
            }
        }

        public IPropertyBase TimeRetention
        {
            get
            {
                return Input.Properties.TimeRetention;
            }
        }

        public bool Inversion1
        {
            get
            {
                // Channel index 0 is read through the module indexer, and a missing channel reads
                // as false; Inversion2 to Inversion8 repeat this pattern for indexes 1 to 7.
                if (_input[0] != null)
                    return _input[0].Inversion;
                return false;
            }
            set
            {
                if (_input[0] != null)
                    _input[0].Inversion = value;
                // A write to a missing channel is dropped, but the change is still raised, so the
                // binding re-reads false.
                RaisePropertyChanged(() => Inversion1);
            }
        }
        public bool Inversion2
        {
            get
            {
                if (_input[1] != null)
                    return _input[1].Inversion;
                return false;
            }
            set
            {
                if (_input[1] != null)
                    _input[1].Inversion = value;
                RaisePropertyChanged(() => Inversion2);
            }
        }
        public bool Inversion3
        {
            get
            {
                if (_input[2] != null)
                    return _input[2].Inversion;
                return false;
            }
            set
            {
                if (_input[2] != null)
                    _input[2].Inversion = value;
                RaisePropertyChanged(() => Inversion3);
            }
        }
        public bool Inversion4
        {
            get
            {
                if (_input[3] != null)
                    return _input[3].Inversion;
                return false;
            }
            set
            {
                if (_input[3] != null)
                    _input[3].Inversion = value;
                RaisePropertyChanged(() => Inversion4);
            }
        }
        public bool Inversion5
        {
            get
            {
                if (_input[4] != null)
                    return _input[4].Inversion;
                return false;
            }
            set
            {
                if (_input[4] != null)
                    _input[4].Inversion = value;
                RaisePropertyChanged(() => Inversion5);
            }
        }
        public bool Inversion6
        {
            get
            {
                if (_input[5] != null)
                    return _input[5].Inversion;
                return false;
            }
            set
            {
                if (_input[5] != null)
                    _input[5].Inversion = value;
                RaisePropertyChanged(() => Inversion6);
            }
        }
        public bool Inversion7
        {
            get
            {
                if (_input[6] != null)
                    return _input[6].Inversion;
                return false;
            }
            set
            {
                if (_input[6] != null)
                    _input[6].Inversion = value;
                RaisePropertyChanged(() => Inversion7);
            }
        }
        public bool Inversion8
        {
            get
            {
                if (_input[7] != null)
                    return _input[7].Inversion;
                return false;
            }
            set
            {
                if (_input[7] != null)
                    _input[7].Inversion = value;
                RaisePropertyChanged(() => Inversion8);
            }
        }

        public override void UpdateColumn()
        {
            // A new eight-slot array is created on each call; slots for channels with no matching
            // center stay null.
            _periodMeasurePu = new IPropertyBase[8];
            _addressPu = Input.AddressArray();
            foreach (ChannelKP t in Input.Centers)
            {
                // NumberSection is cast to short before the range test below.
                short numberSection = (short)t.NumberSection;

                // A center is used only if its section lies within both KP.MaxChannels() and the
                // eight slots, and only when the input is a ModInputTS; for example, section 3
                // fills slot 3 while section 9 is skipped.
                if (numberSection >= 0 && numberSection < KP.MaxChannels() && numberSection < _periodMeasurePu.Count() && _input != null)
                    _periodMeasurePu[numberSection] = _input[numberSection] == null ? null : _input[numberSection].Properties.PeriodMeasure;
            }

            // Announces both arrays and every per-slot inversion, address and period column, so
            // the grid re-reads every channel after the rebuild.
            RaisePropertyChanged(() => PeriodMeasurePu);
            RaisePropertyChanged(() => AddressPu);

            RaisePropertyChanged(() => Inversion1);
            RaisePropertyChanged(() => Inversion2);
            RaisePropertyChanged(() => Inversion3);
            RaisePropertyChanged(() => Inversion4);
            RaisePropertyChanged(() => Inversion5);
            RaisePropertyChanged(() => Inversion6);
            RaisePropertyChanged(() => Inversion7);
            RaisePropertyChanged(() => Inversion8);

            RaisePropertyChanged(() => AddressPu0ValueUnit);
            RaisePropertyChanged(() => AddressPu1ValueUnit);
            RaisePropertyChanged(() => AddressPu2ValueUnit);
            RaisePropertyChanged(() => AddressPu3ValueUnit);
            RaisePropertyChanged(() => AddressPu4ValueUnit);
            RaisePropertyChanged(() => AddressPu5ValueUnit);
            RaisePropertyChanged(() => AddressPu6ValueUnit);
            RaisePropertyChanged(() => AddressPu7ValueUnit);

            RaisePropertyChanged(() => PeriodMeasurePu0ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu1ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu2ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu3ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu4ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu5ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu6ValueUnit);
            RaisePropertyChanged(() => PeriodMeasurePu7ValueUnit);
        }

        private void _input_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Fires for any model property change, whatever its name, and re-raises all eight
            // inversions and both mask properties before calling OnUpdateProperties.
            RaisePropertyChanged(() => Inversion1);
            RaisePropertyChanged(() => Inversion2);
            RaisePropertyChanged(() => Inversion3);
            RaisePropertyChanged(() => Inversion4);
            RaisePropertyChanged(() => Inversion5);
            RaisePropertyChanged(() => Inversion6);
            RaisePropertyChanged(() => Inversion7);
            RaisePropertyChanged(() => Inversion8);
            RaisePropertyChanged(() => MaskGroups);
            RaisePropertyChanged(() => SelectedMaskGroups);
            OnUpdateProperties();
        }
    }
}
