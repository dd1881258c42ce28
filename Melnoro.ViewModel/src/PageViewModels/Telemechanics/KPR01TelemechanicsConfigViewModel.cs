/*
 * Binds the telemechanics settings of a KPR01M controller: selection of the backup-power input and
 * the choice of the two special TS inputs, cabinet door and terminal cover. No state is stored
 * here. Getters read the controller or its InputTS_KPR children, and setters write back and raise
 * notifications for every dependent property. The door and cover roles live in each input's
 * TypeEvent, and the setters keep at most one input per role. SelectContentFor returns null here,
 * so the page has no child Content.
 */
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.InternalMeasurements;
using Melnoro.Model.KP.Task.TM.Modules;

namespace Melnoro.ViewModel.PageViewModels.Telemechanics
{
    public class KPR01TelemechanicsConfigViewModel : ContentViewModel
    {
        /// <summary>
        /// The backup-power selection read and written by the properties below is held on this
        /// controller.
        /// </summary>
        private readonly ControllerKPR01M _controller;

        #region M11Base
      
        public KPR01TelemechanicsConfigViewModel(ControllerKPR01M controller)
            : base(controller)
        {
            _controller = controller;
            // The override below returns null, so Content ends up null.
            Content = SelectContentFor(controller);
        }

        #region Override

        internal override PageID ID => PageID.KPR01TelemechanicsConfig;

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        /// <summary>
        /// BackupPowerVisible is raised before the base refresh because the controller's reserve
        /// module list may have changed.
        /// </summary>
        public override void Refresh()
        {
            RaisePropertyChanged(() => BackupPowerVisible);
            base.Refresh();
        }

        /// <summary>
        /// Only tag 0 matches, because Function is 0.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return 0; }
        }
        #endregion
        
        #endregion

        #region InputsTS

        /// <summary>
        /// The children are queried again on each access. The role getters and setters below loop
        /// over this sequence each time they run.
        /// </summary>
        public IEnumerable<InputTS_KPR> InputsTS => _controller.ChildrenOfType<InputTS_KPR>();

        /// <summary>
        /// On means that an input is selected. Switching it on with no input picks the first module
        /// if none is set, then the first input in Inputs. Input can stay null when a list is
        /// empty, in which case the getter still reports false. Switching it off clears Input but
        /// leaves Module.
        /// </summary>
        public bool BackupPowerActivity
        {
            get => Input != null;
            set
            {
                if (value && _controller.SelectReserveInputsTS == null)
                {
                    if (Module == null)
                        Module = Modules.FirstOrDefault();
                    Input = Inputs.FirstOrDefault();
                }
                if (!value)
                {
                    Input = null;
                }
                RaisePropertyChanged(() => BackupPowerActivity);
            }
        }

        public bool BackupPowerVisible => _controller.ReserveModules.Any();

        public IEnumerable<AgentModule> Modules => _controller.ReserveModules;

        /// <summary>
        /// Inputs and Input are raised too, so that bound views re-read them from the controller
        /// after the module changes.
        /// </summary>
        public AgentModule Module
        {
            get { return _controller.SelectReserveModule; }
            set
            {
                _controller.SelectReserveModule = value;
                RaisePropertyChanged(() => Module);
                RaisePropertyChanged(() => Inputs);
                RaisePropertyChanged(() => Input);
            }
        }

        public IEnumerable<IModInputTSBase> Inputs => _controller.ReserveInputsTS;

        public IModInputTSBase Input
        {
            get { return _controller.SelectReserveInputsTS; }
            set
            {
                _controller.SelectReserveInputsTS = value;
                RaisePropertyChanged(() => Input);
            }
        }

        public IPropertyBase ReserveInverseProperty => _controller.ReserveInverseProperty;

        /// <summary>
        /// Switching it on picks the first input that is not already the terminal cover. Example:
        /// with inputs [TerminalCover, None, None], the second input becomes CabinetDoor. With no
        /// suitable input the role stays empty and the getter returns false.
        /// </summary>
        public bool CabinetDoorActivity
        {
            get
            {
                return CabinetDoorInput != null;
            }
            set
            {
                if (value && CabinetDoorInput == null)
                {
                    CabinetDoorInput = InputsTS.FirstOrDefault(ts => ts.TypeEvent != TypeEventKPR.TerminalCover);
                }
                if (!value)
                {
                    CabinetDoorInput = null;
                }

                RaisePropertyChanged(() => CabinetDoorActivity);
            }
        }

        public bool CabinetDoorInputInverse
        {
            get
            {
                return CabinetDoorInput != null && CabinetDoorInput.Inversion;
            }
            // This is ignored while no input holds the cabinet-door role.
            set
            {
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
        /// Returns the first input tagged CabinetDoor, in the order the children are enumerated, or
        /// null.
        /// </summary>
        public InputTS_KPR CabinetDoorInput
        {
            get
            {
                //Оставляем только один выключатель вскрытия дверцы шкафа
                foreach (var input in InputsTS)
                {
                    if (input.TypeEvent == TypeEventKPR.CabinetDoor)
                        return input;
                }
                return null;
            }
            // Any other input holding the role is first reset to None, then the new one is tagged,
            // and a null value clears the role. Assigning the current terminal-cover input moves
            // it to CabinetDoor, which is why the terminal-cover properties are raised as well.
            set
            {
                foreach (var input in InputsTS)
                {
                    if (input.TypeEvent == TypeEventKPR.CabinetDoor && input != value)
                        input.TypeEvent = TypeEventKPR.None;
                }
                if (value != null)
                    value.TypeEvent = TypeEventKPR.CabinetDoor;

                RaisePropertyChanged(() => CabinetDoorInput);
                RaisePropertyChanged(() => CabinetDoorInputInverse);
                RaisePropertyChanged(() => CabinetDoorInputInverseEnabled);
                RaisePropertyChanged(() => TerminalCoverInput);
                RaisePropertyChanged(() => TerminalCoverInputInverse);
                RaisePropertyChanged(() => TerminalCoverInputInverseEnabled);
            }
        }

        /// <summary>
        /// This mirrors CabinetDoorActivity: switching it on takes the first input that is not the
        /// cabinet door, and switching it off clears the role.
        /// </summary>
        public bool TerminalCoverActivity
        {
            get
            {
                return TerminalCoverInput != null;
            }
            set
            {
                if (value && TerminalCoverInput == null)
                {
                    TerminalCoverInput = InputsTS.FirstOrDefault(ts => ts.TypeEvent != TypeEventKPR.CabinetDoor); 
                }
                if (!value)
                {
                    TerminalCoverInput = null;
                }

                RaisePropertyChanged(() => TerminalCoverActivity);
            }
        }

        public bool TerminalCoverInputInverse
        {
            get
            {
                return TerminalCoverInput != null && TerminalCoverInput.Inversion;
            }
            // This is ignored while no input holds the terminal-cover role.
            set
            {
                if (TerminalCoverInput == null)
                    return;
                TerminalCoverInput.Inversion = value;
                RaisePropertyChanged(() => TerminalCoverInputInverse);
                RaisePropertyChanged(() => TerminalCoverInputInverseEnabled);
            }
        }

        public bool TerminalCoverInputInverseEnabled
        {
            get { return TerminalCoverInput != null; }
        }

        /// <summary>
        /// Returns the first input tagged TerminalCover, or null.
        /// </summary>
        public InputTS_KPR TerminalCoverInput
        {
            get
            {
                foreach (var input in InputsTS)
                {
                    if (input.TypeEvent == TypeEventKPR.TerminalCover)
                        return input;
                }
                return null;
            }
            // Same steps as the cabinet-door setter. Taking the door input moves its role here, so
            // the door properties are raised too.
            set
            {
                foreach (var input in InputsTS)
                {
                    if (input.TypeEvent == TypeEventKPR.TerminalCover && input != value)
                        input.TypeEvent = TypeEventKPR.None;
                }
                if (value != null)
                    value.TypeEvent = TypeEventKPR.TerminalCover;

                RaisePropertyChanged(() => TerminalCoverInput);
                RaisePropertyChanged(() => TerminalCoverInputInverse);
                RaisePropertyChanged(() => TerminalCoverInputInverseEnabled);
                RaisePropertyChanged(() => CabinetDoorInput);
                RaisePropertyChanged(() => CabinetDoorInputInverse);
                RaisePropertyChanged(() => CabinetDoorInputInverseEnabled);
            }
        }


        #endregion

        #region Override

        /// <summary>
        /// Returning null leaves this page without child content, because its settings are bound
        /// directly above.
        /// </summary>
        protected override PageViewModel SelectContentFor(Base module)
        {
            return null;
        }

        #endregion
    }
}
