/*
 * Presents one IU analog input to a data-bound view: main and extended addresses, type, polling
 * and measuring periods, the measure unit, a single ApertVal and, for up to eight centres, four
 * thresholds and an ApertVal each. The per-centre properties sit in five eight-slot arrays.
 * UpdateColumn fills them from Input.Centers, and the array getters call it on first read. Every
 * bindable per-centre member checks its slot first, so an empty, out-of-range or unassigned slot
 * reads as an empty string or the localized "absent" text and ignores writes. Changes on ApertVal
 * properties become property-change notifications, and changes on the parent meter's KI and KU
 * numerators and denominators trigger the base class's RefreshThresholds. Dispose detaches every
 * handler hooked here.
 */
using System;
using Melnoro.CfgFiles.Common;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Controllers.Extensions;
using Melnoro.Model.KP.Task;
using Melnoro.Model.KP.Task.IU;
using Grid;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.InOutPutViewModels.Controllers.IuInputs
{
    /// <summary>
    /// Builds on BaseInputWithCenterAOIThresholdsViewModel, whose UpdateColumn, RefreshThresholds,
    /// OnUpdateProperties and Dispose it extends or calls. Per-centre members are indexed 0 to 7,
    /// which matches both the eight-element arrays and the range check at the top of every Bad...
    /// and ...By helper.
    /// </summary>
    public sealed class IuAnalogInputViewModel : BaseInputWithCenterAOIThresholdsViewModel
    {
        /// <summary>
        /// Typed view of the base Input. It gives access to the addresses, the PeriodDelivery
        /// source, the typed ApertVal number and the indexer that returns each section's
        /// sub-object.
        /// </summary>
        private readonly IuAnalogInput _input;

        public IuAnalogInputViewModel(InputOutput input, 
                                      CurrentMeterings.CurrentMeteringsMainViewModel currentMeterings,
                                      Calculator calculator) : base(input, currentMeterings)
        {
            // The as-cast yields null rather than throwing when Input is not an IuAnalogInput.
            // UpdateColumn checks for that and then fills no slot at all.
            _input = Input as IuAnalogInput;
            // May be null; CalculatedCoefficient calls it through the null-conditional operator,
            // so a missing calculator just gives no coefficient.
            _calculator = calculator;

            // Only the single ApertVal is hooked here. The per-centre ApertVal properties are
            // hooked later by SubscribePU, because they are only known once UpdateColumn has built
            // the arrays.
            if (ApertVal != null)
                ApertVal.Changed += ApertVal_Changed;

            // ParentMeter is null when the input's parent is not a Meter. In that case no
            // coefficient handlers are attached here, and Dispose makes the same check before
            // detaching.
            if (ParentMeter != null)
            {
                // All four coefficient parts share one handler, so editing any numerator or
                // denominator makes the base class run RefreshThresholds.
                ParentMeter.Properties.KI_Numerator.Changed += ThresholdCoefficient_Changed;
                ParentMeter.Properties.KI_Denominator.Changed += ThresholdCoefficient_Changed;
                ParentMeter.Properties.KU_Numerator.Changed += ThresholdCoefficient_Changed;
                ParentMeter.Properties.KU_Denominator.Changed += ThresholdCoefficient_Changed;
            }
        }

        /// <summary>
        /// Unsubscribes the handlers hooked in the constructor, using the same null checks,
        /// so a missing ApertVal or parent meter is skipped in both places, and the per-centre
        /// deadband handlers hooked by UpdateColumn.
        /// </summary>
        public override void Dispose()
        {
            // Base cleanup runs first. The per-centre handlers are then removed while _apertValPu
            // still holds the very properties they were attached to.
            base.Dispose();

            // Returns at once when _apertValPu is null or empty, which is the case when neither a
            // getter nor UpdateColumn ever built it.
            UnsubscribePU();

            if (ApertVal != null)
                ApertVal.Changed -= ApertVal_Changed;

            if (ParentMeter != null)
            {
                ParentMeter.Properties.KI_Numerator.Changed -= ThresholdCoefficient_Changed;
                ParentMeter.Properties.KI_Denominator.Changed -= ThresholdCoefficient_Changed;
                ParentMeter.Properties.KU_Numerator.Changed -= ThresholdCoefficient_Changed;
                ParentMeter.Properties.KU_Denominator.Changed -= ThresholdCoefficient_Changed;
            }
        }

        /// <summary>
        /// Both accessors delegate to the input's AdrMain and SetAdrMain. No change notification is
        /// raised here, so the view only sees the new text when it re-reads the property.
        /// </summary>
        public string AddressMain
        {
            get
            {
                return _input.AdrMain();
            }
            set
            {
                _input.SetAdrMain(value);
            }
        }

        /// <summary>
        /// Same delegation as AddressMain, using the extended-address pair AdrExtended and
        /// SetAdrExtended.
        /// </summary>
        public string AddressExtended
        {
            get
            {
                return _input.AdrExtended();
            }
            set
            {
                _input.SetAdrExtended(value);
            }
        }

        /// <summary>
        /// Returns the raw property object so the view can bind to its value and description
        /// directly. TypeValue, PeriodPolling and ApertVal below work the same way.
        /// </summary>
        public IPropertyBase AdrHiadr
        {
            get
            {
                return Input.Properties.AdrHiadr;
            }
        }

        public IPropertyBase TypeValue
        {
            get
            {
                return Input.Properties.TypeParameter;
            }
        }

        /// <summary>
        /// Unlike its neighbours, this comes from the typed input's PeriodDelivery source property
        /// rather than from Input.Properties.
        /// </summary>
        public IPropertyBase PeriodMeasure
        {
            get
            {
                return _input.PeriodDelivery.SourceProperty;
            }
        }

        public IPropertyBase PeriodPolling 
        {
            get
            {
                return Input.Properties.PeriodPolling;
            }
        }

        public IPropertyBase ApertVal
        {
            get
            {
                return Input.Properties.ApertVal;
            }
        }

        public string ApertValText
        {
            get
            {
                // A missing or unassigned ApertVal shows the localized Resources.IsAbsent string
                // instead of a number. The number itself is read from the typed _input.ApertVal,
                // while this check goes through the property object.
                if (!UseApertVal)
                    return Resources.IsAbsent;
                // "0.########" prints at least one integer digit and at most eight decimals,
                // dropping trailing zeros. For example, 2 gives "2" and 0.25 gives "0.25".
                return _input.ApertVal.ToString("0.########");
            }
            set
            {
                float val;
                // float.TryParse uses the current culture. Text that fails to parse, including an
                // empty box, is written as null.
                if (float.TryParse(value, out val))
                    ApertVal.Set(val);
                else
                    ApertVal.Set(null);
                // Raised here as well as by ApertVal_Changed, so the box shows the reformatted
                // value. For example, typing 1.50 in a culture with a period separator reads back
                // as 1.5.
                RaisePropertyChanged(() => ApertValText);
            }
        } 

        public bool UseApertVal
        {
            // True only when the property exists and holds an assigned value. A failed parse in
            // ApertValText therefore shows up here through whatever Set(null) does to Assigned.
            get { return ApertVal != null && ApertVal.Assigned; }
            // Turning it on writes 0.0 as the starting value, and turning it off writes null. This
            // setter raises nothing itself; the ApertVal Changed handler refreshes ApertValText.
            set
            {
                if(value)
                    ApertVal.Set(0.0);
                else
                    ApertVal.Set(null);
            }
        } 

        public string MeasureUnit
        {
            get
            {
                // When the input has no MeasureUnit property, the getter gives an empty string and
                // the setter ignores writes.
                IPropertyBase property = Input.Properties.MeasureUnit;
                if (property == null)
                    return String.Empty;

                // The property's ValueDescription, not its raw value, is what the view shows.
                return property.ValueDescription;
            }
            set
            {
                if (Input.Properties.MeasureUnit == null)
                    return;

                Input.Properties.MeasureUnit.Set(value);
                RaisePropertyChanged(() => MeasureUnit);
                // After notifying its own change, the setter calls the base class's
                // OnUpdateProperties.
                OnUpdateProperties();
            }
        }

        /// <summary>
        /// Lazy build: while this array is still null, the first read runs UpdateColumn. That call
        /// fills all five arrays at once, so the other four getters then skip the rebuild.
        /// </summary>
        public IPropertyBase[] Threshold1Pu
        {
            get
            {
                if (_threshold1Pu == null)
                    UpdateColumn();
                return _threshold1Pu;
            }
        }

        public IPropertyBase[] Threshold2Pu
        {
            get
            {
                if (_threshold2Pu == null)
                    UpdateColumn();
                return _threshold2Pu;
            }
        }

        public IPropertyBase[] Threshold3Pu
        {
            get
            {
                if (_threshold3Pu == null)
                    UpdateColumn();
                return _threshold3Pu;
            }
        }

        public IPropertyBase[] Threshold4Pu
        {
            get
            {
                if (_threshold4Pu == null)
                    UpdateColumn();
                return _threshold4Pu;
            }
        }

        public IPropertyBase[] ApertValPu
        {
            get
            {
                if (_apertValPu == null)
                    UpdateColumn();
                return _apertValPu;
            }
        }

        private void SubscribePU()
        {
            // Nothing to hook when the array has not been built or is empty.
            if (_apertValPu.IsNullOrEmpty())
                return;
            // Null slots are skipped. They belong to sections absent from Input.Centers or to
            // sections whose indexer returned null.
            foreach (var apertVal in _apertValPu)
                if(apertVal!=null)
                    apertVal.Changed += ApertValPU_Changed;
        }

        /// <summary>
        /// Must run against the same array instance that SubscribePU used. For that reason
        /// UpdateColumn calls it before replacing _apertValPu; otherwise the old properties would
        /// keep calling ApertValPU_Changed on this object.
        /// </summary>
        private void UnsubscribePU()
        {
            if (_apertValPu.IsNullOrEmpty())
                return;
            foreach (var apertVal in _apertValPu)
                if (apertVal != null)
                    apertVal.Changed -= ApertValPU_Changed;
        }

        public override void UpdateColumn()
        {
            // The base update runs first, before the per-centre arrays are rebuilt.
            base.UpdateColumn();

            // Handlers are detached from the old slots while the old array is still reachable.
            UnsubscribePU();

            // New arrays on every call, so sections removed since the last call end up as null
            // slots instead of stale properties. All five arrays have eight slots, which is the
            // range every per-centre accessor checks.
            _threshold1Pu = new IPropertyBase[8];
            _threshold2Pu = new IPropertyBase[8];
            _threshold3Pu = new IPropertyBase[8];
            _threshold4Pu = new IPropertyBase[8];
            _apertValPu = new IPropertyBase[8];

            // Example: centres with NumberSection 0 and 3 fill slot 0 and slot 3 of all five
            // arrays. Slots 1, 2 and 4 to 7 stay null and read as empty. A repeated section writes
            // the same properties into the same slot again.
            foreach (var center in Input.Centers)
            {
                var numberSection = (short)center.NumberSection;
                // Sections below zero or at or above KP.MaxChannels() are skipped. When the
                // as-cast left _input null, every centre is skipped.
                if (numberSection < 0 || numberSection >= KP.MaxChannels() || _input == null)
                    continue;
                // The indexer gives that section's sub-object. When it is null the slot stays
                // null; otherwise the slot holds the sub-object's own Threshold1 property.
                _threshold1Pu[numberSection] = _input[numberSection] == null ? null : _input[numberSection].Properties.Threshold1;
                _threshold2Pu[numberSection] = _input[numberSection] == null ? null : _input[numberSection].Properties.Threshold2;
                _threshold3Pu[numberSection] = _input[numberSection] == null ? null : _input[numberSection].Properties.Threshold3;
                _threshold4Pu[numberSection] = _input[numberSection] == null ? null : _input[numberSection].Properties.Threshold4;
                _apertValPu[numberSection] = _input[numberSection] == null ? null : _input[numberSection].Properties.ApertVal;
            }    

            // Subscribing only after every slot is filled hooks each non-null ApertVal exactly
            // once for this array.
            SubscribePU();   

            // Tells the view that all five array properties now refer to new arrays.
            // RefreshApertValPU then re-announces the sixteen per-centre flag and text members
            // that read from _apertValPu.
            RaisePropertyChanged(() => Threshold1Pu);
            RaisePropertyChanged(() => Threshold2Pu);
            RaisePropertyChanged(() => Threshold3Pu);
            RaisePropertyChanged(() => Threshold4Pu);
            RaisePropertyChanged(() => ApertValPu);

            RefreshApertValPU();
        }

        public bool BadThreshold1Pu(int centerNum)
        {
            // Indexes outside 0 to 7 always count as bad.
            if (centerNum > 7 || centerNum < 0)
                return true;
            // True when the slot cannot be shown or edited: the array is not built, the slot is
            // null, or the property is unassigned. Example: if centre 3 was not in Input.Centers,
            // slot 3 is null, so the result is true.
            return _threshold1Pu == null || _threshold1Pu.Length < centerNum + 1 || _threshold1Pu[centerNum] == null || !_threshold1Pu[centerNum].Assigned;
        }

        /// <summary>
        /// Reads slot 0's ValueUnit text, or an empty string when the slot is bad. Writes assign
        /// the string to Value and are dropped while the slot is bad, so this text can only change
        /// a threshold that is already assigned. It raises no change itself.
        /// </summary>
        public string Threshold1Pu0ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(0))
                    return _threshold1Pu[0].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(0))
                    return;
                _threshold1Pu[0].Value = value;
            }
        }

        /// <summary>
        /// Same pattern as Threshold1Pu0ValueUnit, for slot 1 of the first threshold array.
        /// </summary>
        public string Threshold1Pu1ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(1))
                    return _threshold1Pu[1].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(1))
                    return;
                _threshold1Pu[1].Value = value;
            }
        }

        public string Threshold1Pu2ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(2))
                    return _threshold1Pu[2].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(2))
                    return;
                _threshold1Pu[2].Value = value;
            }
        }

        public string Threshold1Pu3ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(3))
                    return _threshold1Pu[3].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(3))
                    return;
                _threshold1Pu[3].Value = value;
            }
        }

        public string Threshold1Pu4ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(4))
                    return _threshold1Pu[4].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(4))
                    return;
                _threshold1Pu[4].Value = value;
            }
        }

        public string Threshold1Pu5ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(5))
                    return _threshold1Pu[5].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(5))
                    return;
                _threshold1Pu[5].Value = value;
            }
        }

        public string Threshold1Pu6ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(6))
                    return _threshold1Pu[6].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(6))
                    return;
                _threshold1Pu[6].Value = value;
            }
        }

        /// <summary>
        /// Slot 7 is the last valid index; BadThreshold1Pu rejects anything above it.
        /// </summary>
        public string Threshold1Pu7ValueUnit
        {
            get
            {
                if (!BadThreshold1Pu(7))
                    return _threshold1Pu[7].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold1Pu(7))
                    return;
                _threshold1Pu[7].Value = value;
            }
        }

        /// <summary>
        /// Same rules as BadThreshold1Pu, applied to the second threshold array.
        /// </summary>
        public bool BadThreshold2Pu(int centerNum)
        {
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _threshold2Pu == null || _threshold2Pu.Length < centerNum + 1 || _threshold2Pu[centerNum] == null || !_threshold2Pu[centerNum].Assigned;
        }

        /// <summary>
        /// Slot 0 of the second threshold array. Empty slots read as an empty string and ignore
        /// writes, as in the first group.
        /// </summary>
        public string Threshold2Pu0ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(0))
                    return _threshold2Pu[0].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(0))
                    return;
                _threshold2Pu[0].Value = value;
            }
        }

        public string Threshold2Pu1ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(1))
                    return _threshold2Pu[1].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(1))
                    return;
                _threshold2Pu[1].Value = value;
            }
        }

        public string Threshold2Pu2ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(2))
                    return _threshold2Pu[2].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(2))
                    return;
                _threshold2Pu[2].Value = value;
            }
        }

        public string Threshold2Pu3ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(3))
                    return _threshold2Pu[3].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(3))
                    return;
                _threshold2Pu[3].Value = value;
            }
        }

        public string Threshold2Pu4ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(4))
                    return _threshold2Pu[4].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(4))
                    return;
                _threshold2Pu[4].Value = value;
            }
        }

        public string Threshold2Pu5ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(5))
                    return _threshold2Pu[5].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(5))
                    return;
                _threshold2Pu[5].Value = value;
            }
        }

        public string Threshold2Pu6ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(6))
                    return _threshold2Pu[6].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(6))
                    return;
                _threshold2Pu[6].Value = value;
            }
        }

        public string Threshold2Pu7ValueUnit
        {
            get
            {
                if (!BadThreshold2Pu(7))
                    return _threshold2Pu[7].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold2Pu(7))
                    return;
                _threshold2Pu[7].Value = value;
            }
        }

        /// <summary>
        /// Same rules as BadThreshold1Pu, applied to the third threshold array.
        /// </summary>
        public bool BadThreshold3Pu(int centerNum)
        {
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _threshold3Pu == null || _threshold3Pu.Length < centerNum + 1 || _threshold3Pu[centerNum] == null || !_threshold3Pu[centerNum].Assigned;
        }

        /// <summary>
        /// Slot 0 of the third threshold array, following the same guarded read and write.
        /// </summary>
        public string Threshold3Pu0ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(0))
                    return _threshold3Pu[0].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(0))
                    return;
                _threshold3Pu[0].Value = value;
            }
        }

        public string Threshold3Pu1ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(1))
                    return _threshold3Pu[1].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(1))
                    return;
                _threshold3Pu[1].Value = value;
            }
        }

        public string Threshold3Pu2ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(2))
                    return _threshold3Pu[2].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(2))
                    return;
                _threshold3Pu[2].Value = value;
            }
        }

        public string Threshold3Pu3ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(3))
                    return _threshold3Pu[3].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(3))
                    return;
                _threshold3Pu[3].Value = value;
            }
        }

        public string Threshold3Pu4ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(4))
                    return _threshold3Pu[4].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(4))
                    return;
                _threshold3Pu[4].Value = value;
            }
        }

        public string Threshold3Pu5ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(5))
                    return _threshold3Pu[5].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(5))
                    return;
                _threshold3Pu[5].Value = value;
            }
        }

        public string Threshold3Pu6ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(6))
                    return _threshold3Pu[6].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(6))
                    return;
                _threshold3Pu[6].Value = value;
            }
        }

        public string Threshold3Pu7ValueUnit
        {
            get
            {
                if (!BadThreshold3Pu(7))
                    return _threshold3Pu[7].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold3Pu(7))
                    return;
                _threshold3Pu[7].Value = value;
            }
        }

        /// <summary>
        /// Same rules as BadThreshold1Pu, applied to the fourth threshold array.
        /// </summary>
        public bool BadThreshold4Pu(int centerNum)
        {
            if (centerNum > 7 || centerNum < 0)
                return true;
            return _threshold4Pu == null || _threshold4Pu.Length < centerNum + 1 || _threshold4Pu[centerNum] == null || !_threshold4Pu[centerNum].Assigned;
        }

        /// <summary>
        /// Slot 0 of the fourth threshold array, following the same guarded read and write.
        /// </summary>
        public string Threshold4Pu0ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(0))
                    return _threshold4Pu[0].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(0))
                    return;
                _threshold4Pu[0].Value = value;
            }
        }

        public string Threshold4Pu1ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(1))
                    return _threshold4Pu[1].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(1))
                    return;
                _threshold4Pu[1].Value = value;
            }
        }

        public string Threshold4Pu2ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(2))
                    return _threshold4Pu[2].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(2))
                    return;
                _threshold4Pu[2].Value = value;
            }
        }

        public string Threshold4Pu3ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(3))
                    return _threshold4Pu[3].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(3))
                    return;
                _threshold4Pu[3].Value = value;
            }
        }

        public string Threshold4Pu4ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(4))
                    return _threshold4Pu[4].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(4))
                    return;
                _threshold4Pu[4].Value = value;
            }
        }

        public string Threshold4Pu5ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(5))
                    return _threshold4Pu[5].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(5))
                    return;
                _threshold4Pu[5].Value = value;
            }
        }

        public string Threshold4Pu6ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(6))
                    return _threshold4Pu[6].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(6))
                    return;
                _threshold4Pu[6].Value = value;
            }
        }

        public string Threshold4Pu7ValueUnit
        {
            get
            {
                if (!BadThreshold4Pu(7))
                    return _threshold4Pu[7].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadThreshold4Pu(7))
                    return;
                _threshold4Pu[7].Value = value;
            }
        }
 
        /// <summary>
        /// Has three outcomes: an empty string for an out-of-range index or a section with no slot;
        /// Resources.IsAbsent for an existing slot whose value is unassigned; and the slot's
        /// ValueUnit otherwise. This lets the view tell a missing centre apart from an ApertVal
        /// that is switched off.
        /// </summary>
        private string ApertValTextPuBy(int centerNum)
        {
            if (centerNum > 7 || centerNum < 0)
                return String.Empty;
            if (!UsedApertValPuBy(centerNum))
            {
                // This indexes _apertValPu directly, so it relies on UpdateColumn having built the
                // array before the view reads these texts.
                if (_apertValPu[centerNum] == null)
                    return String.Empty;
                return Resources.IsAbsent;
            }
            return _apertValPu[centerNum].ValueUnit;
        }

        /// <summary>
        /// Uses Int32.TryParse, so only whole numbers are kept. For example, "5" sets 5, while
        /// "2.5" or an empty box fails to parse and sets null. The single ApertValText setter
        /// parses a float instead.
        /// </summary>
        private void SetApertValTextPuBy(int centerNum, string text)
        {
            if (centerNum > 7 || centerNum < 0)
                return;
            int val;
            // With no slot for this section there is nothing to write, so invalid text is ignored
            // as well.
            if (_apertValPu[centerNum] == null)
                return;
            if (Int32.TryParse(text, out val))
                _apertValPu[centerNum].Set(val);
            else
                _apertValPu[centerNum].Set(null);
        }

        /// <summary>
        /// The setter raises its own name after the write. If the slot then fires Changed,
        /// ApertValPU_Changed also refreshes all sixteen per-centre flags and texts.
        /// </summary>
        public string ApertValPu0Text
        { 
            get
            {
                return ApertValTextPuBy(0);
            }
            set
            {
                SetApertValTextPuBy(0, value);
                RaisePropertyChanged(() => ApertValPu0Text);
            }
        }

        /// <summary>
        /// Same as ApertValPu0Text for slot 1; each of the eight Text members differs only in the
        /// index passed.
        /// </summary>
        public string ApertValPu1Text
        { 
            get
            {
                return ApertValTextPuBy(1);
            }
            set
            {
                SetApertValTextPuBy(1, value);
                RaisePropertyChanged(() => ApertValPu1Text);
            }
        }

        public string ApertValPu2Text
        { 
            get
            {
                return ApertValTextPuBy(2);
            }
            set
            {
                SetApertValTextPuBy(2, value);
                RaisePropertyChanged(() => ApertValPu2Text);
            }
        }

        public string ApertValPu3Text
        { 
            get
            {
                return ApertValTextPuBy(3);
            }
            set
            {
                SetApertValTextPuBy(3, value);
                RaisePropertyChanged(() => ApertValPu3Text);
            }
        }

        public string ApertValPu4Text
        { 
            get
            {
                return ApertValTextPuBy(4);
            }
            set
            {
                SetApertValTextPuBy(4, value);
                RaisePropertyChanged(() => ApertValPu4Text);
            }
        }

        public string ApertValPu5Text
        { 
            get
            {
                return ApertValTextPuBy(5);
            }
            set
            {
                SetApertValTextPuBy(5, value);
                RaisePropertyChanged(() => ApertValPu5Text);
            }
        }

        public string ApertValPu6Text
        { 
            get
            {
                return ApertValTextPuBy(6);
            }
            set
            {
                SetApertValTextPuBy(6, value);
                RaisePropertyChanged(() => ApertValPu6Text);
            }
        }

        public string ApertValPu7Text
        { 
            get
            {
                return ApertValTextPuBy(7);
            }
            set
            {
                SetApertValTextPuBy(7, value);
                RaisePropertyChanged(() => ApertValPu7Text);
            }
        }

        /// <summary>
        /// Returns false outside 0 to 7. Otherwise the slot must be non-null and assigned. Unlike
        /// BadApertValPu, it does not check whether the array exists.
        /// </summary>
        private bool UsedApertValPuBy(int centerNum) 
        {
            if (centerNum > 7 || centerNum < 0)
                return false;
            return _apertValPu[centerNum] != null && _apertValPu[centerNum].Assigned;
        } 

        /// <summary>
        /// Turning it on writes 0.0 as the starting value and turning it off writes null, as
        /// UseApertVal does for the single value. The slot is used without a null check, so only
        /// sections that UpdateColumn filled should be toggled.
        /// </summary>
        private void SetUseApertValBy(int centerNum, bool value)
        {
            if (centerNum > 7 || centerNum < 0)
                return;
            if (value)
                _apertValPu[centerNum].Set(0.0);
            else
               _apertValPu[centerNum].Set(null);
        }

        /// <summary>
        /// Reads through UsedApertValPuBy, and the setter raises its own name. The matching
        /// ApertValPu0Text is re-announced when the slot's Changed event reaches RefreshApertValPU.
        /// </summary>
        public bool UseApertValPu0
        {
            get 
            {
                return UsedApertValPuBy(0);
            }
            set
            {
                SetUseApertValBy(0, value);
                RaisePropertyChanged(() => UseApertValPu0);
            }
        }

        public bool UseApertValPu1
        {
            get 
            {
                return UsedApertValPuBy(1);
            }
            set
            {
                SetUseApertValBy(1, value);
                RaisePropertyChanged(() => UseApertValPu1);
            }
        }

        public bool UseApertValPu2
        {
            get 
            {
                return UsedApertValPuBy(2);
            }
            set
            {
                SetUseApertValBy(2, value);
                RaisePropertyChanged(() => UseApertValPu2);
            }
        }

        public bool UseApertValPu3
        {
            get 
            {
                return UsedApertValPuBy(3);
            }
            set
            {
                SetUseApertValBy(3, value);
                RaisePropertyChanged(() => UseApertValPu3);
            }
        }

        public bool UseApertValPu4
        {
            get 
            {
                return UsedApertValPuBy(4);
            }
            set
            {
                SetUseApertValBy(4, value);
                RaisePropertyChanged(() => UseApertValPu4);
            }
        }

        public bool UseApertValPu5
        {
            get 
            {
                return UsedApertValPuBy(5);
            }
            set
            {
                SetUseApertValBy(5, value);
                RaisePropertyChanged(() => UseApertValPu5);
            }
        }

        public bool UseApertValPu6
        {
            get 
            {
                return UsedApertValPuBy(6);
            }
            set
            {
                SetUseApertValBy(6, value);
                RaisePropertyChanged(() => UseApertValPu6);
            }
        }

        /// <summary>
        /// Slot 7 is the highest index accepted by both UsedApertValPuBy and SetUseApertValBy.
        /// </summary>
        public bool UseApertValPu7
        {
            get 
            {
                return UsedApertValPuBy(7);
            }
            set
            {
                SetUseApertValBy(7, value);
                RaisePropertyChanged(() => UseApertValPu7);
            }
        }

        public bool BadApertValPu(int centerNum)
        {
            // Indexes outside 0 to 7 always count as bad.
            if (centerNum > 7 || centerNum < 0)
                return true;
            // Applies the same rules as BadThreshold1Pu to _apertValPu. Unlike UsedApertValPuBy,
            // it also covers an unbuilt or short array.
            return _apertValPu == null || _apertValPu.Length < centerNum + 1 || _apertValPu[centerNum] == null || !_apertValPu[centerNum].Assigned;
        }

        /// <summary>
        /// Assigns the raw string to Value, and only when the slot is already assigned. By
        /// contrast, ApertValPu0Text parses an integer and can unassign the value by writing null.
        /// </summary>
        public string ApertValPu0ValueUnit
        {
            get
            {
                if (!BadApertValPu(0))
                    return _apertValPu[0].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(0))
                    return;
                _apertValPu[0].Value = value;
            }
        }

        /// <summary>
        /// Same guarded read and write as ApertValPu0ValueUnit, for slot 1.
        /// </summary>
        public string ApertValPu1ValueUnit
        {
            get
            {
                if (!BadApertValPu(1))
                    return _apertValPu[1].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(1))
                    return;
                _apertValPu[1].Value = value;
            }
        }

        public string ApertValPu2ValueUnit
        {
            get
            {
                if (!BadApertValPu(2))
                    return _apertValPu[2].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(2))
                    return;
                _apertValPu[2].Value = value;
            }
        }

        public string ApertValPu3ValueUnit
        {
            get
            {
                if (!BadApertValPu(3))
                    return _apertValPu[3].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(3))
                    return;
                _apertValPu[3].Value = value;
            }
        }

        public string ApertValPu4ValueUnit
        {
            get
            {
                if (!BadApertValPu(4))
                    return _apertValPu[4].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(4))
                    return;
                _apertValPu[4].Value = value;
            }
        }

        public string ApertValPu5ValueUnit
        {
            get
            {
                if (!BadApertValPu(5))
                    return _apertValPu[5].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(5))
                    return;
                _apertValPu[5].Value = value;
            }
        }

        public string ApertValPu6ValueUnit
        {
            get
            {
                if (!BadApertValPu(6))
                    return _apertValPu[6].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(6))
                    return;
                _apertValPu[6].Value = value;
            }
        }

        public string ApertValPu7ValueUnit
        {
            get
            {
                if (!BadApertValPu(7))
                    return _apertValPu[7].ValueUnit;
                return String.Empty;
            }
            set
            {
                if (BadApertValPu(7))
                    return;
                _apertValPu[7].Value = value;
            }
        }

        private Meter ParentMeter
        {
            get
            {
                // Re-read from _input.Parent on every access and null when the parent is not a
                // Meter. The constructor and Dispose each evaluate it, and both hook or unhook the
                // coefficient handlers only on a non-null result.
                var modules = _input.Parent as Meter;
                return modules == null ? null : modules; 
            }
        }

        protected override double? CalculatedCoefficient()
        {
            // The calculator works out the coefficient for this input. A null calculator makes the
            // whole expression null.
            double? coefficient = _calculator?.CalcCoefficient(_input);
            // A coefficient without a value is passed on as null, so the base class receives
            // either a number or nothing.
            if (!coefficient.HasValue || !coefficient.HasValue)
                return null;
            return coefficient;
        }

        /// <summary>
        /// Re-announces all eight Use flags and all eight texts, because ApertValPU_Changed ignores
        /// the sender and so cannot tell which centre changed.
        /// </summary>
        private void RefreshApertValPU()
        {
            RaisePropertyChanged(() => UseApertValPu0);
            RaisePropertyChanged(() => UseApertValPu1);
            RaisePropertyChanged(() => UseApertValPu2);
            RaisePropertyChanged(() => UseApertValPu3);
            RaisePropertyChanged(() => UseApertValPu4);
            RaisePropertyChanged(() => UseApertValPu5);
            RaisePropertyChanged(() => UseApertValPu6);
            RaisePropertyChanged(() => UseApertValPu7);
            RaisePropertyChanged(() => ApertValPu0Text);
            RaisePropertyChanged(() => ApertValPu1Text);
            RaisePropertyChanged(() => ApertValPu2Text);
            RaisePropertyChanged(() => ApertValPu3Text);
            RaisePropertyChanged(() => ApertValPu4Text);
            RaisePropertyChanged(() => ApertValPu5Text);
            RaisePropertyChanged(() => ApertValPu6Text);
            RaisePropertyChanged(() => ApertValPu7Text);
        }

        /// <summary>
        /// Hooked by SubscribePU on every non-null per-centre ApertVal and removed by
        /// UnsubscribePU.
        /// </summary>
        private void ApertValPU_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshApertValPU();
        }

        /// <summary>
        /// Handles only the single ApertVal and refreshes just its text; UseApertVal is not
        /// re-announced here.
        /// </summary>
        private void ApertVal_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RaisePropertyChanged(() => ApertValText);
        }

        /// <summary>
        /// Shared by the four parent-meter coefficient parts hooked in the constructor.
        /// </summary>
        private void ThresholdCoefficient_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            RefreshThresholds();
        }

        /// <summary>
        /// Set once in the constructor and may be null; read only by CalculatedCoefficient.
        /// </summary>
        private readonly Calculator _calculator;

        /// <summary>
        /// Each array is null until the first UpdateColumn call, then holds eight slots indexed by
        /// centre section, with null for sections that have no property.
        /// </summary>
        private IPropertyBase[] _threshold1Pu;
        private IPropertyBase[] _threshold2Pu;
        private IPropertyBase[] _threshold3Pu;
        private IPropertyBase[] _threshold4Pu;
        private IPropertyBase[] _apertValPu;

    }
}
