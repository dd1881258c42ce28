/*
 * Shows a meter's debug log settings. The telemechanics log is always listed; the accounting log
 * level and the query log are added when the agent supports accounting.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Task;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Debug
{
    public class ElectricityMeterDebugConfigViewModel : PageViewModel
    {
        /// <summary>
        /// Throws ArgumentNullException for a null agent, and also, under the parameter name
        /// device, when the agent's Device is not a Meter.
        /// </summary>
        public ElectricityMeterDebugConfigViewModel(AgentMeter agent)
        {
            if (agent == null)
            {
                throw new ArgumentNullException("agent");
            }

            var meter = agent.Device as Meter;
            if (meter == null)
            {
                throw new ArgumentNullException("device");
            }

            // The label comes from the property's own definition description, or is empty when the
            // meter has no such property.
            Properties = new PropertyListViewModel(meter,
                new PropertyViewModel(meter.Properties.LogTelemechanics,
                    meter.Properties.LogTelemechanics != null
                        ? meter.Properties.LogTelemechanics.Definition.Description
                        : string.Empty)
            );
            // Accounting entries are appended after the telemechanics entry, so the list order is
            // fixed: telemechanics, accounting level, query.
            if (agent.SupportAccounting())
            {
                Properties.AddProperties(
                    new PropertyViewModel(meter.Properties.LogLevelAccounting,
                        meter.Properties.LogLevelAccounting != null
                            ? meter.Properties.LogLevelAccounting.Definition.Description
                            : string.Empty),
                    new PropertyViewModel(meter.Properties.LogQuery, Resources.LogQuery)
                );
            }
        }

        #region Overrides of ViewModelBase
        internal override PageID ID
        {
            get { return PageID.ElectricityMeterDebugConfig; }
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
