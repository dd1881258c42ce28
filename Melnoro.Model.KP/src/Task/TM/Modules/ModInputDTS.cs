/*
 * Describes an input of a center IED module that is bound to two sibling ModInputTS inputs of the
 * same parent, one picked by NumberInputOn and one by NumberInputOff. The constructor fills in
 * default pairing numbers and the identifier kind, and GetToi stamps the pin number into that
 * identifier on each call. Every setting lives in the underlying object's Properties, and most
 * setters write through and raise a change notification for bound views.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    public class ModInputDTS : InputOutputPU8<IO_CenterIED>
    {
        internal ModInputDTS([NotNull] ModuleBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // Defaults apply only to unset or non-positive numbers, so stored pairings are kept.
            // Input N pairs with sources 2N-1 (on) and 2N (off): for Number 3, Off becomes
            // (3-1)*2+2 = 6 and On becomes 5.
            if (NumberInputOff <= 0)
                NumberInputOff = (Number - 1)*2 + 2;

            if (NumberInputOn <= 0)
                NumberInputOn = (Number - 1)*2 + 1;
            Toi.Set(ObjId.EModule.CenterIED, ObjId.ETypePin.InputDTS);
        }

        public long PNumber
        {
            get
            {
                // Packs the device address (0 if unset) into the upper 32 bits and Number into the
                // lower bits: address 2 with Number 5 gives 2<<32 | 5 = 8589934597. Without a
                // device the result is just Number.
                return Device == null
                    ? Number
                    : (long)Device.DeviceAddressParameter.Get(0) << 32 | Number;
            }
        }

        public override string Name
        {
            // PrdataPinnum reads -1 when unset, so an input with no stored pin shows number 0.
            get { return "ДТС №" + (PrdataPinnum + 1).ToString(); }
        }

        public override bool Activity
        {
            get { return base.Activity; }
            set { base.Activity = value; }
        }

        public IEnumerable<ModInputTS> Source
        {
            get { return Parent.ChildrenOfType<ModInputTS>(); }
        }

        public int NumberInputOff
        {
            get { return Properties.NumberInputOff.Get(0); }
            set
            {
                Properties.NumberInputOff.Set(value);
                // The notification is named "SelectedInputOff" (and "SelectedInputOn" below), not
                // after this property, so views must listen for those names to refresh.
                RaisePropertyChanged("SelectedInputOff");
            }
        }

        public int NumberInputOn
        {
            get { return Properties.NumberInputOn.Get(0); }
            set
            {
                Properties.NumberInputOn.Set(value);
                RaisePropertyChanged("SelectedInputOn");
            }
        }

        public int PrdataPinnum
        {
            get { return Properties.UIDObject.Get(-1); }
            set { Properties.UIDObject.Set(value); }
        }

        public int PeriodMeasure
        {
            get { return Properties.PeriodMeasure.Get(0); }
            set
            {
                Properties.PeriodMeasure.Set(value);
                RaisePropertyChanged("PeriodMeasure");
            }
        }

        public PriorityQueueQnx PriorityQueue
        {
            get { return Properties.PriorityQueue.Get(default(PriorityQueueQnx)); }
            set
            {
                Properties.PriorityQueue.Set(value);
                RaisePropertyChanged("PriorityQueue");
            }
        }

        public ModInputTS SourceOff
        {
            // Null when no sibling has the stored number. The setter ignores null, so the pairing
            // cannot be cleared through this property.
            get { return Source.FirstOrDefault(i => i.Number == NumberInputOff); }
            set
            {
                if (value != null)
                    NumberInputOff = value.Number;
            }
        }

        public ModInputTS SourceOn
        {
            get { return Source.FirstOrDefault(i => i.Number == NumberInputOn); }
            set
            {
                if (value != null)
                    NumberInputOn = value.Number;
            }
        }

        public string TextTrue
        {
            get { return Object.GetTextTrue(); }
            set
            {
                Object.SetTextTrue(value);
                RaisePropertyChanged("TextTrue");
            }
        }

        public string TextFalse
        {
            get { return Object.GetTextFalse(); }
            set
            {
                Object.SetTextFalse(value);
                RaisePropertyChanged("TextFalse");
            }
        }

        public override ObjId.TOI GetToi()
        {
            // Toi is a single stored instance changed in place, so it carries the PrdataPinnum
            // read at the most recent call.
            Toi.SetPinnum(PrdataPinnum);
            return Toi;
        }
    }
}
