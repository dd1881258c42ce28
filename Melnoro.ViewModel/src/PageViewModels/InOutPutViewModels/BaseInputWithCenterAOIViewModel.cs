/*
 * Exposes, for an input/output unit with up to eight centers, per-center address and
 * period-measure values as flat bindable strings. The constructor keeps a typed reference to the
 * input when it is one of three InputOutputPU8 shapes. UpdateColumn uses whichever reference is
 * set to fill an eight-slot period array, reloads the address array, and then raises change
 * notifications for every derived property. The AddressPu and PeriodMeasurePu getters build both
 * arrays lazily through UpdateColumn. Each of the sixteen indexed string properties guards its
 * slot with BadAddressPu or BadPeriodMeasurePu: it reads as empty and ignores writes when the slot
 * can't be used.
 */
using System.Linq;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task.IU;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
using GalaSoft.MvvmLight;
using Melnoro.Model.KP.Channels;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels
{
    public abstract class BaseInputWithCenterAOIViewModel : BaseInputViewModel
    {
        /// <summary>
        /// Only a field whose type matches Input's runtime type is assigned in the constructor, and
        /// the rest stay null. UpdateColumn tests them in the order ied, tit, center.
        /// </summary>
        private readonly InputOutputPU8<IO_CenterIED> _input_ied;
        private readonly InputOutputPU8<CenterInputTIT> _input_tit;
        private readonly InputOutputPU8<IuCenterInput> _input_center;
        /// <summary>
        /// Адреса данных КП
        /// </summary>
        protected IPropertyBase[] _addressPu;

        /// <summary>
        /// Eight slots indexed by center section number. A slot stays null when no center maps to
        /// it or the typed input has no entry at that index.
        /// </summary>
        protected IPropertyBase[] _periodMeasurePu;
        public BaseInputWithCenterAOIViewModel(InputOutput input, CurrentMeteringsMainViewModel currentMeterings)
            : base(input, currentMeterings)
        {
            // When Input is some other InputOutput kind, all three fields stay null, and
            // UpdateColumn then leaves every period slot null.
            if (Input is InputOutputPU8<IO_CenterIED>)
                _input_ied = Input as InputOutputPU8<IO_CenterIED>;
            if (Input is InputOutputPU8<CenterInputTIT>)
                _input_tit = Input as InputOutputPU8<CenterInputTIT>;
            if (Input is InputOutputPU8<IuCenterInput>)
                _input_center = Input as InputOutputPU8<IuCenterInput>;
        }
        public IPropertyBase[] AddressPu
        {
            get
            {
                // The first read triggers UpdateColumn, which also rebuilds the period array. If
                // AddressArray returns null, every read calls UpdateColumn again.
                if (_addressPu == null) UpdateColumn();
                return _addressPu;
            }
        }

        public IPropertyBase[] PeriodMeasurePu
        {
            get
            {
                // Uses the same lazy build as AddressPu, so reading either property refreshes both
                // arrays together.
                if (_periodMeasurePu == null)
                    UpdateColumn();
                return _periodMeasurePu;
            }
        }

        public override void UpdateColumn()
        {
            // The field is assigned before the loop so that the PeriodMeasurePu getter, which the
            // loop uses for its writes, finds it non-null and does not re-enter UpdateColumn.
            // Building a fresh array also clears slots of centers that are no longer present.
            _periodMeasurePu = new IPropertyBase[8];
            _addressPu = Input.AddressArray();
            foreach (ChannelKP m in Input.Centers)
            {
                // NumberSection is cast to short before the range checks, so the index is taken
                // from the cast value.
                var num = (short)m.NumberSection;
                // A center is used only when its section is below both the controller's channel
                // limit and 8. For example, with MaxChannels 4, section 5 is skipped and slot 5
                // stays null even though the array has room for it.
                if (num >= 0 && num < ExtensionBaseInfo.MaxChannels(KP) && num < _periodMeasurePu.Count())
                {
                    // The else-if chain gives ied precedence over tit, and tit over center. A null
                    // entry at the section yields a null slot, which the guards later treat as
                    // bad.
                    if ((_input_ied != null) || (_input_tit != null) || (_input_center != null))
                    {
                        if (_input_ied != null)
                            PeriodMeasurePu[num] = (_input_ied[num] == null) ? null : _input_ied[num].Properties
                                .PeriodMeasure;
                        else if (_input_tit != null)
                            PeriodMeasurePu[num] = (_input_tit[num] == null) ? null : _input_tit[num].Properties
                                .PeriodMeasure;
                        else if (_input_center != null)
                            PeriodMeasurePu[num] = (_input_center[num] == null) ? null : _input_center[num].Properties
                                .PeriodMeasure;
                    }
                }
            }

            // Bindings read the derived indexed properties, not the arrays, so all of them must be
            // notified here. Without these calls the grid would keep showing the old values.
            RaisePropertyChanged(() => PeriodMeasurePu);
            RaisePropertyChanged(() => AddressPu);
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

        /// <summary>
        /// Returns true when the slot can't be used: the index is outside [0, MaxChannels), the
        /// array is not yet built, the array is too short, or the slot is null. It reads the field
        /// rather than the property, so it never triggers the lazy build. Until UpdateColumn has
        /// run, every slot counts as bad.
        /// </summary>
        public bool BadPeriodMeasurePu(int centerNum)
        {
            if ((centerNum < 0) || (centerNum >= ExtensionBaseInfo.MaxChannels(KP)))
                return true;
            if (_periodMeasurePu == null)
                return true;
            if (_periodMeasurePu.Length < centerNum + 1)
                return true;
            if (_periodMeasurePu[centerNum] == null)
                return true;
            return false;
        }

        public string PeriodMeasurePu0ValueUnit
        {
            get
            {
                // An unusable slot shows as an empty string instead of throwing.
                return BadPeriodMeasurePu(0) ? string.Empty : _periodMeasurePu[0].ValueUnit;
            }
            set
            {
                // A write to an unusable slot is dropped silently, and no notification is raised.
                if (BadPeriodMeasurePu(0))
                    return;
                // The text is handed to the slot's Value. The getter then shows the result through
                // ValueUnit, and only this one property is notified.
                _periodMeasurePu[0].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu0ValueUnit);
            }
        }

        public string PeriodMeasurePu1ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(1) ? string.Empty : _periodMeasurePu[1].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(1))
                    return;
                _periodMeasurePu[1].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu1ValueUnit);
            }
        }

        public string PeriodMeasurePu2ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(2) ? string.Empty : _periodMeasurePu[2].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(2))
                    return;
                _periodMeasurePu[2].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu2ValueUnit);
            }
        }

        public string PeriodMeasurePu3ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(3) ? string.Empty : _periodMeasurePu[3].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(3))
                    return;
                _periodMeasurePu[3].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu3ValueUnit);
            }
        }

        public string PeriodMeasurePu4ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(4) ? string.Empty : _periodMeasurePu[4].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(4))
                    return;
                _periodMeasurePu[4].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu4ValueUnit);
            }
        }

        public string PeriodMeasurePu5ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(5) ? string.Empty : _periodMeasurePu[5].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(5))
                    return;
                _periodMeasurePu[5].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu5ValueUnit);
            }
        }

        public string PeriodMeasurePu6ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(6) ? string.Empty : _periodMeasurePu[6].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(6))
                    return;
                _periodMeasurePu[6].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu6ValueUnit);
            }
        }

        public string PeriodMeasurePu7ValueUnit
        {
            get
            {
                return BadPeriodMeasurePu(7) ? string.Empty : _periodMeasurePu[7].ValueUnit;
            }
            set
            {
                if (BadPeriodMeasurePu(7))
                    return;
                _periodMeasurePu[7].Value = value;
                RaisePropertyChanged(() => PeriodMeasurePu7ValueUnit);
            }
        }

        /// <summary>
        /// Follows the same rules as BadPeriodMeasurePu but for the array from
        /// Input.AddressArray(). The index must also be below that array's length. Like its
        /// counterpart, it never builds the array.
        /// </summary>
        public bool BadAddressPu(int centerNum)
        {
            if ((centerNum < 0) || (centerNum >= ExtensionBaseInfo.MaxChannels(KP)) ||
                _addressPu == null || (centerNum >= _addressPu.Count()))
                return true;
            if (_addressPu == null)
                return true;
            if (_addressPu.Length < centerNum + 1)
                return true;
            if (_addressPu[centerNum] == null)
                return true;
            return false;
        }

        public string AddressPu0ValueUnit
        {
            get
            {
                // Address slots are filled only by UpdateColumn, usually through the lazy
                // AddressPu getter. Until then this reads as empty.
                return BadAddressPu(0) ? string.Empty : _addressPu[0].ValueUnit;
            }
            set
            {
                if (BadAddressPu(0))
                    return;
                _addressPu[0].Value = value;
                RaisePropertyChanged(() => AddressPu0ValueUnit);
            }
        }

        public string AddressPu1ValueUnit
        {
            get
            {
                return BadAddressPu(1) ? string.Empty : _addressPu[1].ValueUnit;
            }
            set
            {
                if (BadAddressPu(1))
                    return;
                _addressPu[1].Value = value;
                RaisePropertyChanged(() => AddressPu1ValueUnit);
            }
        }

        public string AddressPu2ValueUnit
        {
            get
            {
                return BadAddressPu(2) ? string.Empty : _addressPu[2].ValueUnit;
            }
            set
            {
                if (BadAddressPu(2))
                    return;
                _addressPu[2].Value = value;
                RaisePropertyChanged(() => AddressPu2ValueUnit);
            }
        }

        public string AddressPu3ValueUnit
        {
            get
            {
                return BadAddressPu(3) ? string.Empty : _addressPu[3].ValueUnit;
            }
            set
            {
                if (BadAddressPu(3))
                    return;
                _addressPu[3].Value = value;
                RaisePropertyChanged(() => AddressPu3ValueUnit);
            }
        }

        public string AddressPu4ValueUnit
        {
            get
            {
                return BadAddressPu(4) ? string.Empty : _addressPu[4].ValueUnit;
            }
            set
            {
                if (BadAddressPu(4))
                    return;
                _addressPu[4].Value = value;
                RaisePropertyChanged(() => AddressPu4ValueUnit);
            }
        }

        public string AddressPu5ValueUnit
        {
            get
            {
                return BadAddressPu(5) ? string.Empty : _addressPu[5].ValueUnit;
            }
            set
            {
                if (BadAddressPu(5))
                    return;
                _addressPu[5].Value = value;
                RaisePropertyChanged(() => AddressPu5ValueUnit);
            }
        }

        public string AddressPu6ValueUnit
        {
            get
            {
                return BadAddressPu(6) ? string.Empty : _addressPu[6].ValueUnit;
            }
            set
            {
                if (BadAddressPu(6))
                    return;
                _addressPu[6].Value = value;
                RaisePropertyChanged(() => AddressPu6ValueUnit);
            }
        }

        public string AddressPu7ValueUnit
        {
            get
            {
                return BadAddressPu(7) ? string.Empty : _addressPu[7].ValueUnit;
            }
            set
            {
                // As with the other address properties, index 7 is usable only when
                // MaxChannels(KP) exceeds 7 and the address array holds at least eight entries.
                if (BadAddressPu(7))
                    return;
                _addressPu[7].Value = value;
                RaisePropertyChanged(() => AddressPu7ValueUnit);
            }
        }
    }
}
