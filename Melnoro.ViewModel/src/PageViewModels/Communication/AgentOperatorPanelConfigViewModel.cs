/*
 * Builds the parameters page for an operator-panel agent. The constructor rejects a null agent and
 * takes the agent's ChannelLCD. It wraps four of that panel's properties, each labelled with its
 * definition's description, into a PropertyListViewModel exposed as Content.
 */
using System;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;

namespace Melnoro.ViewModel.PageViewModels.Communication
{
	public class AgentOperatorPanelConfigViewModel : PageViewModel
	{
		public AgentOperatorPanelConfigViewModel(AgentPanelOperator agent)
		{
			if (agent == null)
				throw new ArgumentNullException("agent");

			// Only the title comes from the shared Common resources; the property labels come from
			// each property's own definition.
			Title = global::Common.Strings.Properties.Resources.Parameters;

			var panel = agent.ChannelLCD;
			Content = new PropertyListViewModel(agent,
				new PropertyViewModel(panel.DemoProperty, panel.DemoProperty.Definition.Description),
				new PropertyViewModel(panel.EscToSplashProperty, panel.EscToSplashProperty.Definition.Description),
				new PropertyViewModel(panel.KeyBeepProperty, panel.KeyBeepProperty.Definition.Description),
				new PropertyViewModel(panel.ScrollOneStringProperty, panel.ScrollOneStringProperty.Definition.Description)
				);
		}

		#region PageViewModel

		internal override PageID ID { get { return PageID.AgentOperatorPanelConfig; } }
		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null) { }
		/// <summary>
		/// Function is 0, so this returns true only for the default tag 0.
		/// </summary>
		public override bool FunctionSupported(TagID tagID = 0) { return tagID == Function; }
		public override TagID Function { get { return 0; } }

		#region Property

		public PageViewModel Content { get; private set; }

		#endregion Property

		#endregion PageViewModel
	}
}
