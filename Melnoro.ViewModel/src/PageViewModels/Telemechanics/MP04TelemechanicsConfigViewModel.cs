/*
 * Binds an MP04 controller's telemechanics options to the view, chiefly three roles a TS input can
 * take: backup power, cabinet door and terminal cover. The backup-power module and input live on
 * the controller's SelectReserveModule and SelectReserveInputsTS. The door and cover roles have no
 * storage of their own and exist only as each input's TypeEvent, read and written through
 * GetInputTSFor, SetInputTSFor and ClearInputTSFor. Each of the three role setters refuses an
 * input that IsEqual matches to one of the other two roles. After a change, the setters raise
 * PropertyChanged for the dependent properties so bound controls update together.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Strings.Properties;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Task.TM.Modules;
using Melnoro.IKPBasis.TM;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class MP04TelemechanicsConfigViewModel : ContentViewModel
    {
        private readonly ControllerMP04 _controller;
        public MP04TelemechanicsConfigViewModel(ControllerMP04 controller) : base(controller)
        {
            _controller = controller;
            Content = SelectContentFor(controller);
        }
        internal override PageID ID { get { return PageID.MP04TelemechanicsConfig; } }
        public override void NavigateTo(Grid.IObjectBase @object, Grid.PropertyType? propertyType = null)
        {}
        public override void Refresh()
        {
            // BackupPowerVisible has no setter and is computed from ReserveModules, so it is
            // announced here before the base refresh runs.
            RaisePropertyChanged(() => BackupPowerVisible);
            base.Refresh();
        }
        public override bool FunctionSupported(Grid.TagID tagID = 0)
        {
            return (tagID == Function);
        }
        public override Grid.TagID Function
        {
            get { return Grid.TagID.NoTag; }
        }
        public bool OnQNX
        {
            get { return _controller.OnQNX(); }
        }
        public bool IsOldStruct
        {
            get { return _controller.SoftwareType == KP_Software.USPD; }
        }
        public bool EventsIVKE
        {
            get { return _controller.EventsIVKE; }
            set { _controller.EventsIVKE = value; }
        }
        public IEnumerable<InputTS_MP> InputsTS { get { return _controller.ChildrenOfType<InputTS_MP>(); } }

        /// <summary>
        /// Reports on whenever a backup-power input is selected; there is no separate flag.
        /// </summary>
        public bool BackupPowerActivity
        {
            get { return Input != null; }
            set
            {
                // Turning on with a selection already present keeps that selection; only an empty
                // selection triggers the automatic pick.
                if (value && _controller.SelectReserveInputsTS == null)
                {
                    // With no module chosen yet, the first reserve module is used; Module is left
                    // null if there are none.
                    if (Module == null)
                        Module = Modules.FirstOrDefault();
                    // Takes the first entry of Inputs that is neither the cabinet-door nor the
                    // terminal-cover input.
                    Input =
                        Inputs.FirstOrDefault(
                            ts =>
                            !ts.IsEqual(TerminalCoverInput, false) &&
                            !ts.IsEqual(CabinetDoorInput, false));
                    // If no free input was found, Module is switched once to the first other
                    // module and the search is repeated, e.g. module A whose inputs are all door
                    // or cover, then module B. If that search also fails, Input stays null and the
                    // property keeps reading false.
                    if (Input == null)
                        if (Modules.Any(m => m != Module))
                        {
                            Module = Modules.FirstOrDefault(m => m != Module);
                            Input =
                        Inputs.FirstOrDefault(
                            ts =>
                            !ts.IsEqual(TerminalCoverInput, false) &&
                            !ts.IsEqual(CabinetDoorInput, false));
                        }
                }
                // Turning off clears the controller's selection, which is what makes the getter
                // return false.
                if(!value)
                    Input = null;

                RaisePropertyChanged(() => BackupPowerActivity);
            }
        }
        public bool BackupPowerVisible
        {
            // The backup-power section is shown only when the controller offers at least one
            // reserve module.
            get { return Modules.Any(); }  
        }

        public IEnumerable<AgentModule> Modules { get { return _controller.ReserveModules; } }

        public AgentModule Module
        {
            get { return _controller.SelectReserveModule; }
            // Inputs and Input are announced along with Module so views re-read both from the
            // controller after the module selection changes.
            set
            {
                _controller.SelectReserveModule = value;
                RaisePropertyChanged(() => Module);
                RaisePropertyChanged(() => Inputs);
                RaisePropertyChanged(() => Input);
            }
        }
        public IEnumerable<IModInputTSBase> Inputs { get { return _controller.ReserveInputsTS; } }
        public IModInputTSBase Input
        {
            get { return _controller.SelectReserveInputsTS; }
            set
            {
                // A door or cover input is rejected silently: the previous selection stays and no
                // notification is raised. Null passes through and clears the selection.
                if (value!=null)
                {
                    if (value.IsEqual(CabinetDoorInput, false) || value.IsEqual(TerminalCoverInput, false))
                        return;
                }
                _controller.SelectReserveInputsTS = value;
                RaisePropertyChanged(() => Input);
            }
        }
        public Grid.IPropertyBase ReserveInverseProperty
        {
            get { return _controller.ReserveInverseProperty; }
        }

        public bool CabinetDoorActivity
        {
            get { return CabinetDoorInput != null; }
            set
            {
                // Turning on picks the first InputsTS entry that is neither the backup-power nor
                // the cover input. If every input is taken, the door input stays null and the
                // property keeps reading false.
                if (value)
                {
                    if(CabinetDoorInput == null)
                        CabinetDoorInput = InputsTS.FirstOrDefault(ts => !ts.IsEqual(Input, false) && !ts.IsEqual(TerminalCoverInput, false));
                }
                if (!value)
                    CabinetDoorInput = null;

                RaisePropertyChanged(() => CabinetDoorActivity);
            }
        }
        public bool CabinetDoorInputInverse
        {
            get { return CabinetDoorInput != null && CabinetDoorInput.Inversion; }
            set
            {
                // With no door input, the write is dropped without notification and the getter
                // keeps returning false.
                if (CabinetDoorInput == null)
                    return;

                CabinetDoorInput.Inversion = value;

                RaisePropertyChanged(() => CabinetDoorInputInverse);
                RaisePropertyChanged(() => CabinetDoorInputInverseEnabled);
            }
        }
        public bool CabinetDoorInputInverseEnabled
        {
            get { return CabinetDoorInput != null; }
        }
        /// <summary>
        /// There is no separate storage: the door input is whichever TS input carries the
        /// Door event type. Setting null clears that type from every input that has it.
        /// </summary>
        public InputTS_MP CabinetDoorInput
        {
            get { return GetInputTSFor(ETypeEvent.Door); }
            set
            {
                if (value != null)
                {
                    if(value.IsEqual(Input, false)||value.IsEqual(TerminalCoverInput, false))
                        return;
                }
                // Cover properties are refreshed too, because both roles are derived from the same
                // TypeEvent fields that SetInputTSFor rewrites.
                SetInputTSFor(value, ETypeEvent.Door);
                RaisePropertyChanged(() => CabinetDoorInput);
                RaisePropertyChanged(() => CabinetDoorInputInverse);
                RaisePropertyChanged(() => CabinetDoorInputInverseEnabled);

                RaisePropertyChanged(() => TerminalCoverInput);
                RaisePropertyChanged(() => TerminalCoverInputInverse);
                RaisePropertyChanged(() => TerminalCoverInputInverseEnabled);
            }
        }
        public bool TerminalCoverActivity
        {
            get { return TerminalCoverInput != null; }
            set
            {
                if (value)
                {
                    // Mirrors CabinetDoorActivity: the first input not used for backup power or
                    // the door is chosen, and none is assigned if all are taken.
                    if (TerminalCoverInput == null)
                        TerminalCoverInput = InputsTS.FirstOrDefault(ts => !ts.IsEqual(Input, false) && !ts.IsEqual(CabinetDoorInput, false));
                }
                if (!value)
                    TerminalCoverInput = null;

                RaisePropertyChanged(() => TerminalCoverActivity);
            }
        }
        public bool TerminalCoverInputInverse
        {
            get { return TerminalCoverInput!=null&&TerminalCoverInput.Inversion; }
            set
            {
                // Without a cover input the inversion cannot be stored, so the write is ignored.
                if(TerminalCoverInput==null)
                    return;

                TerminalCoverInput.Inversion = value;

                RaisePropertyChanged(() => TerminalCoverInputInverse);
                RaisePropertyChanged(() => TerminalCoverInputInverseEnabled); 
            }
        }
        public bool TerminalCoverInputInverseEnabled
        {
            get { return TerminalCoverInput!=null; }
        }
        /// <summary>
        /// The cover input is the TS input whose TypeEvent is Lid. Assigning it clears Lid
        /// from the input that held it before, so one input at a time carries it.
        /// </summary>
        public InputTS_MP TerminalCoverInput
        {
            get { return GetInputTSFor(ETypeEvent.Lid); }
            set
            {
                if (value != null)
                {
                    if(value.IsEqual(CabinetDoorInput, false) || value.IsEqual(Input, false))
                        return;
                }
                // Door properties are re-announced as well, since SetInputTSFor changes TypeEvent
                // values shared by both lookups.
                SetInputTSFor(value, ETypeEvent.Lid);
                RaisePropertyChanged(() => TerminalCoverInput);
                RaisePropertyChanged(() => TerminalCoverInputInverse);
                RaisePropertyChanged(() => TerminalCoverInputInverseEnabled);

                RaisePropertyChanged(() => CabinetDoorInput);
                RaisePropertyChanged(() => CabinetDoorInputInverse);
                RaisePropertyChanged(() => CabinetDoorInputInverseEnabled);
            }
        }
        protected override PageViewModel SelectContentFor(Base module)
        {
            // On QNX the content is a one-row list with the TI meter address; otherwise the page
            // gets null content.
            if(_controller.OnQNX())
                return new PropertyListViewModel(_controller, new PropertyViewModel(_controller.AddressMeterTIProperty, Resources.TISecMeterAddress, Length.Normal));
            return null;
        }

        /// <summary>
        /// Returns the first input whose TypeEvent, cast to ETypeEvent, equals type. It returns
        /// null when InputsTS is null or empty or when no input has that type. InputsTS is re-read
        /// from the controller's children on each call.
        /// </summary>
        private InputTS_MP GetInputTSFor(ETypeEvent type)
        {
            if (!InputsTS.IsNullOrEmpty())
            {
                foreach (var ts in InputsTS.Where(ts => (ETypeEvent) ts.TypeEvent == type))
                    return ts;
            }
            return null;
        }
        private void SetInputTSFor(InputTS_MP ts, ETypeEvent type)
        {
            // The type must be cleared before it is assigned. In the reverse order the clear would
            // also strip the newly assigned input. Example: input 1 holds Door and
            // SetInputTSFor(input 3, Door) runs; input 1 becomes None and input 3 becomes Door.
            // Assigning also overwrites whatever event type the given input had before.
            ClearInputTSFor(type);
            if (ts != null)
                ts.TypeEvent = (int)type;
        }
        private void ClearInputTSFor(ETypeEvent type)
        {
            if (InputsTS.IsNullOrEmpty())
                return;

            // Every input holding the type is reset to None, not only the first, so duplicates
            // left by other code are cleared too.
            foreach (var ts in InputsTS.Where(ts => (ETypeEvent) ts.TypeEvent == type))
                ts.TypeEvent = (int)ETypeEvent.None;
        }
    }
}
