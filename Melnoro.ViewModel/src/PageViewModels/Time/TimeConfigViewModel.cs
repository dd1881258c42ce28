/*
 * Builds the time-synchronisation page. The constructor sets the title and the help topic, and
 * SelectContentFor picks inner content by module type. Controllers and radio clocks get their own
 * page models. An agent device whose Device is a Meter gets a PropertyListViewModel built here
 * from the meter's time-sync properties. Which rows appear, and whether a range hint is attached,
 * depends on whether the meter's controller runs on Linux and on the meter's station type. Null
 * modules, other agents and non-meter devices get an EmptyPageViewModel.
 */
using Melnoro.ViewModel.PageViewModels;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Main;
using Length = Melnoro.ViewModel.PageViewModels.Length;
using System.Windows.Forms;
using System.Windows.Input;
using System.IO;
using Melnoro.ViewModel.Properties;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace Melnoro.ViewModel.PageViewModels.Time
{
    public class TimeConfigViewModel : ContentViewModel
    {
        /// <summary>
        /// Help topic opened on F1, passed as its numeric value converted to a string.
        /// </summary>
        private readonly HelpIndex _helpIndex;
        #region Constructor

        public TimeConfigViewModel(Base module) : base(module)
        {
            Title = Resources.UniversalTimeSystem;
            _helpIndex = HelpIndex.UniversalTimeSystem;
        }

        #endregion
        
        #region Overrided		
		
        internal override PageID ID
        {
            get { return PageID.TimeConfig; }
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }
        
        public override bool FunctionSupported(  TagID tagID = TagID.TCP__INVALID_TCP_CODE)
        {
            // Only UTC_COMMON_VIEW matches; the default argument returns false.
            return tagID == Function;
        }

        public override TagID Function
        {
            get
            {
                return TagID.UTC_COMMON_VIEW;
            }
        }

        #endregion

        #region Public Methods

        public void ShowHelp(object sender, KeyEventArgs e)
        {
            // Other keys are ignored.
            if (e.Key == Key.F1)
                Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName), HelpNavigator.TopicId, ((int)_helpIndex).ToString());
        }

        #endregion

        #region Overrided Methods

        protected override PageViewModel SelectContentFor(Base module)
        {

            // A null module would fail every type test below and reach the same empty page; this
            // returns it early.
            if (module == null)
                return new EmptyPageViewModel();

            if (module is Controller)
                return new ControllerTimeConfigViewModel((Controller)module);

            if (module is AgentRadioClock)
                return new RadioClockTimeConfigViewModel((AgentRadioClock)module);

            if (module is AgentDevice)
            {
                var agent = module as AgentDevice;

                // A device that is not a Meter leaves meter null and falls through to the empty
                // page at the end.
                var meter = agent.Device as Melnoro.Model.KP.Task.Meter;

                if (meter != null)
                {
                    // Read once from the meter's controller and used for both the range-hint
                    // choice and the sync-period choice.
                    var linux = meter.Controller.OnLinux();

                    // Starts with no rows. The time-sync row is always added first, and the
                    // sync-period row may follow it.
                    var model = new PropertyListViewModel(agent, new PropertyViewModel[] { });

                    // An ASCUE (accounting) meter on a Linux controller gets the same time-sync property with a
                    // "[0..1]" range hint; all other meters get it without one.
                    if (linux && meter.TypeStation == IKPBasis.TypeStation.ASCUE)
                    {
                        model.AddProperties(new[]
                                            {
                                                new PropertyViewModel(meter.Properties.CorrectTime, Resources.TimeSync, Length.Normal, null,false, false, "[0..1]")
                                            });
                    }
                    else
                        model.AddProperties(new[]
                                            {
                                                new PropertyViewModel(meter.Properties.CorrectTime, Resources.TimeSync, Length.Normal, null, false, false)
                                            });


                    // The sync period is offered only when the meter supports it and the property
                    // exists, and on Linux only for an ASDU meter.
                    if (meter.SupportIU && meter.Properties.TimeSyncInterval != null)
                    {
                        // Example: a meter with SupportIU and a TimeSyncInterval. On a Linux
                        // controller as ASCUE, it gets the time-sync row with the [0..1] hint and
                        // no period row. As ASDU on Linux, or off Linux, it gets both rows.
                        if (!linux || (linux && meter.TypeStation == IKPBasis.TypeStation.ASDU))
                            model.AddProperties(new[]
                                                {
                                                    new PropertyViewModel(meter.Properties.TimeSyncInterval, Resources.TimeSyncPeriod, Length.Normal, null, false, false)
                                                });
                    }

                    return model;
                }
            }

            // Also reached by module types that are not agents at all.
            return new EmptyPageViewModel();
        }

        #endregion
    }
}
