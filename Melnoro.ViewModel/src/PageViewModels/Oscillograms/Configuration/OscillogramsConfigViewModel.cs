/*
 * Edits the oscillogram part of the selected controller's oscillography setup: the six channels
 * Ia, Ib, Ic, Ua, Ub and Uc, the recording duration and rollback properties, and the CAN and
 * Ethernet command-recording flags. It mirrors the envelope page, resolving Component's selected
 * controller, its Oscillography config and that config's Oscillogram on each access, but it works
 * with WRITE_OSC flags and OscillogramMaskChannels. Both pages write into the same CAN
 * MaskPermission and the same AssignmentMask, so each toggle rebuilds the mask from its current
 * value. Missing links make getters return NotAssigned, false or null, and make setters store
 * nothing.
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
    /// Registered as PageID.OscillogramsConfig, supporting only TagID.Default and doing nothing on
    /// navigation.
    /// </summary>
    public class OscillogramsConfigViewModel : PageViewModel
    {
        protected readonly ComponentsConfigViewModel Component;

        public OscillogramsConfigViewModel()
        {
            Title = Resources.Oscillograms;

            // Obtained from Service at construction; Controller reads its SelectedController each
            // time, so switching controllers retargets every configuration property below.
            Component = Service.GetInstance<ComponentsConfigViewModel>();
        }

        internal override PageID ID => PageID.OscillogramsConfig;

        public override TagID Function => TagID.Default;

        public override bool FunctionSupported(TagID tagID = TagID.Default) => tagID == Function;

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }

        //Запись команд от блока (передача)
        public bool UseCANAsTransmissionWriteOscCommands
        {
            get => MaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDTransmission);

            set
            {
                // Built from the current CAN mask, which also holds the WRITE_RMS flags set on the
                // envelope page; the notification is raised even when no CAN interface took the
                // write.
                MaskPermission = MaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDTransmission);
                RaisePropertyChanged(() => UseCANAsTransmissionWriteOscCommands);
            }
        }

        //Запись команд от блока (прием)
        public bool UseCANAsReceivingWriteOscCommands
        {
            get => MaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDReceiving);

            set
            {
                MaskPermission = MaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDReceiving);
                RaisePropertyChanged(() => UseCANAsReceivingWriteOscCommands);
            }
        }

        /// <summary>
        /// Ethernet counterpart of the transmission toggle, stored in Config.AssignmentMask rather
        /// than on the CAN interface, so each interface keeps its own setting.
        /// </summary>
        public bool UseEthAsTransmissionWriteOscCommands
        {
            get => EthernetMaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDTransmission);

            set
            {
                EthernetMaskPermission = EthernetMaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDTransmission);
                RaisePropertyChanged(() => UseEthAsTransmissionWriteOscCommands);
            }
        }

        public bool UseEthAsReceivingWriteOscCommands
        {
            get => EthernetMaskPermission.IsEnabled(PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDReceiving);

            set
            {
                EthernetMaskPermission = EthernetMaskPermission.GetUpdateValue(value, PossibilityInterfaceInOscillographyTask.WRITE_OSC_CMDReceiving);
                RaisePropertyChanged(() => UseEthAsReceivingWriteOscCommands);
            }
        }

        public PossibilityInterfaceInOscillographyTask MaskPermission
        {
            // Example: with no selected controller CAN is null, this returns NotAssigned, and both
            // CAN toggles read their flag against NotAssigned.
            get => CAN != null ? CAN.MaskPermission : PossibilityInterfaceInOscillographyTask.NotAssigned;
            set
            {
                if (CAN == null) 
                    return;
                // Writes straight to the interface without raising a change notification; the
                // boolean toggles raise their own.
                CAN.MaskPermission = value;
            }
        }

        public PossibilityInterfaceInOscillographyTask EthernetMaskPermission
        {
            // The same AssignmentMask the envelope page edits, read from the controller's
            // OscillographyConfig.
            get => Config != null ? Config.AssignmentMask : PossibilityInterfaceInOscillographyTask.NotAssigned;
            set
            {
                if (Config == null) 
                    return;
                Config.AssignmentMask = value;
            }
        }

        public bool UseChannelIa
        {
            // With no controller selected the channels read false and writes are ignored.
            get => OscConfig != null && OscConfig.OscillogramMaskChannels.IsEnabled(OscillogramMaskChannels.Ia);
            set
            {
                // Returns before RaisePropertyChanged, so with no oscillogram config a toggle
                // sends no notification.
                if (OscConfig == null) 
                    return;
                // The new mask is computed from the current OscillogramMaskChannels and the Ia
                // flag; the Ib to Uc properties repeat this with their own flag.
                OscConfig.OscillogramMaskChannels = OscConfig.OscillogramMaskChannels.GetUpdateValue(value, OscillogramMaskChannels.Ia);
                RaisePropertyChanged(() => UseChannelIa);
            }
        }

        public bool UseChannelIb
        {
            get => OscConfig != null && OscConfig.OscillogramMaskChannels.IsEnabled(OscillogramMaskChannels.Ib);
            set
            {
                if (OscConfig == null) 
                    return;
                OscConfig.OscillogramMaskChannels = OscConfig.OscillogramMaskChannels.GetUpdateValue(value, OscillogramMaskChannels.Ib);
                RaisePropertyChanged(() => UseChannelIb);
            }
        }

        public bool UseChannelIc
        {
            get => OscConfig != null && OscConfig.OscillogramMaskChannels.IsEnabled(OscillogramMaskChannels.Ic);
            set
            {
                if (OscConfig == null) 
                    return;
                OscConfig.OscillogramMaskChannels = OscConfig.OscillogramMaskChannels.GetUpdateValue(value, OscillogramMaskChannels.Ic);
                RaisePropertyChanged(() => UseChannelIc);
            }
        }

        public bool UseChannelUa
        {
            get => OscConfig != null && OscConfig.OscillogramMaskChannels.IsEnabled(OscillogramMaskChannels.Ua);
            set
            {
                if (OscConfig == null) 
                    return;
                OscConfig.OscillogramMaskChannels = OscConfig.OscillogramMaskChannels.GetUpdateValue(value, OscillogramMaskChannels.Ua);
                RaisePropertyChanged(() => UseChannelUa);
            }
        }

        public bool UseChannelUb
        {
            get => OscConfig != null && OscConfig.OscillogramMaskChannels.IsEnabled(OscillogramMaskChannels.Ub);
            set
            {
                if (OscConfig == null) 
                    return;
                OscConfig.OscillogramMaskChannels = OscConfig.OscillogramMaskChannels.GetUpdateValue(value, OscillogramMaskChannels.Ub);
                RaisePropertyChanged(() => UseChannelUb);
            }
        }

        public bool UseChannelUc
        {
            get => OscConfig != null && OscConfig.OscillogramMaskChannels.IsEnabled(OscillogramMaskChannels.Uc);
            set
            {
                if (OscConfig == null) 
                    return;
                OscConfig.OscillogramMaskChannels = OscConfig.OscillogramMaskChannels.GetUpdateValue(value, OscillogramMaskChannels.Uc);
                RaisePropertyChanged(() => UseChannelUc);
            }
        }

        /// <summary>
        /// The oscillogram's duration and rollback; the envelope page edits the envelope's own.
        /// With no controller selected both are null.
        /// </summary>
        public IPropertyBase DurationProp => OscConfig?.Properties.DurationRecordingToFileMS;

        public IPropertyBase RollbackToStartProp => OscConfig?.Properties.RollbackToStartMS;

        public Controller Controller => Component.SelectedController;

        public OscillographyConfig Config => Controller?.Oscillography;

        /// <summary>
        /// Oscillogram part of the config, the same type the envelope page gets from Envelope; the
        /// channel toggles here use its OscillogramMaskChannels rather than EnvelopeMaskChannels.
        /// </summary>
        public OscillogrammEnvelopeConfig OscConfig => Config?.Oscillogram;

        /// <summary>
        /// First CAN interface with SelectInterface RK47_CAN, or null if the list is null or has no
        /// match; other matching interfaces are not touched.
        /// </summary>
        private InterfaceCAN CAN => Controller?.InterfacesCan()?.FirstOrDefault(o => o.SelectInterface == KP_Interface.RK47_CAN);
    }
}
