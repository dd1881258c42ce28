/*
 * Single status input of a module. The constructor sets up the TOI for the InputTS pin type, and
 * each setting is kept in the input's stored properties, with a change notification on most
 * writes. DTS links this input to a double status input of the same parent by checking whether
 * that pair resolves its on or off half to this very object. GetToi writes the device number into
 * the shared Toi before handing it out, so a device must be attached. IsEqual accepts the
 * interface type but only compares InputOutput instances.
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
    /// <summary>
    /// Single status input. It may serve as the on or off half of a double status input on the same
    /// module.
    /// </summary>
    public class ModInputTS : InputOutputPU8<IO_CenterIED>, IModInputTSBase
    {
        internal ModInputTS([NotNull] ModuleBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            // Only the pin type is given here; the device number is filled in later by GetToi on
            // each call.
            SetToiInputZeroNumber(ObjId.ETypePin.InputTS);
        }

        public ModInputDTS DTS
        {
            // The pair's SourceOff and SourceOn look their inputs up by Number on every access, so
            // changing this input's Number breaks the link until the pair's stored numbers change
            // too. Each call scans every double input of the parent.
            get
            {
                // Only active double inputs count, so an input referenced by an inactive pair
                // returns null.
                return
                    Parent.ChildrenOfType<ModInputDTS>().FirstOrDefault(
                        ts => ts.Activity && (ts.SourceOff == this || ts.SourceOn == this));
            }
        }

        public int TimeSwitching
        {
            get { return Properties.TimeSwitching.Get(0); }
            set
            {
                Properties.TimeSwitching.Set(value);
                RaisePropertyChanged("TimeSwitching");
            }
        }

        public int TimeRetention
        {
            get { return Properties.TimeRetention.Get(0); }
            set
            {
                Properties.TimeRetention.Set(value);
                RaisePropertyChanged("TimeRetention");
            }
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

        public int PeriodPollingTS
        {
            // Stored on the parent module and shared by all its status inputs; it defaults to 1.
            get { return Parent.Object.Get(Properties.PeriodPollingTS, 1); }
            set
            {
                Parent.Object.Set(Properties.PeriodPollingTS, value);
                RaisePropertyChanged("PeriodPollingTS");
            }
        }

        public PriorityQueueQnx PriorityQueue
        {
            // No stored value gives the enum's default, unlike ModInputTIT, which defaults to P2.
            get { return Properties.PriorityQueue.Get(default(PriorityQueueQnx)); }
            set
            {
                Properties.PriorityQueue.Set(value);
                RaisePropertyChanged("PriorityQueue");
            }
        }

        public bool Inversion
        {
            get { return Properties.Inversion.Get(false); }
            set
            {
                Properties.Inversion.Set(value);
                RaisePropertyChanged("Inversion");
            }
        }


        public int InversionOPC
        {
            // -1 is returned when nothing is stored.
            get { return Properties.InversionOPC.Get(-1); }
            set { Properties.InversionOPC.Set(value); }
        }


        public string TextTrue
        {
            // The texts live on the underlying object, not in Properties, through GetTextTrue and
            // GetTextFalse.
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
            // Device is dereferenced without a check, and the same Toi instance is changed and
            // returned on every call.
            Toi.SetDevnum(Device.Devnum);
            return Toi;
        }

        /// <summary>
        /// Anything that is not an InputOutput, including null, compares unequal.
        /// </summary>
        public bool IsEqual(IModInputTSBase input, bool isCommand = false)
        {
            // The as cast gives null for a null input and for any implementation that is not an
            // InputOutput, which the check turns into false.
            var o = input as InputOutput;
            return (o != null) && base.IsEqual(o, isCommand);
        }
    }
}
