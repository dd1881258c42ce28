/*
 * Edits the envelope part of the selected controller's oscillography setup: which channels feed
 * the envelope, its duration and rollback properties, and on which interfaces its
 * command-recording flags are set. The configuration properties walk from Component's selected
 * controller to its Oscillography config and that config's Envelope on each read, so nothing is
 * cached and a new selection is picked up on the next access. Boolean toggles read a mask, rebuild
 * it with GetUpdateValue and write the result back to the CAN interface, the oscillography config
 * or the envelope config. When a link in that chain is null, getters fall back to NotAssigned,
 * false or null, and setters store nothing.
 */
using System.Linq;
using Grid;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.IKPBasis.Oscillograms;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms.Configuration
{
    /// <summary>
    /// Page registered under PageID.EnvelopesConfig; it answers only to TagID.Default and ignores
    /// navigation requests.
    /// </summary>
    public class EnvelopesConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Resolved once in the constructor and never replaced; Controller reads its
        /// SelectedController on every access.
        /// </summary>
        protected readonly ComponentsConfigViewModel Component;

        public EnvelopesConfigViewModel()
        {
            Title = Resources.Envelopes;

            // Fetched from Service at construction, so it is in place before any binding evaluates
            // Controller.
            Component = Service.GetInstance<ComponentsConfigViewModel>();
        }

        internal override PageID ID => PageID.EnvelopesConfig;

        public override TagID Function => TagID.Default;

        /// <summary>
        /// True only for TagID.Default, since Function is fixed to that value; a call with no
        /// argument therefore returns true.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.Default) => tagID == Function;

        /// <summary>
        /// Empty body: no object or property type moves this page anywhere.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }

        /// <summary>
        /// With no controller selected both are null.
        /// </summary>
        public IPropertyBase DurationProp => RmsConfig?.Properties.DurationRecordingToFileMS;

        /// <summary>
        /// Both properties come from Envelope.Properties, a separate pair from the Oscillogram
        /// properties that the oscillogram page binds.
        /// </summary>
        public IPropertyBase RollbackToStartProp => RmsConfig?.Properties.RollbackToStartMS;

        // Запись команд от блока (передача)
        public bool UseCANAsTransmissionWriteRmsCommands
        {
            // Reads the CAN mask through MaskPermission, so with no RK47_CAN interface this tests
            // the flag against NotAssigned.
            get => MaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDTransmission);

            set
            {
                // The new mask is computed from the current one, which the oscillogram page also
                // fills with its WRITE_OSC flags, so this flag is combined with what is already
                // stored rather than assigned alone.
                MaskPermission = MaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDTransmission);
                // Raised even when no CAN interface exists and the write was dropped, so the view
                // re-reads the getter and shows the unchanged value.
                RaisePropertyChanged(() => UseCANAsTransmissionWriteRmsCommands);
            }
        }

        // Запись команд от блока (прием)
        public bool UseCANAsReceivingWriteRmsCommands
        {
            get => MaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDReceiving);

            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDReceiving);
                RaisePropertyChanged(() => UseCANAsReceivingWriteRmsCommands);
            }
        }

        /// <summary>
        /// Ethernet counterpart of the transmission toggle: same flag, but kept in the
        /// oscillography config's AssignmentMask instead of on the CAN interface.
        /// </summary>
        public bool UseEthAsTransmissionWriteRmsCommands
        {
            get => EthernetMaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDTransmission);

            set
            {
                EthernetMaskPermission = EthernetMaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDTransmission);
                RaisePropertyChanged(() => UseEthAsTransmissionWriteRmsCommands);
            }
        }

        /// <summary>
        /// Ethernet counterpart of the receiving toggle; the same flag can be on for CAN and off
        /// for Ethernet because the two masks are stored separately.
        /// </summary>
        public bool UseEthAsReceivingWriteRmsCommands
        {
            get => EthernetMaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDReceiving);

            set
            {
                EthernetMaskPermission = EthernetMaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_RMS_CMDReceiving);
                RaisePropertyChanged(() => UseEthAsReceivingWriteRmsCommands);
            }
        }

        /// <summary>
        /// CAN side of the assignment mask, stored on the interface itself; the setter raises no
        /// change notification, so the boolean toggles above raise their own after assigning it.
        /// </summary>
        public PossibilityInterfaceInOscillographyTask MaskPermission
        {
            // Example: a controller whose CAN interfaces all have another SelectInterface yields
            // CAN null, so this returns NotAssigned and both CAN toggles read IsEnabled against
            // NotAssigned.
            get => CAN != null ? CAN.MaskPermission : PossibilityInterfaceInOscillographyTask.NotAssigned;
            set
            {
                // With no CAN interface the assignment is dropped and the method simply returns.
                if (CAN == null) 
                    return;
                CAN.MaskPermission = value;
            }
        }

        /// <summary>
        /// Ethernet side, kept on the controller's OscillographyConfig; the oscillogram page binds
        /// the same AssignmentMask.
        /// </summary>
        public PossibilityInterfaceInOscillographyTask EthernetMaskPermission
        {
            // NotAssigned when no controller is selected or it has no Oscillography config.
            get => Config != null ? Config.AssignmentMask : PossibilityInterfaceInOscillographyTask.NotAssigned;
            set
            {
                if (Config == null) 
                    return;
                Config.AssignmentMask = value;
            }
        }

        /// <summary>
        /// With no controller selected the channels read false and writes are ignored.
        /// </summary>
        public bool UseChannelIa
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Ia);
            set
            {
                // Returns before RaisePropertyChanged, unlike the interface toggles, so a dropped
                // write sends no notification.
                if (RmsConfig == null) 
                    return;
                // The new EnvelopeMaskChannels value is computed from the current mask and this
                // channel's flag; every channel property below repeats this pattern with its own
                // flag.
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Ia);
                RaisePropertyChanged(() => UseChannelIa);
            }
        }

        public bool UseChannelIb
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Ib);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Ib);
                RaisePropertyChanged(() => UseChannelIb);
            }
        }

        public bool UseChannelIc
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Ic);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Ic);
                RaisePropertyChanged(() => UseChannelIc);
            }
        }

        public bool UseChannelUa
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Ua);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Ua);
                RaisePropertyChanged(() => UseChannelUa);
            }
        }

        public bool UseChannelUb
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Ub);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Ub);
                RaisePropertyChanged(() => UseChannelUb);
            }
        }

        public bool UseChannelUc
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Uc);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Uc);
                RaisePropertyChanged(() => UseChannelUc);
            }
        }

        public bool UseChannelUab
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Uab);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Uab);
                RaisePropertyChanged(() => UseChannelUab);
            }
        }

        public bool UseChannelUbc
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Ubc);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Ubc);
                RaisePropertyChanged(() => UseChannelUbc);
            }
        }

        public bool UseChannelUca
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.Uca);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.Uca);
                RaisePropertyChanged(() => UseChannelUca);
            }
        }

        public bool UseChannelI2
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.I2);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.I2);
                RaisePropertyChanged(() => UseChannelI2);
            }
        }

        public bool UseChannelI1
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.I1);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.I1);
                RaisePropertyChanged(() => UseChannelI1);
            }
        }

        public bool UseChannelI0
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.I0);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.I0);
                RaisePropertyChanged(() => UseChannelI0);
            }
        }

        public bool UseChannelU2
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.U2);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.U2);
                RaisePropertyChanged(() => UseChannelU2);
            }
        }

        public bool UseChannelU1
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.U1);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.U1);
                RaisePropertyChanged(() => UseChannelU1);
            }
        }

        public bool UseChannelU0
        {
            get => RmsConfig != null && RmsConfig.EnvelopeMaskChannels.IsEnabled(EnvelopeMaskChannels.U0);
            set
            {
                if (RmsConfig == null) 
                    return;
                RmsConfig.EnvelopeMaskChannels = RmsConfig.EnvelopeMaskChannels.GetUpdateValue(value, EnvelopeMaskChannels.U0);
                RaisePropertyChanged(() => UseChannelU0);
            }
        }

        /// <summary>
        /// Re-evaluated on every access; null when nothing is selected, which makes Config,
        /// RmsConfig and CAN null in turn.
        /// </summary>
        public Controller Controller => Component.SelectedController;

        /// <summary>
        /// Shared oscillography config: its AssignmentMask backs the Ethernet toggles and its
        /// Envelope backs the channel toggles and the duration and rollback properties.
        /// </summary>
        public OscillographyConfig Config => Controller?.Oscillography;

        /// <summary>
        /// Envelope part of the config; the oscillogram page reads Oscillogram from the same
        /// Config, a value of the same type.
        /// </summary>
        public OscillogrammEnvelopeConfig RmsConfig => Config?.Envelope;

        /// <summary>
        /// Picks the first CAN interface whose SelectInterface is RK47_CAN; further matching
        /// interfaces are never read or written, and a null list or no match gives null.
        /// </summary>
        private InterfaceCAN CAN => Controller?.InterfacesCan()?.FirstOrDefault(o => o.SelectInterface == KP_Interface.RK47_CAN);
    }
}
