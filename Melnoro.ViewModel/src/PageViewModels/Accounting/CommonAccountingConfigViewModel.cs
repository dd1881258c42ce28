/*
 * Binds the common accounting settings page to a controller. Each property getter reads its entry
 * live from the controller's accounting properties instead of caching it. The constructor attaches
 * one handler to the Changed event of nine of those properties, and Dispose detaches it from the
 * same nine, so the two lists must stay in step when a property is added. On any change, the
 * handler notifies the shared service view model and re-evaluates the polling depth visibility
 * flag. CEE_ComboData is a small value type that formats a name and an optional abbreviation for
 * display.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.IKPBasis.CEE;
using Melnoro.Model.KP.Controllers;

namespace Melnoro.ViewModel.PageViewModels.Accounting
{
    /// <summary>
    /// Page view model for the common accounting parameters; it holds event subscriptions and must
    /// be disposed to release them.
    /// </summary>
    public class CommonAccountingConfigViewModel : PageViewModel, IDisposable
    {
        /// <summary>
        /// Source for every property on this page; the getters dereference it on each read.
        /// </summary>
        private readonly Controller _controller;

        public CommonAccountingConfigViewModel(Controller controller)
        {
            Title = Resources.CommonParameters;

            // Must be assigned before the null checks below, because each property getter reads
            // through _controller.
            _controller = controller;

            // Null properties are skipped. PollingDepthAtInitiallization is not in this list, so
            // edits to it do not reach Property_Changed.
            if (AccountingMode != null)
                ((IPropertyBaseEvents)AccountingMode).Changed += Property_Changed;
            if (EventLogQueryPeriod != null)
                ((IPropertyBaseEvents)EventLogQueryPeriod).Changed += Property_Changed;
            if (DataFormat != null)
                ((IPropertyBaseEvents)DataFormat).Changed += Property_Changed;
            if (CommonDataPriority != null)
                ((IPropertyBaseEvents)CommonDataPriority).Changed += Property_Changed;
            if (AuxDataPriority != null)
                ((IPropertyBaseEvents)AuxDataPriority).Changed += Property_Changed;
            if (CommProfilePriority != null)
                ((IPropertyBaseEvents)CommProfilePriority).Changed += Property_Changed;
            if (TechProfilePriority != null)
                ((IPropertyBaseEvents)TechProfilePriority).Changed += Property_Changed;
            if (IndicationPriority != null)
                ((IPropertyBaseEvents)IndicationPriority).Changed += Property_Changed;
            if (EventsPriority != null)
                ((IPropertyBaseEvents)EventsPriority).Changed += Property_Changed;
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions, reading each property again from the controller
        /// at the moment of disposal.
        /// </summary>
        public void Dispose()
        {
            if (AccountingMode != null)
                ((IPropertyBaseEvents)AccountingMode).Changed -= Property_Changed;
            if (EventLogQueryPeriod != null)
                ((IPropertyBaseEvents)EventLogQueryPeriod).Changed -= Property_Changed;
            if (DataFormat != null)
                ((IPropertyBaseEvents)DataFormat).Changed -= Property_Changed;
            if (CommonDataPriority != null)
                ((IPropertyBaseEvents)CommonDataPriority).Changed -= Property_Changed;
            if (AuxDataPriority != null)
                ((IPropertyBaseEvents)AuxDataPriority).Changed -= Property_Changed;
            if (CommProfilePriority != null)
                ((IPropertyBaseEvents)CommProfilePriority).Changed -= Property_Changed;
            if (TechProfilePriority != null)
                ((IPropertyBaseEvents)TechProfilePriority).Changed -= Property_Changed;
            if (IndicationPriority != null)
                ((IPropertyBaseEvents)IndicationPriority).Changed -= Property_Changed;
            if (EventsPriority != null)
                ((IPropertyBaseEvents)EventsPriority).Changed -= Property_Changed;
        }

        #region Overrides of ViewModelBase
        internal override PageID ID
        {
            get { return PageID.CommonAccountingConfig; }
        }

        /// <summary>
        /// Calls the base implementation first and then Refresh, so the page data is reloaded each
        /// time the page is shown.
        /// </summary>
        public override void Show()
        {
            base.Show();
            Refresh();
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

        /// <summary>
        /// Returns true only when tagID equals Function, which is TagID.Setup.
        /// </summary>
        public override bool FunctionSupported(TagID tagID = TagID.All)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.Setup; }
        }
        #endregion

        public bool AccountingModeOnLinuxSupported
        {
            get { return _controller.SupportAccountingModeOnLinux(); }
        }

        public IPropertyBase AccountingMode
        {
            get { return _controller.Accounting.Properties.AccountingMode; }
        }

        public IPropertyBase PollingDepthAtInitiallization
        {
            get { return _controller.Accounting.Properties.PollingDepthAtInitiallization; }
        }

        public IPropertyBase EventLogQueryPeriod
        {
            get { return _controller.Accounting.Properties.EventLogQueryPeriod; }
        }

        public IPropertyBase DataFormat
        {
            get { return _controller.Accounting.Properties.DataFormat; }
        }

        public IPropertyBase CommonDataPriority
        {
            get { return _controller.Accounting.Properties.CommonDataPriority; }
        }

        public IPropertyBase AuxDataPriority
        {
            get { return _controller.Accounting.Properties.AuxDataPriority; }
        }

        public IPropertyBase CommProfilePriority
        {
            get { return _controller.Accounting.Properties.CommProfilePriority; }
        }

        public IPropertyBase TechProfilePriority
        {
            get { return _controller.Accounting.Properties.TechProfilePriority; }
        }

        public IPropertyBase IndicationPriority
        {
            get { return _controller.Accounting.Properties.IndicationPriority; }
        }

        public IPropertyBase EventsPriority
        {
            get { return _controller.Accounting.Properties.EventsPriority; }
        }

        public bool OnLinux
        {
            get { return _controller.OnLinux(); }
        }

        public bool OnQNX
        {
            get { return _controller.OnQNX(); }
        }

        /// <summary>
        /// True only when the controller runs on Linux, its Accounting object exists, and that
        /// object's AccountingMode equals CEE_Mode.SCHEDULE_WAY. For example, on QNX, or with
        /// Accounting null, it returns false. The mode is read from the Accounting object itself,
        /// not from the AccountingMode property wrapper above.
        /// </summary>
        public bool PollingDepthAtInitiallizationVisible
        {
            get
            {
                if (OnLinux)
                {
                    var accounting = _controller.Accounting;
                    if (accounting == null)
                    {
                        return false;
                    }
                    return  accounting.AccountingMode == CEE_Mode.SCHEDULE_WAY;
                }

                return false;
            }
        }
        /// <summary>
        /// Shared handler for every subscribed property. It tells the service view model that a
        /// property changed and raises a notification for PollingDepthAtInitiallizationVisible,
        /// since a new accounting mode can switch that flag.
        /// </summary>
        private void Property_Changed(object sender, PropertyBaseChangedEventArg e)
        {
            Service.GetInstance<ServiceViewModel>().OnPropertyChanged();
            RaisePropertyChanged(() => PollingDepthAtInitiallizationVisible);
        }
    }

    /// <summary>
    /// Display item that pairs a delivery type with a name and an optional abbreviation; the
    /// setters are private, so values are fixed at construction.
    /// </summary>
    public struct CEE_ComboData
    {
        public string Name { get; private set; }
        /// <summary>
        /// Appends the abbreviation in parentheses when it has non-whitespace text. Name "Active"
        /// with Abbrv "A" gives "Active (A)", while an Abbrv that is null, empty or only spaces
        /// gives just "Active".
        /// </summary>
        public string FullName
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(Abbrv))
                {
                    return Name + " (" + Abbrv + ")";
                }
                return Name;
            }
        }
        /// <summary>
        /// Prefers the abbreviation as the shown value and falls back to Name, using the same
        /// whitespace test as FullName.
        /// </summary>
        public string ValueText
        {
            get
            {
                if(!string.IsNullOrWhiteSpace(Abbrv))
                {
                    return Abbrv;
                }
                return Name;
            }
        }
        public string Abbrv { get; private set; }
        public CEE_DeliveryType Type { get; private set; }

        /// <summary>
        /// Chains to the default constructor so every auto-property backing field is assigned
        /// before the setters run, as C# struct rules require.
        /// </summary>
        public CEE_ComboData(string name, string abbrv, CEE_DeliveryType type)
            : this()
        {
            Name = name;
            Abbrv = abbrv;
            Type = type;
        }
    }
}
