/*
 * Describes an output of a module that keeps, besides its own identifier, a second identifier
 * typed for commands on the same pin. Whenever its Activity is set, and once at construction, it
 * sets the Activity of the sibling ModStateTU with the same Number to match. DTU finds the active
 * sibling ModOutputDTU that uses this output as its on or off source. Settings live in the
 * object's Properties, except the polling period, which sits on the parent module's object. Both
 * identifier getters stamp the device number before returning.
 */
using System.Linq;
using Grid;
using JetBrains.Annotations;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.Common;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.KP.Objects.Properties;
using ObjId = Melnoro.IKPBasis.ObjId;

namespace Melnoro.Model.KP.Task.TM.Modules
{
    public class ModOutputTU : InputOutputPU8<IO_CenterIED>, IOutputTu
    {
        /// <summary>
        /// A clone of Toi made in the constructor after the pin type is set, then retyped as
        /// CmdBool with the same pin number. GetToiCommand returns it.
        /// </summary>
        private readonly ObjId.TOI CmdToi;

        internal ModOutputTU([NotNull] ModuleBase module, IObjectBase inputOutput)
            : base(module, inputOutput)
        {
            SetToiInputZeroNumber(ObjId.ETypePin.OutputTU);
            CmdToi = Toi.Clone();
            CmdToi.Set(ObjId.ETypePin.CmdBool, Toi.Pinnum);
            // Brings the matching state entry in line with the stored activity, which is false
            // when unset.
            SetDefault(Properties.Activity.Get(false));
        }

        public ModOutputDTU DTU
        {
            get
            {
                // Compares each DTU's SourceOff and SourceOn with this instance and skips inactive
                // DTUs. Null when none qualifies.
                return
                    Parent.ChildrenOfType<ModOutputDTU>().FirstOrDefault(
                        tu => tu.Activity && (tu.SourceOff == this || tu.SourceOn == this));
            }
        }

        public override bool Activity
        {
            get { return base.Activity; }
            set
            {
                // Sets the base value first, then the paired state, so any caller of this setter
                // changes both.
                base.Activity = value;
                SetDefault(value);
            }
        }

        public int HoldTime
        {
            get { return Properties.HoldTime.Get(0); }
            set
            {
                Properties.HoldTime.Set(value);
                RaisePropertyChanged("HoldTime");
            }
        }

        public ushort PauseBetweenAttempts
        {
            get { return Properties.PauseBetweenAttempts.Get((ushort)0); }
            set
            {
                Properties.PauseBetweenAttempts.Set(value);
                RaisePropertyChanged("PauseBetweenAttempts");
            }
        }

        public ushort CountAttemptsInclude
        {
            get { return Properties.CountAttemptsInclude.Get((ushort)0); }
            set
            {
                Properties.CountAttemptsInclude.Set(value);
                RaisePropertyChanged("CountAttemptsInclude");
            }
        }

        public int PeriodPollingTU
        {
            // Shared by all outputs of one parent module; reads 1 when unset.
            get { return Parent.Object.Get(Properties.PeriodPollingTU, 1); }
            set
            {
                Parent.Object.Set(Properties.PeriodPollingTU, value);
                RaisePropertyChanged("PeriodPollingTU");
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

        public InputOutput Self { get { return this; } }

        public override ObjId.TOI GetToiCommand()
        {
            // Both identifier getters set the device number on their stored identifier each call,
            // so Device must be non-null.
            CmdToi.SetDevnum(Device.Devnum);
            return CmdToi;
        }

        public override ObjId.TOI GetToi()
        {
            Toi.SetDevnum(Device.Devnum);
            return Toi;
        }

        private ModStateTU StateTu
        {
            // Null when no state has this Number, in which case SetDefault does nothing.
            get { return Parent.ChildrenOfType<ModStateTU>().FirstOrDefault(i => i.Number == Number); }
        }

        private void SetDefault(bool activeTu)
        {
            var s = StateTu;
            if (s != null)
                s.Activity = activeTu;
        }
    }
}
