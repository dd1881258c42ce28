/*
 * Backs the accounting settings page of one meter. It exposes the meter's CEE delivery settings,
 * transformation coefficients, energy and tariff flags and CEE identifier as bindable properties,
 * and their setters write straight through to the Meter behind the AgentMeter. Five delivery flag
 * fields on Device.CEE form the shared state: power profile 1, power profile 2, year, day and
 * month. The checkbox properties read across all five fields, while each combo or multi-select
 * property owns one field and re-raises the others after it writes. The constructor subscribes to
 * parameter and accounting-mode events and runs two handlers once to seed derived state. On Linux
 * controllers it also builds extra list items and a multi-select for profile 1, and Cleanup
 * removes the same subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dialogs;
using Grid;
using PropertyType = Grid.PropertyType;
using GalaSoft.MvvmLight.Command;
using NLog;
using Melnoro.IKPBasis.CEE;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.DialogViewModels;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Utils;
using CommonResources = Common.Strings.Properties.Resources;
using Orientation = System.Windows.Controls.Orientation;
using OPCBase;

namespace Melnoro.ViewModel.PageViewModels.Accounting
{
    /// <summary>
    /// Page view model for PageID.MeterAccountingConfig. Most setters change the Meter's CEE data
    /// at once instead of holding edits until a save.
    /// </summary>
    public class MeterAccountingConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Composite format for the channel labels: a name "A" and an abbreviation "B" give "A
        /// (B)".
        /// </summary>
        private const string _templateNameAbbrv = "{0} ({1})";

        /// <summary>
        /// Agent wrapper of the meter. The Device property casts its Device to Meter, and the ID
        /// commands read and change its ID_CEE.
        /// </summary>
        private readonly AgentMeter _meter;

        /// <summary>
        /// Backing fields for the commands. Each command is built on the first read of its property
        /// and then reused.
        /// </summary>
        private ICommand _clearCommand;

        private ICommand _changeCommand;

        public PropertyListViewModel ProfilesParameters { get; }

        public CheckBoxPropertyListViewModel EnergyParameters { get; }

        public CheckBoxPropertyListViewModel TariffsPatameters { get; }

        public CheckBoxPropertyListViewModel IndicationQuerysParameters { get; }

        public TransformationCoefficientsViewModel TransformationCoefficients { get; }

        /// <summary>
        /// Falls back to AIISKUE when the meter, its controller or the controller's accounting
        /// object is missing, so the mode flags below can still be evaluated.
        /// </summary>
        public CEE_Mode AccountingMode => (_meter == null || _meter.Controller == null || _meter.Controller.Accounting == null) ? CEE_Mode.AIISKUE : _meter.Controller.Accounting.AccountingMode;

        /// <summary>
        /// On QNX this is true whatever the accounting mode. The Linux and RRE flags below both
        /// require a Linux controller, so on QNX IsRREMode is always false.
        /// </summary>
        public bool IsAIISMode => AccountingMode == CEE_Mode.AIISKUE || DeviceOnQNX;

        public bool IsAIISModeLinux => AccountingMode == CEE_Mode.AIISKUE && DeviceOnLinux;
        
        public bool IsRREMode => AccountingMode == CEE_Mode.RRE && DeviceOnLinux;

        /// <summary>
        /// True only when the meter's parent is a Controller that reports OnLinux(). A meter
        /// without a Controller parent counts as QNX through DeviceOnQNX.
        /// </summary>
        public bool DeviceOnLinux
        {
            get
            {
                if (!(Device.Parent is Controller controller))
                {
                    return false;
                }
                return controller.OnLinux();
            }
        }

        public bool DeviceOnQNX => !DeviceOnLinux;

        /// <summary>
        /// Header labels for the profile channels, each built from a resource name and its
        /// abbreviation with the template above.
        /// </summary>
        public string Profile1ChannelStr => string.Format(_templateNameAbbrv, Resources.PowerProfile1, Resources.PowerProfile1_Abbrv);

        public string Profile2ChannelStr => string.Format(_templateNameAbbrv, Resources.PowerProfile2, Resources.PowerProfile2_Abbrv);

        public string Profile3ChannelStr => string.Format(_templateNameAbbrv, Resources.PowerProfile3, Resources.PowerProfile3_Abbrv);

        public string DailyProfileChannelStr => string.Format(_templateNameAbbrv, Resources.DailyProfile, Resources.DailyProfile_Abbrv);

        public string MonthlyProfileChannelStr => string.Format(_templateNameAbbrv, Resources.MonthlyProfile, Resources.MonthlyProfile_Abbrv);

        /// <summary>
        /// Checked when any channel carries the half-hour profile 1 flag. Setting it true replaces
        /// the whole channel 1 flag set with that single flag. Setting it false strips the Profile1
        /// type from all five channels through SetBillingTypes.
        /// </summary>
        public bool PowerProfile1Only
        {
            get
            {
                return CheckDeliveryOnChannels(CEE_Delivery.Profile30MinCEE1);
            }
            set
            {
                if (!value)
                {
                    SetBillingTypes(value: false, CEE_DeliveryType.Profile1);
                }
                else
                {
                    // This is an assignment, not an OR, so any other data chosen for channel 1 is
                    // dropped.
                    Device.CEE.DeliveryPowerProfile1 = CEE_Delivery.Profile30MinCEE1;
                    Profile1_RefreshSelected();
                    // RRE mode allows only one of the two half-hour profiles. The false setter of
                    // PowerProfile2Only removes Profile2 from every channel.
                    if (IsRREMode && PowerProfile2Only)
                    {
                        PowerProfile2Only = false;
                        RaisePropertyChanged(() => PowerProfile2Only);
                    }
                }
                // Both channel selections depend on these flags, so both combos are re-read
                // whichever branch ran.
                RaisePropertyChanged(() => Profile1_Selected);
                RaisePropertyChanged(() => Profile2_Selected);
            }
        }

        /// <summary>
        /// Mirror of PowerProfile1Only for the profile 2 flag and channel 2. In RRE mode, turning
        /// it on turns PowerProfile1Only off.
        /// </summary>
        public bool PowerProfile2Only
        {
            get
            {
                return CheckDeliveryOnChannels(CEE_Delivery.Profile30MinCEE2);
            }
            set
            {
                if (!value)
                {
                    SetBillingTypes(value: false, CEE_DeliveryType.Profile2);
                }
                else
                {
                    // Channel 2 flags now hold profile 2 alone, so the channel 2 combo is re-read.
                    Device.CEE.DeliveryPowerProfile2 = CEE_Delivery.Profile30MinCEE2;
                    RaisePropertyChanged(() => Profile2_SelectedItem);
                    if (IsRREMode && PowerProfile1Only)
                    {
                        PowerProfile1Only = false;
                        RaisePropertyChanged(() => PowerProfile1Only);
                    }
                }
                RaisePropertyChanged(() => Profile1_Selected);
                RaisePropertyChanged(() => Profile2_Selected);
            }
        }

        /// <summary>
        /// Checked when any channel carries the cumulative CEE flag. True writes that flag alone
        /// into the year channel, and false removes the Year type from all channels. No mutual
        /// exclusion with other settings applies here.
        /// </summary>
        public bool InquireYearProfOnly
        {
            get
            {
                return CheckDeliveryOnChannels(CEE_Delivery.CumCEE);
            }
            set
            {
                if (!value)
                {
                    SetBillingTypes(value: false, CEE_DeliveryType.Year);
                }
                else
                {
                    Device.CEE.DeliveryYearProfile = CEE_Delivery.CumCEE;
                    RaisePropertyChanged(() => BillingYear_SelectedItem);
                }
            }
        }

        /// <summary>
        /// Same pattern as InquireYearProfOnly, for the day cumulative flag and the day channel.
        /// </summary>
        public bool InquireDayProfOnly
        {
            get
            {
                return CheckDeliveryOnChannels(CEE_Delivery.DayCum);
            }
            set
            {
                if (!value)
                {
                    SetBillingTypes(value: false, CEE_DeliveryType.Day);
                }
                else
                {
                    Device.CEE.DeliveryDayProfile = CEE_Delivery.DayCum;
                    RaisePropertyChanged(() => BillingDay_SelectedItem);
                }
            }
        }

        /// <summary>
        /// Same pattern as InquireYearProfOnly, for the month cumulative flag and the month
        /// channel.
        /// </summary>
        public bool InquireMonthProfOnly
        {
            get
            {
                return CheckDeliveryOnChannels(CEE_Delivery.MonthCum);
            }
            set
            {
                if (!value)
                {
                    SetBillingTypes(value: false, CEE_DeliveryType.Month);
                }
                else
                {
                    Device.CEE.DeliveryMonthProfile = CEE_Delivery.MonthCum;
                    RaisePropertyChanged(() => BillingMonth_SelectedItem);
                }
            }
        }

        /// <summary>
        /// Mirrors Device.UseAccounting. The parameter's own Changed event also raises this name,
        /// so edits made elsewhere reach the view.
        /// </summary>
        public bool IsEnabledAccounting
        {
            get
            {
                return Device.UseAccounting;
            }
            set
            {
                Device.UseAccounting = value;
                RaisePropertyChanged("IsEnabledAccounting");
            }
        }

        /// <summary>
        /// ToChannel1 to ToChannel8 pass straight through to the matching Device.CEE flags and
        /// raise no change notification.
        /// </summary>
        public bool ToChannel1
        {
            get
            {
                return Device.CEE.ToChannel1;
            }
            set
            {
                Device.CEE.ToChannel1 = value;
            }
        }

        public bool ToChannel2
        {
            get
            {
                return Device.CEE.ToChannel2;
            }
            set
            {
                Device.CEE.ToChannel2 = value;
            }
        }

        public bool ToChannel3
        {
            get
            {
                return Device.CEE.ToChannel3;
            }
            set
            {
                Device.CEE.ToChannel3 = value;
            }
        }

        public bool ToChannel4
        {
            get
            {
                return Device.CEE.ToChannel4;
            }
            set
            {
                Device.CEE.ToChannel4 = value;
            }
        }

        public bool ToChannel5
        {
            get
            {
                return Device.CEE.ToChannel5;
            }
            set
            {
                Device.CEE.ToChannel5 = value;
            }
        }

        public bool ToChannel6
        {
            get
            {
                return Device.CEE.ToChannel6;
            }
            set
            {
                Device.CEE.ToChannel6 = value;
            }
        }

        public bool ToChannel7
        {
            get
            {
                return Device.CEE.ToChannel7;
            }
            set
            {
                Device.CEE.ToChannel7 = value;
            }
        }

        public bool ToChannel8
        {
            get
            {
                return Device.CEE.ToChannel8;
            }
            set
            {
                Device.CEE.ToChannel8 = value;
            }
        }

        /// <summary>
        /// Built anew on every read, so each binding gets a fresh wrapper of the coefficient mode
        /// parameter.
        /// </summary>
        public PropertyViewModel CoefMode => new PropertyViewModel(Device.Properties.ModeKoeffParameter, CommonResources.Mode + ": ");

        /// <summary>
        /// Also rebuilt on every read. ChangeID takes its Name for the dialog, and Clear takes its
        /// Parameter for InitAddress.
        /// </summary>
        public PropertyViewModel ID_CEE => new PropertyViewModel(_meter.ID_CEEParameter, Resources.IdentIED + ": ");
        
        /// <summary>
        /// Choices for channel 1. The single-select Profile1_Selected uses this list, and on Linux
        /// the multi-select Profile1_SelectedItems is filled from it.
        /// </summary>
        public ObservableCollection<CEE_ComboData> Profile1_Items { get; private set; }

        public CEE_ComboData Profile1_Selected
        {
            get
            {
                // Returns the first item whose delivery flags contain every bit of channel 1's
                // flags. When channel 1 has no bits set, HasFlag matches every item, so the first
                // entry (the Null "do not give up" item) is returned. When nothing matches,
                // FirstOrDefault yields a default CEE_ComboData.
                return Profile1_Items.Where((CEE_ComboData p) => CEEDelivery.DataByDeliveryType(p.Type != CEE_DeliveryType.Null, p.Type).HasFlag(Device.CEE.DeliveryPowerProfile1)).FirstOrDefault();
            }
            set
            {
                CEE_Delivery cEE_Delivery = CEEDelivery.DataByDeliveryType(value.Type != CEE_DeliveryType.Null, value.Type);
                CEE_Delivery deliveryPowerProfile = Device.CEE.DeliveryPowerProfile1;
                Device.CEE.DeliveryPowerProfile1 = cEE_Delivery;
                // If the new flags are already on channel 2, channel 2 takes channel 1's old
                // flags, so the channels swap instead of both carrying the same data. Example:
                // channel 1 holds A and channel 2 holds B; choosing an item that maps to B leaves
                // channel 1 on B and channel 2 on A. A zero result is never swapped, because
                // HasFlag of zero is always true.
                if (cEE_Delivery != 0 && Device.CEE.DeliveryPowerProfile2.HasFlag(cEE_Delivery))
                {
                    Device.CEE.DeliveryPowerProfile2 = deliveryPowerProfile;
                }
                // All four dependent properties are raised because the swap may have changed
                // channel 2 as well.
                RaisePropertyChanged(() => Profile1_Selected);
                RaisePropertyChanged(() => Profile2_Selected);
                RaisePropertyChanged(() => PowerProfile1Only);
                RaisePropertyChanged(() => PowerProfile2Only);
            }
        }
        
        /// <summary>
        /// Linux-only multi-select for channel 1; it is null on QNX. Its CollectionChanged handler
        /// rebuilds the channel 1 flags from the whole selection.
        /// </summary>
        public ObservableCollection<CEE_ComboData> Profile1_SelectedItems { get; set; }

        public ObservableCollection<CEE_ComboData> Profile2_Items { get; private set; }

        /// <summary>
        /// Same lookup and swap as Profile1_Selected, with the roles of the two channels reversed.
        /// </summary>
        public CEE_ComboData Profile2_Selected
        {
            get
            {
                return Profile2_Items.Where((CEE_ComboData p) => CEEDelivery.DataByDeliveryType(p.Type != CEE_DeliveryType.Null, p.Type).HasFlag(Device.CEE.DeliveryPowerProfile2)).FirstOrDefault();
            }
            set
            {
                CEE_Delivery cEE_Delivery = CEEDelivery.DataByDeliveryType(value.Type != CEE_DeliveryType.Null, value.Type);
                CEE_Delivery deliveryPowerProfile = Device.CEE.DeliveryPowerProfile2;
                Device.CEE.DeliveryPowerProfile2 = cEE_Delivery;
                if (cEE_Delivery != 0 && Device.CEE.DeliveryPowerProfile1.HasFlag(cEE_Delivery))
                {
                    Device.CEE.DeliveryPowerProfile1 = deliveryPowerProfile;
                }
                RaisePropertyChanged(() => Profile1_Selected);
                RaisePropertyChanged(() => Profile2_Selected);
                RaisePropertyChanged(() => PowerProfile1Only);
                RaisePropertyChanged(() => PowerProfile2Only);
            }
        }

        /// <summary>
        /// Item shown for channel 2, found by asking of each item whether channel 2's flags cover
        /// its type. When several items match, the Null item is dropped so a real choice wins over
        /// "do not give up". No match gives null.
        /// </summary>
        public CEE_ComboData? Profile2_SelectedItem
        {
            get
            {
                IEnumerable<CEE_ComboData> enumerable = Profile2_Items.Where((CEE_ComboData i) => CEEDelivery.DataByDeliveryType(Device.CEE.DeliveryPowerProfile2, i.Type));
                if (enumerable != null && enumerable.Count() > 1)
                {
                    enumerable = enumerable.Where((CEE_ComboData i) => i.Type != CEE_DeliveryType.Null);
                }
                if (enumerable == null || enumerable.Count() <= 0)
                {
                    return null;
                }
                return enumerable.First();
            }
            set
            {
                // A null selection clears channel 2. Otherwise channel 2 holds exactly the chosen
                // type's flags, and nothing is ORed with the previous value.
                CEE_Delivery cEE_Delivery = CEE_Delivery.None;
                if (value.HasValue)
                {
                    cEE_Delivery |= CEEDelivery.DataByDeliveryType(isConst: true, value.Value.Type);
                }
                Device.CEE.DeliveryPowerProfile2 = cEE_Delivery;
                // The checkbox properties read all channels, so they are re-raised after any
                // channel write.
                Refresh_AllDataOnOneChannelOnly();
            }
        }
        
        /// <summary>
        /// Year channel choices. The list is built only on Linux and stays null on QNX.
        /// </summary>
        public ObservableCollection<CEE_ComboData> BillingYear_Items { get; private set; }

        /// <summary>
        /// Same lookup and setter as Profile2_SelectedItem, applied to the year channel. It returns
        /// null on QNX, where no list exists.
        /// </summary>
        public CEE_ComboData? BillingYear_SelectedItem
        {
            get
            {
                if (BillingYear_Items == null)
                {
                    return null;
                }
                IEnumerable<CEE_ComboData> enumerable = BillingYear_Items.Where((CEE_ComboData i) => CEEDelivery.DataByDeliveryType(Device.CEE.DeliveryYearProfile, i.Type));
                if (enumerable != null && enumerable.Count() > 1)
                {
                    enumerable = enumerable.Where((CEE_ComboData i) => i.Type != CEE_DeliveryType.Null);
                }
                if (enumerable == null || enumerable.Count() <= 0)
                {
                    return null;
                }
                return enumerable.First();
            }
            set
            {
                CEE_Delivery cEE_Delivery = CEE_Delivery.None;
                if (value.HasValue)
                {
                    cEE_Delivery |= CEEDelivery.DataByDeliveryType(isConst: true, value.Value.Type);
                }
                Device.CEE.DeliveryYearProfile = cEE_Delivery;
                Refresh_AllDataOnOneChannelOnly();
            }
        }
        
        /// <summary>
        /// Month channel choices on Linux: the Null entry plus any Month-typed entry.
        /// </summary>
        public ObservableCollection<CEE_ComboData> BillingMonth_Items { get; private set; }

        public CEE_ComboData? BillingMonth_SelectedItem
        {
            get
            {
                // BillingYear_Items is created in the same Linux-only branch as this list, so its
                // null check stands for the QNX case.
                if (BillingYear_Items == null)
                {
                    return null;
                }
                IEnumerable<CEE_ComboData> enumerable = BillingMonth_Items.Where((CEE_ComboData i) => CEEDelivery.DataByDeliveryType(Device.CEE.DeliveryMonthProfile, i.Type));
                if (enumerable != null && enumerable.Count() > 1)
                {
                    enumerable = enumerable.Where((CEE_ComboData i) => i.Type != CEE_DeliveryType.Null);
                }
                if (enumerable == null || enumerable.Count() <= 0)
                {
                    return null;
                }
                return enumerable.First();
            }
            set
            {
                CEE_Delivery cEE_Delivery = CEE_Delivery.None;
                if (value.HasValue)
                {
                    cEE_Delivery |= CEEDelivery.DataByDeliveryType(isConst: true, value.Value.Type);
                }
                Device.CEE.DeliveryMonthProfile = cEE_Delivery;
                Refresh_AllDataOnOneChannelOnly();
            }
        }

        /// <summary>
        /// Day channel choices on Linux: the Null entry plus any Day-typed entry.
        /// </summary>
        public ObservableCollection<CEE_ComboData> BillingDay_Items { get; private set; }

        public CEE_ComboData? BillingDay_SelectedItem
        {
            get
            {
                // As in the month getter, a null year list marks QNX, where none of the billing
                // lists exist.
                if (BillingYear_Items == null)
                {
                    return null;
                }
                IEnumerable<CEE_ComboData> enumerable = BillingDay_Items.Where((CEE_ComboData i) => CEEDelivery.DataByDeliveryType(Device.CEE.DeliveryDayProfile, i.Type));
                if (enumerable != null && enumerable.Count() > 1)
                {
                    enumerable = enumerable.Where((CEE_ComboData i) => i.Type != CEE_DeliveryType.Null);
                }
                if (enumerable == null || enumerable.Count() <= 0)
                {
                    return null;
                }
                return enumerable.First();
            }
            set
            {
                CEE_Delivery cEE_Delivery = CEE_Delivery.None;
                if (value.HasValue)
                {
                    cEE_Delivery |= CEEDelivery.DataByDeliveryType(isConst: true, value.Value.Type);
                }
                Device.CEE.DeliveryDayProfile = cEE_Delivery;
                Refresh_AllDataOnOneChannelOnly();
            }
        }
        
        /// <summary>
        /// Opens the ID change dialog through ChangeID.
        /// </summary>
        public ICommand ChangeCommand => _changeCommand ?? (_changeCommand = new MelnoroCommand(delegate
        {
            ChangeID();
        }));

        /// <summary>
        /// Resets the CEE ID from the identifier parameter through Clear and logs the old and new
        /// values.
        /// </summary>
        public ICommand ClearCommand => _clearCommand ?? (_clearCommand = new MelnoroCommand(delegate
        {
            Clear();
        }));

        /// <summary>
        /// Gate for Profile1_SelectedItems_CollectionChanged. It is false while
        /// Profile1_RefreshSelected rebuilds the selection, so the Clear and Add events fired there
        /// are not written back to channel 1 as a partial selection.
        /// </summary>
        private bool _profile1_changed;

        /// <summary>
        /// Direct cast, so a device that is not a Meter throws InvalidCastException here, whereas
        /// ChangeID checks with as.
        /// </summary>
        private Meter Device => (Meter)_meter.Device;

        /// <summary>
        /// Removes each subscription the constructor made, with the same null checks. The selection
        /// handler is removed only when DeviceOnLinux is true, matching the constructor branch that
        /// added it.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();
            if (_meter?.Controller?.Accounting?.Properties?.AccountingMode != null)
            {
                ((IPropertyBaseEvents)_meter.Controller.Accounting.Properties.AccountingMode).Changed -= AccountingMode_Changed;
            }
            if (Device.Properties.ModeKoeffParameter != null)
            {
                Device.Properties.ModeKoeffParameter.Changed -= ModeKoeff_Changed;
            }
            if (Device.Properties.UseAccountingParameter != null)
            {
                Device.Properties.UseAccountingParameter.Changed -= UseAccountingParameter_Changed;
            }
            Device.PropertiesChanged -= MeterConfig_PropertiesChanged;
            if (DeviceOnLinux && Profile1_SelectedItems != null)
            {
                Profile1_SelectedItems.CollectionChanged -= Profile1_SelectedItems_CollectionChanged;
            }
        }
        
        internal override PageID ID => PageID.MeterAccountingConfig;

        /// <summary>
        /// This page has nothing to navigate to, so the call is ignored.
        /// </summary>
        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        /// <summary>
        /// Supported only for this page's own tag. The default Empty tag returns false.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.Empty)
        {
            return tagID == Function;
        }

        public override TagID Function => TagID.MeterAccountingConfig;
        
        /// <summary>
        /// Order matters here. The accounting-mode handler runs once right away to apply the RRE
        /// rule, and ModeKoeff_Changed is called only after TransformationCoefficients exists,
        /// because it writes IsEnabled on it.
        /// </summary>
        public MeterAccountingConfigViewModel(AgentMeter meter)
        {
            _meter = meter;
            if (_meter?.Controller?.Accounting?.Properties?.AccountingMode != null)
            {
                ((IPropertyBaseEvents)_meter.Controller.Accounting.Properties.AccountingMode).Changed += AccountingMode_Changed;
            }
            // Applies the RRE exclusion to the stored flags at load. Profile1_SelectedItems is
            // still null here, so the profile 1 refresh inside the setter returns early.
            AccountingMode_Changed(null, null);
            if (Device.Properties.ModeKoeffParameter != null)
            {
                Device.Properties.ModeKoeffParameter.Changed += ModeKoeff_Changed;
            }
            if (Device.Properties.UseAccountingParameter != null)
            {
                Device.Properties.UseAccountingParameter.Changed += UseAccountingParameter_Changed;
            }
            Device.PropertiesChanged += MeterConfig_PropertiesChanged;
            TransformationCoefficients = new TransformationCoefficientsViewModel(Device)
            {
                IsVisible = true
            };
            // Sets the initial enabled state of the coefficients, since the event only reports
            // later changes.
            ModeKoeff_Changed(null, null);
            ProfilesParameters = new PropertyListViewModel(_meter);
            ProfilesParameters.AddParameter(Device.Properties.PeriodProfileTUParameter, Resources.SecondProfilePeriod);
            ProfilesParameters.AddParameter(Device.Properties.Profile2WriteArhivParameter, Resources.Profile2WriteArhiv);
            EnergyParameters = new CheckBoxPropertyListViewModel(_meter, Orientation.Horizontal);
            if (Device.Properties.Energy1Parameter != null)
            {
                // Each energy checkbox is added when its parameter exists, but it is shown only
                // when the CEE reports that energy as supported.
                EnergyParameters.AddParameter(Device.Properties.Energy1Parameter, CommonResources.PE).Visible = Device.CEE.EnergySupported1;
            }
            if (Device.Properties.Energy2Parameter != null)
            {
                EnergyParameters.AddParameter(Device.Properties.Energy2Parameter, CommonResources.PI).Visible = Device.CEE.EnergySupported2;
            }
            if (Device.Properties.Energy3Parameter != null)
            {
                EnergyParameters.AddParameter(Device.Properties.Energy3Parameter, CommonResources.QE).Visible = Device.CEE.EnergySupported3;
            }
            if (Device.Properties.Energy4Parameter != null)
            {
                EnergyParameters.AddParameter(Device.Properties.Energy4Parameter, CommonResources.QI).Visible = Device.CEE.EnergySupported4;
            }
            TariffsPatameters = new CheckBoxPropertyListViewModel(_meter);
            if (Device.Properties.Tarif1Parameter != null)
            {
                TariffsPatameters.AddParameter(Device.Properties.Tarif1Parameter, CommonResources.Tariff + " 1");
            }
            if (Device.Properties.Tarif2Parameter != null)
            {
                TariffsPatameters.AddParameter(Device.Properties.Tarif2Parameter, CommonResources.Tariff + " 2");
            }
            if (Device.Properties.Tarif3Parameter != null)
            {
                TariffsPatameters.AddParameter(Device.Properties.Tarif3Parameter, CommonResources.Tariff + " 3");
            }
            if (Device.Properties.Tarif4Parameter != null)
            {
                TariffsPatameters.AddParameter(Device.Properties.Tarif4Parameter, CommonResources.Tariff + " 4");
            }
            // Base choices for every controller: not delivered, profile 1 and profile 2.
            var billingTypes = new ObservableCollection<CEE_ComboData>
            {
                new CEE_ComboData(Resources.DoNotGiveUp, string.Empty, CEE_DeliveryType.Null),
                
                new CEE_ComboData(Resources.PowerProfile1, Resources.PowerProfile1_Abbrv, CEE_DeliveryType.Profile1),
                
                new CEE_ComboData(Resources.PowerProfile2, Resources.PowerProfile2_Abbrv, CEE_DeliveryType.Profile2)
            };
            if (DeviceOnLinux)
            {
                // Linux controllers get two more entries. The PowerProfile3 label is paired with
                // the Year delivery type, and PowerProfile4 with Profile4.
                billingTypes.Add(new CEE_ComboData(Resources.PowerProfile3, Resources.PowerProfile3_Abbrv, CEE_DeliveryType.Year));
                billingTypes.Add(new CEE_ComboData(Resources.PowerProfile4, Resources.PowerProfile4_Abbrv, CEE_DeliveryType.Profile4));
            }
            // Each channel gets its own collection, so adding to or removing from one does not
            // change the other.
            Profile1_Items = new ObservableCollection<CEE_ComboData>(billingTypes);
            Profile2_Items = new ObservableCollection<CEE_ComboData>(billingTypes);
            if (DeviceOnLinux)
            {
                // The year list keeps every entry except Day and Month types.
                BillingYear_Items = new ObservableCollection<CEE_ComboData>(from cd in billingTypes
                                                                            where cd.Type != CEE_DeliveryType.Day && cd.Type != CEE_DeliveryType.Month
                                                                            select cd);
                BillingMonth_Items = new ObservableCollection<CEE_ComboData>(from cd in billingTypes
                                                                             where cd.Type == CEE_DeliveryType.Null || cd.Type == CEE_DeliveryType.Month
                                                                             select cd);
                BillingDay_Items = new ObservableCollection<CEE_ComboData>(from cd in billingTypes
                                                                           where cd.Type == CEE_DeliveryType.Null || cd.Type == CEE_DeliveryType.Day
                                                                           select cd);
                // The multi-select is filled from the current channel 1 flags before the handler
                // is attached, so loading does not write back to the device. The gate is opened
                // only after that.
                Profile1_SelectedItems = new ObservableCollection<CEE_ComboData>();
                Refresh_AllSelectedBillingTypes();
                _profile1_changed = true;
                Profile1_SelectedItems.CollectionChanged += Profile1_SelectedItems_CollectionChanged;
            }
        }

        /// <summary>
        /// In RRE mode profile 1 and profile 2 may not both be delivered. When both are, setting
        /// PowerProfile1Only puts profile 1 alone on channel 1, and its setter then removes profile
        /// 2 from every channel.
        /// </summary>
        private void AccountingMode_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            if (IsRREMode && PowerProfile1Only && PowerProfile2Only)
            {
                PowerProfile1Only = true;
            }
        }

        private void MeterConfig_PropertiesChanged(object sender, EventArgs e)
        {
            // Passes any meter property change on to the ServiceViewModel instance through
            // OnPropertyChanged.
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
        }

        private void SetBillingTypes(bool value, CEE_DeliveryType type)
        {
            // Applies the same type update to all five channel flag fields and then re-reads every
            // selection. The callers here pass false, which removes one type everywhere.
            Device.CEE.DeliveryPowerProfile1 = CEEDelivery.UpdateDataByDeliveryType(Device.CEE.DeliveryPowerProfile1, value, type);
            Device.CEE.DeliveryPowerProfile2 = CEEDelivery.UpdateDataByDeliveryType(Device.CEE.DeliveryPowerProfile2, value, type);
            Device.CEE.DeliveryYearProfile = CEEDelivery.UpdateDataByDeliveryType(Device.CEE.DeliveryYearProfile, value, type);
            Device.CEE.DeliveryDayProfile = CEEDelivery.UpdateDataByDeliveryType(Device.CEE.DeliveryDayProfile, value, type);
            Device.CEE.DeliveryMonthProfile = CEEDelivery.UpdateDataByDeliveryType(Device.CEE.DeliveryMonthProfile, value, type);
            Refresh_AllSelectedBillingTypes();
        }

        private bool CheckDeliveryOnChannels(CEE_Delivery delivery)
        {
            // True when any channel holds every bit of the given flag. The year channel is checked
            // only on Linux, where its list exists. Example: on QNX, a flag set only in
            // DeliveryYearProfile reports false.
            var flag = Device.CEE.DeliveryPowerProfile1.HasFlag(delivery) || 
                       Device.CEE.DeliveryPowerProfile2.HasFlag(delivery) || 
                       Device.CEE.DeliveryDayProfile.HasFlag(delivery) || 
                       Device.CEE.DeliveryMonthProfile.HasFlag(delivery);
            if (!flag && DeviceOnLinux)
            {
                flag = Device.CEE.DeliveryYearProfile.HasFlag(delivery);
            }
            return flag;
        }
        
        private void Refresh_AllDataOnOneChannelOnly()
        {
            // The "only" checkboxes read all channels at once, so a write to any single channel
            // re-raises all five.
            RaisePropertyChanged(() => PowerProfile1Only);
            RaisePropertyChanged(() => PowerProfile2Only);
            RaisePropertyChanged(() => InquireYearProfOnly);
            RaisePropertyChanged(() => InquireDayProfOnly);
            RaisePropertyChanged(() => InquireMonthProfOnly);
        }
        
        private void Refresh_AllSelectedBillingTypes()
        {
            // Re-reads channel 1 (the multi-select on Linux) and raises the selections of the four
            // other channels.
            Profile1_RefreshSelected();
            RaisePropertyChanged(() => Profile2_SelectedItem);
            RaisePropertyChanged(() => BillingYear_SelectedItem);
            RaisePropertyChanged(() => BillingDay_SelectedItem);
            RaisePropertyChanged(() => BillingMonth_SelectedItem);
        }

        private void Profile1_RefreshSelected()
        {
            // Does nothing on QNX, where the multi-select is null.
            if (Profile1_SelectedItems == null)
            {
                return;
            }
            // Rebuilds the selection from the items whose types channel 1's flags cover. Example:
            // flags covering both profile 1 and profile 2 select both entries.
            var enumerable = Profile1_Items.Where((CEE_ComboData i) => CEEDelivery.DataByDeliveryType(Device.CEE.DeliveryPowerProfile1, i.Type));
            _profile1_changed = false;
            Profile1_SelectedItems.Clear();
            foreach (CEE_ComboData item in enumerable)
            {
                Profile1_SelectedItems.Add(item);
            }
            _profile1_changed = true;
            RaisePropertyChanged(() => Profile1_Items);
            RaisePropertyChanged(() => Profile1_SelectedItems);
        }

        private void Profile1_SelectedItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignores the events raised while Profile1_RefreshSelected is rebuilding the list.
            if (!_profile1_changed)
            {
                return;
            }
            // ORs the flags of every selected item into a fresh value and replaces channel 1 with
            // it. An empty selection leaves channel 1 at None.
            var cEE_Delivery = CEE_Delivery.None;
            foreach (var selectedItem in Profile1_SelectedItems)
            {
                cEE_Delivery |= CEEDelivery.DataByDeliveryType(isConst: true, selectedItem.Type);
            }
            Device.CEE.DeliveryPowerProfile1 = cEE_Delivery;
            Refresh_AllDataOnOneChannelOnly();
        }

        private void ModeKoeff_Changed(object sender, EventArgs e)
        {
            // The coefficient inputs are editable only in Transformation mode, and a missing
            // Device.CEE disables them.
            TransformationCoefficients.IsEnabled = Device?.CEE != null && Device.CEE.ModeKoeff == CEE_Coef.Transformation;
        }

        private void UseAccountingParameter_Changed(object sender, ParameterChangedEventArgs e)
        {
            // Keeps the checkbox in step when UseAccounting changes outside this page.
            RaisePropertyChanged("IsEnabledAccounting");
        }

        private void ChangeID()
        {
            var meter = _meter.Device as Meter;
            if (meter == null)
            {
                return;
            }
            // The dialog opens with the current ID. The device is asked to change the ID only
            // after OK with a different value. A false result from ChangeIdentificatorsCEE shows a
            // warning that names the requested ID. Cancel or an unchanged value does nothing.
            var value = _meter.ID_CEE;
            var changeIntValueViewModel = new ChangeIntValueViewModel(value, 1, 1000, ID_CEE.Name);
            if (Dialogs.Service.ShowModal(ViewModelLocator.Instance.CurrentMainVM, changeIntValueViewModel, CommonResources.Change, MessageBoxButton.OKCancel) == MessageBoxResult.OK && _meter.ID_CEE != changeIntValueViewModel.Value && !meter.ChangeIdentificatorsCEE(changeIntValueViewModel.Value))
            {
                DialogServiceExtentions.MessageBox(string.Format(Resources.IdChangingAlreadyUse, changeIntValueViewModel.Value), CommonResources.Change, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.OK);
            }
        }

        private void Clear()
        {
            // The old ID goes into the log text before InitAddress reassigns it from the
            // identifier parameter. The new ID is appended afterwards, and the line is logged at
            // Info level.
            var message = $"Изменения ID в задаче Учета для устройства {_meter}: [ID СЭЭ] = {_meter.ID_CEE} => [Новый ID СЭЭ] =";
            _meter.InitAddress(ID_CEE.Parameter);
            message += _meter.ID_CEE;
            LogManager.GetCurrentClassLogger().Info(message);
        }
    }
}
