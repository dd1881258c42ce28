/*
 * Backs a common oscillography settings page by reading and writing the oscillography settings of
 * the controller currently selected in ComponentsConfigViewModel. Controller is looked up again on
 * every access, so each getter and setter works on whatever controller is selected at that moment.
 * The constructor, however, subscribes its change handlers only once, to the controller selected
 * when the page is built. Setters write straight into the config, interface or mask objects and
 * then raise PropertyChanged for their own bound name. When any capacity input changes, the one
 * event handler re-raises only the combined capacity string, which is rebuilt from per-record KB
 * sizes computed through OscillogramInfo for six channels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.Interfaces;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.Oscillograms;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Controllers;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.Services.Oscillograms;
using Melnoro.Strings.Properties;
using Grid;

namespace Melnoro.ViewModel.PageViewModels.Oscillograms.Configuration
{
    public class OscillographyCommonConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Source of SelectedController, which the Controller property reads on every access. It is
        /// resolved once from the service locator in the constructor and never replaced.
        /// </summary>
        protected readonly ComponentsConfigViewModel Component;

        public OscillographyCommonConfigViewModel()
        {
            Title = Resources.CommonSettings;

            Component = this.Service.GetInstance<ComponentsConfigViewModel>();

            // Maps each of the four AdditionalSaveComtrade values to a localized label, so a
            // selector can list the labels and bind its selected key to
            // SelectedAdditionalSaveComtradeValue.
            AdditionalSaveComtradeSource = new Dictionary<AdditionalSaveComtrade, string>
                                               {
                                                   {AdditionalSaveComtrade.None, Resources.DontSave},
                                                   {AdditionalSaveComtrade.Oscillogram, Resources.Oscillograms},
                                                   {AdditionalSaveComtrade.Envelope, Resources.Envelopes},
                                                   {AdditionalSaveComtrade.All, Resources.All}
                                               };

            // Controller.Oscillography is dereferenced here without a null check, so constructing
            // the page needs a selected controller that has an oscillography config. All three
            // config objects feed the same handler.
            Controller.Oscillography.PropertiesChanged += Oscillography_PropertiesChanged;
            Controller.Oscillography.Oscillogram.PropertiesChanged += Oscillography_PropertiesChanged;
            Controller.Oscillography.Envelope.PropertiesChanged += Oscillography_PropertiesChanged;

            // Only the returned property objects are null-checked; their getters still dereference
            // Controller.Oscillography directly. Together with the three subscriptions above, at
            // most seven handlers are attached, and none is ever detached.
            if (OscFrequencyProp != null)
                OscFrequencyProp.Changed += Oscillography_PropertiesChanged;

            if (OscBitsProp != null)
                OscBitsProp.Changed += Oscillography_PropertiesChanged;

            if (OscDurationProp != null)
                OscDurationProp.Changed += Oscillography_PropertiesChanged;

            if (RmsDurationProp != null)
                RmsDurationProp.Changed += Oscillography_PropertiesChanged;
        }

        internal override PageID ID
        {
            get { return PageID.OscillographyCommonConfig; }
        }

        public override TagID Function
        {
            // Function is 0, and FunctionSupported compares against it, so it returns true only
            // for tag 0, which is also its default argument.
            get { return 0; }
        }

        public override bool FunctionSupported(TagID tagID = 0)
        {
            return tagID == Function;
        }

        /// <summary>
        /// Navigation to a specific object or property does nothing on this page.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        public OscillographyConfig Config
        {
            // Null-conditional access means Config, OscConfig and RmsConfig return null when no
            // controller is selected instead of throwing. The mask properties below rely on this
            // to fall back to None.
            get { return Controller?.Oscillography; }
        }

        public OscillogrammEnvelopeConfig OscConfig
        {
            get { return Config?.Oscillogram; }
        }

        public OscillogrammEnvelopeConfig RmsConfig
        {
            get { return Config?.Envelope; }
        }

        public int OscMaxDiskSize
        {
            // These five capacity inputs read Config or its sub-configs without a null check, so
            // they and the counts built on them throw when no controller or config is present.
            get { return Config.MaximumWaveformSize; }
        }

        public SampleBits OscBits
        {
            get { return Config.DataBits; }
        }

        public uint OscFrequency
        {
            // Frequency is cast to uint because OscSizeKb takes an unsigned frequency, which it
            // passes to OscillogramInfo as numSamples.
            get { return (uint) Config.Frequency; }
        }

        public int OscDuration
        {
            get { return OscConfig.DurationRecordingToFileMS; }
        }

        public int RmsDuration
        {
            get { return RmsConfig.DurationRecordingToFileMS; }
        }

        public int MaxCountOscillograms
        {
            // Count of oscillograms that fit in the storage limit, using 6 channels; the cast
            // drops the remainder. The KB size is not rounded, so a record under 0.5 KB counts
            // as its own size instead of 0.
            get { return (int)(OscMaxDiskSize/OscSizeKb(OscBits, OscFrequency, OscDuration, 6)); }
        }

        public int MaxCountEnvelopes
        {
            // Same estimate for envelopes, at 6 channels, with the KB size not rounded either.
            get { return (int)(OscMaxDiskSize/RmsSizeKb(RmsDuration, 6)); }
        }

        /// <summary>
        /// Produces "oscillograms (envelopes)"; for example, counts of 120 and 40 give "120 (40)".
        /// This is the only capacity property that Oscillography_PropertiesChanged re-raises.
        /// </summary>
        public string MaxCountOscillogramsAndEnvelopes
        {
            get { return string.Format("{0} ({1})", MaxCountOscillograms, MaxCountEnvelopes); }
        }

        public IDictionary<AdditionalSaveComtrade, string> AdditionalSaveComtradeSource { get; private set; }
        /// <summary>
        /// Converts between AdditionalSaveComtrade and the config's SaveToComtradeMask by numeric
        /// value in both directions, so the enums' underlying values decide which dictionary key is
        /// shown for a stored mask. Config is not null-checked here.
        /// </summary>
        public AdditionalSaveComtrade SelectedAdditionalSaveComtradeValue
        {
            get {
                return (AdditionalSaveComtrade)Config.TransformationMask;
            }
            set
            {
                Config.TransformationMask = (SaveToComtradeMask)value;
                RaisePropertyChanged(() => SelectedAdditionalSaveComtradeValue);
            }
        }

        /// <summary>
        /// With no oscillogram config, the getter reports false, and the setter returns early
        /// without writing or raising PropertyChanged.
        /// </summary>
        public bool IsWriteOscByPowerOff
        {
            get { return OscConfig != null && OscConfig.RecordingWhenPowerOff; }
            set
            {
                if (OscConfig == null) return;
                OscConfig.RecordingWhenPowerOff = value;
                RaisePropertyChanged(() => IsWriteOscByPowerOff);
            }
        }

        /// <summary>
        /// Same pattern as IsWriteOscByPowerOff, applied to the envelope config.
        /// </summary>
        public bool IsWriteRmsByPowerOff
        {
            get { return RmsConfig != null && RmsConfig.RecordingWhenPowerOff; }
            set
            {
                if (RmsConfig == null) return;
                RmsConfig.RecordingWhenPowerOff = value;
                RaisePropertyChanged(() => IsWriteRmsByPowerOff);
            }
        }

        /// <summary>
        /// Each of these four flags reads one bit of the CAN mask and writes back the whole mask
        /// with only that bit changed by GetUpdateValue. With no CAN interface, the write is
        /// dropped but PropertyChanged is still raised, so the view rereads false.
        /// </summary>
        public bool IsRelativeDeviationExceeded
        {
            get { return MaskSynchronousRecordingWaveformsAndEnvelopes.IsEnabled(CAN_MaskRecordingWaveformsAndEnvelopes.RelativeDeviationIsExceeded); }
            set
            {
                MaskSynchronousRecordingWaveformsAndEnvelopes = MaskSynchronousRecordingWaveformsAndEnvelopes.GetUpdateValue(value,
                    CAN_MaskRecordingWaveformsAndEnvelopes.RelativeDeviationIsExceeded);
                RaisePropertyChanged(() => IsRelativeDeviationExceeded);
            }
        }

        public bool IsCrossingWarningThreshold
        {
            get { return MaskSynchronousRecordingWaveformsAndEnvelopes.IsEnabled(CAN_MaskRecordingWaveformsAndEnvelopes.ThresholdCrossingWarning); }
            set
            {
                MaskSynchronousRecordingWaveformsAndEnvelopes = MaskSynchronousRecordingWaveformsAndEnvelopes.GetUpdateValue(value,
                    CAN_MaskRecordingWaveformsAndEnvelopes.ThresholdCrossingWarning);
                RaisePropertyChanged(() => IsCrossingWarningThreshold);
            }
        }

        public bool IsCrossingEmergencyThreshold
        {
            get { return MaskSynchronousRecordingWaveformsAndEnvelopes.IsEnabled(CAN_MaskRecordingWaveformsAndEnvelopes.UrgentsThresholdCrossing); }
            set
            {
                MaskSynchronousRecordingWaveformsAndEnvelopes = MaskSynchronousRecordingWaveformsAndEnvelopes.GetUpdateValue(value,
                    CAN_MaskRecordingWaveformsAndEnvelopes.UrgentsThresholdCrossing);
                RaisePropertyChanged(() => IsCrossingEmergencyThreshold);
            }
        }

        public bool IsStateChangesTS
        {
            get { return MaskSynchronousRecordingWaveformsAndEnvelopes.IsEnabled(CAN_MaskRecordingWaveformsAndEnvelopes.TSStateHasChanged); }
            set
            {
                MaskSynchronousRecordingWaveformsAndEnvelopes = MaskSynchronousRecordingWaveformsAndEnvelopes.GetUpdateValue(value,
                    CAN_MaskRecordingWaveformsAndEnvelopes.TSStateHasChanged);
                RaisePropertyChanged(() => IsStateChangesTS);
            }
        }

        /// <summary>
        /// Returns None when there is no CAN interface, and ignores writes in that case. It raises
        /// no PropertyChanged itself; only the bool wrappers above notify the view.
        /// </summary>
        public CAN_MaskRecordingWaveformsAndEnvelopes MaskSynchronousRecordingWaveformsAndEnvelopes
        {
            get { return CAN != null ? CAN.MaskSynchronousRecordingWaveformsAndEnvelopes : CAN_MaskRecordingWaveformsAndEnvelopes.None; }
            set
            {
                if (CAN == null)
                    return;

                CAN.MaskSynchronousRecordingWaveformsAndEnvelopes = value;
            }
        }

        /// <summary>
        /// Evaluated on every access: it takes the first interface whose SelectInterface is CAN.
        /// The result is null if there is no controller, if InterfacesCan returns null, or if no
        /// interface matches.
        /// </summary>
        private InterfaceCAN CAN
        {
            get { return Controller?.InterfacesCan()?.FirstOrDefault(o => o.SelectInterface == KP_Interface.CAN); }
        }

        /// <summary>
        /// The mask for sending commands. It reads None without a Config and silently ignores
        /// writes then. It raises no notification; the Group*ForSent wrappers do that per bit.
        /// </summary>
        public OscillogramsNumericGroup MaskSending
        {
            get { return Config != null ? Config.GroupMaskForSendingCommand : OscillogramsNumericGroup.None; }
            set
            {
                if (Config == null) return;
                Config.GroupMaskForSendingCommand = value;
            }
        }

        /// <summary>
        /// Group1ForSent through Group16ForSent share one pattern: each reads a single group flag
        /// with HasFlag, and writes by passing the current mask and the new state through
        /// GetUpdatedMaskActivity. Each write replaces the whole mask and then notifies under the
        /// wrapper's own name.
        /// </summary>
        public bool Group1ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group1); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group1);
                RaisePropertyChanged(() => Group1ForSent);
            }
        }

        public bool Group2ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group2); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group2);
                RaisePropertyChanged(() => Group2ForSent);
            }
        }

        public bool Group3ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group3); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group3);
                RaisePropertyChanged(() => Group3ForSent);
            }
        }

        public bool Group4ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group4); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group4);
                RaisePropertyChanged(() => Group4ForSent);
            }
        }

        public bool Group5ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group5); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group5);
                RaisePropertyChanged(() => Group5ForSent);
            }
        }

        public bool Group6ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group6); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group6);
                RaisePropertyChanged(() => Group6ForSent);
            }
        }

        public bool Group7ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group7); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group7);
                RaisePropertyChanged(() => Group7ForSent);
            }
        }

        public bool Group8ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group8); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group8);
                RaisePropertyChanged(() => Group8ForSent);
            }
        }

        public bool Group9ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group9); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group9);
                RaisePropertyChanged(() => Group9ForSent);
            }
        }

        public bool Group10ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group10); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group10);
                RaisePropertyChanged(() => Group10ForSent);
            }
        }

        public bool Group11ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group11); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group11);
                RaisePropertyChanged(() => Group11ForSent);
            }
        }

        public bool Group12ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group12); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group12);
                RaisePropertyChanged(() => Group12ForSent);
            }
        }

        public bool Group13ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group13); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group13);
                RaisePropertyChanged(() => Group13ForSent);
            }
        }

        public bool Group14ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group14); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group14);
                RaisePropertyChanged(() => Group14ForSent);
            }
        }

        public bool Group15ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group15); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group15);
                RaisePropertyChanged(() => Group15ForSent);
            }
        }

        public bool Group16ForSent
        {
            get { return MaskSending.HasFlag(OscillogramsNumericGroup.Group16); }
            set
            {
                MaskSending = GetUpdatedMaskActivity(MaskSending, value, OscillogramsNumericGroup.Group16);
                RaisePropertyChanged(() => Group16ForSent);
            }
        }

        /// <summary>
        /// Mirrors MaskSending for the reception command mask, with None as the fallback and writes
        /// ignored when Config is null.
        /// </summary>
        public OscillogramsNumericGroup MaskReception
        {
            get { return Config != null ? Config.GroupMaskForReceptionCommand : OscillogramsNumericGroup.None; }
            set
            {
                if (Config == null) return;
                Config.GroupMaskForReceptionCommand = value;
            }
        }

        /// <summary>
        /// Group1ForReception through Group16ForReception follow the same single-flag read and
        /// update pattern as the sending wrappers, but operate on MaskReception.
        /// </summary>
        public bool Group1ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group1); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group1);
                RaisePropertyChanged(() => Group1ForReception);
            }
        }

        public bool Group2ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group2); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group2);
                RaisePropertyChanged(() => Group2ForReception);
            }
        }

        public bool Group3ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group3); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group3);
                RaisePropertyChanged(() => Group3ForReception);
            }
        }

        public bool Group4ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group4); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group4);
                RaisePropertyChanged(() => Group4ForReception);
            }
        }

        public bool Group5ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group5); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group5);
                RaisePropertyChanged(() => Group5ForReception);
            }
        }

        public bool Group6ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group6); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group6);
                RaisePropertyChanged(() => Group6ForReception);
            }
        }

        public bool Group7ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group7); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group7);
                RaisePropertyChanged(() => Group7ForReception);
            }
        }

        public bool Group8ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group8); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group8);
                RaisePropertyChanged(() => Group8ForReception);
            }
        }

        public bool Group9ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group9); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group9);
                RaisePropertyChanged(() => Group9ForReception);
            }
        }

        public bool Group10ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group10); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group10);
                RaisePropertyChanged(() => Group10ForReception);
            }
        }

        public bool Group11ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group11); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group11);
                RaisePropertyChanged(() => Group11ForReception);
            }
        }

        public bool Group12ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group12); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group12);
                RaisePropertyChanged(() => Group12ForReception);
            }
        }

        public bool Group13ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group13); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group13);
                RaisePropertyChanged(() => Group13ForReception);
            }
        }

        public bool Group14ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group14); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group14);
                RaisePropertyChanged(() => Group14ForReception);
            }
        }

        public bool Group15ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group15); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group15);
                RaisePropertyChanged(() => Group15ForReception);
            }
        }

        public bool Group16ForReception
        {
            get { return MaskReception.HasFlag(OscillogramsNumericGroup.Group16); }
            set
            {
                MaskReception = GetUpdatedMaskActivity(MaskReception, value, OscillogramsNumericGroup.Group16);
                RaisePropertyChanged(() => Group16ForReception);
            }
        }

        /// <summary>
        /// Setting uses OR, so setting an already-set group leaves the mask unchanged. Clearing
        /// subtracts the group only when HasFlag confirms it is present, so its bits are already in
        /// the mask and the subtraction removes just those bits. For example, Group1|Group3 cleared
        /// of Group3 gives Group1, and clearing Group2 from it leaves Group1 as is.
        /// </summary>
        private OscillogramsNumericGroup GetUpdatedMaskActivity(OscillogramsNumericGroup mask, bool active,
            OscillogramsNumericGroup group)
        {
            if (active)
                mask |= group;
            else if (mask.HasFlag(group))
                mask -= group;

            return mask;
        }

        /// <summary>
        /// These four descriptor getters have no null-conditional, so they throw without a selected
        /// controller. The constructor uses them only to attach change handlers.
        /// </summary>
        public IPropertyBase OscFrequencyProp
        {
            get { return Controller.Oscillography.Properties.Frequency; }
        }

        public IPropertyBase OscBitsProp
        {
            get { return Controller.Oscillography.Properties.DataBits; }
        }

        public IPropertyBase OscDurationProp
        {
            get { return Controller.Oscillography.Oscillogram.Properties.DurationRecordingToFileMS; }
        }

        public IPropertyBase RmsDurationProp
        {
            get { return Controller.Oscillography.Envelope.Properties.DurationRecordingToFileMS; }
        }

        public Controller Controller
        {
            // Read live on every access, so a change of selection in Component is seen immediately
            // by every getter and setter on this page.
            get { return Component.SelectedController; }
        }

        /// <summary>
        /// Builds an OscillogramInfo from the channel count, the frequency passed as numSamples,
        /// the duration in ms and the sample width. It then takes OscBinSize in bytes and converts
        /// it to KB with BytesToKBytes. MaxCountOscillograms passes 6 channels explicitly, which
        /// matches the default.
        /// </summary>
        private double OscSizeKb(SampleBits oscBits, uint oscFrequency, int durationMS, uint numChannels = 6)
        {
            return
                new OscillogramInfo(numChannels: numChannels,
                    numSamples: oscFrequency,
                    durationMS: durationMS,
                    sampleBits: oscBits).OscBinSize().BytesToKBytes();
        }

        /// <summary>
        /// Only duration and channel count vary here: numSamples is fixed at 50 and samples are
        /// fixed at 16 bits. The size comes from RmsBinSize rather than OscBinSize, so envelope and
        /// oscillogram sizes follow different formulas in OscillogramInfo.
        /// </summary>
        private double RmsSizeKb(int durationMS, uint numChannels = 6)
        {
            return new OscillogramInfo(
                numChannels: numChannels,
                numSamples: 50,
                durationMS: durationMS,
                sampleBits: SampleBits.E16).RmsBinSize().BytesToKBytes();
        }

        /// <summary>
        /// Ignores its sender and arguments and serves every subscription made in the constructor.
        /// Raising the one combined string is enough for the view to reread both counts, because
        /// the string re-evaluates MaxCountOscillograms and MaxCountEnvelopes on each read.
        /// </summary>
        private void Oscillography_PropertiesChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => MaxCountOscillogramsAndEnvelopes);
        }
    }
}
