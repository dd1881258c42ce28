/*
 * Shows a single debug setting for a radio clock agent: the RadioClock entry of its controller's
 * log properties, labelled with the generic debug caption.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Debug
{
    public class RadioClockDebugConfigViewModel : PageViewModel
    {
        public RadioClockDebugConfigViewModel(AgentRadioClock radioClock)
        {
            if (radioClock == null)
            {
                throw new ArgumentNullException("radioClock");
            }

            // This is the same log property that the controller debug page lists in its common
            // section, but here the list is bound to the radio clock agent.
            Properties = new PropertyListViewModel(radioClock,
                new PropertyViewModel(radioClock.Controller.Log.Properties.RadioClock,
                    global::Common.Strings.Properties.Resources.Debug));
        }

        #region Overrides of ViewModelBase
        internal override PageID ID
        {
            get { return PageID.RadioClockDebugConfig; }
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

        #region Properties

        public PropertyListViewModel Properties { get; private set; }
        #endregion
    }
}
