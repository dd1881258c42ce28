/*
 * Top-level diagnostics page that picks a debug settings view for the selected module and opens a
 * help topic on F1. SelectContentFor tests the module against the controller, server, radio clock
 * and meter types in that order. It returns the page view model for the first match, or an empty
 * page when none fits.
 */
using System.IO;
using System.Windows.Forms;
using System.Windows.Input;

using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Task;
using Melnoro.Strings.Properties;
using Common.Strings;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Properties;
using System.Linq;
using Melnoro.Model.KP.Controllers;
using ModelBase = Melnoro.Model.KP.Base;

namespace Melnoro.ViewModel.PageViewModels.Debug
{
    public class DebugConfigViewModel : ContentViewModel
    {
        private readonly HelpIndex _helpIndex;

        public DebugConfigViewModel(ModelBase module)
            : base(module)
        {
            Title = global::Common.Strings.Properties.Resources.Debug;
            // The same help topic is used by ShowHelp for every module.
            _helpIndex = HelpIndex.DebugInformationLogConfiguring;
        }

        #region Overrides of ViewModelBase

        internal override PageID ID
        {
            get { return PageID.DebugConfig; }
        }

        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
            
        }

        public override bool FunctionSupported(TagID tagID = TagID.All)
        {
            return tagID == Function;
        }

        public override TagID Function
        {
            get { return TagID.FunctionDiagnostics; }
        }
        #endregion

        #region Implementation of IHelpable

        /// <summary>
        /// Acts only on F1. It opens the help file found by combining DocPath with HelpFileName,
        /// and passes the integer value of _helpIndex, as text, as the topic id.
        /// </summary>
        public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath, Settings.Default.HelpFileName),
                              HelpNavigator.TopicId, ((int)_helpIndex).ToString());
            }
        }
        #endregion

        protected override PageViewModel SelectContentFor(ModelBase module)
        {
            var controller = module as Model.KP.Controller;
            if (controller != null)
            {
                return new ControllerDebugConfigViewModel(controller);
            }

            var server = module as AgentServer;
            if (server != null)
            {
                return new ServerDebugConfigViewModel(server);
            }

            var radioClock = module as AgentRadioClock;
            if (radioClock != null)
            {
                return new RadioClockDebugConfigViewModel(radioClock);
            }

            // A meter agent qualifies only when its Device is a Meter, which is the condition
            // ElectricityMeterDebugConfigViewModel checks in its constructor. Any other meter
            // falls through to the empty page.
            var meter = module as AgentMeter;
            if (meter != null && meter.Device is Meter)
            {
                return new ElectricityMeterDebugConfigViewModel(meter);
            }

            return new EmptyPageViewModel();
        }
    }
}
