/*
 * Wraps a meter device agent and exposes its IED and CEE identifiers, fixed-address flag and CSV
 * template names, all read through the attached Meter's properties. Address initialization goes
 * through the two InitAddressFrom overloads. Identifier changes are renumbered by the controller,
 * a TIT address change is assigned by the controller, and anything else is passed to the Meter.
 * ChangedInterface rebuilds the model channel when a new interface selection yields a different
 * channel server. Reserve status comes from comparing object Ids with the second agent on the
 * channel.
 */
using Melnoro.IKPBasis.ASUTP;
using Grid;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task;
using Melnoro.Model.Services;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Channels;
using System;
using Thread.Utils;

namespace Melnoro.Model.KP
{
	#region AgentMeter
	public class AgentMeter : AgentDevice
	{
		/// <summary>
		/// Setting -1 marks the identifier for reassignment by the controller; see InitAddressFrom.
		/// </summary>
		public int ID_CEE
		{
			get { return ID_CEEParameter.Get(0); }
			set
			{
				ID_CEEParameter.Set(value);
				RaisePropertyChanged("ID_CEE");
			}
		}

		/// <summary>
		/// Unlike ID_CEE, the setter raises no property-change notification.
		/// </summary>
		public int ID_IED
		{
			get { return ID_IEDParameter.Get(0); }
			set { ID_IEDParameter.Set(value); }
		}

        /// <summary>
        /// Reads false when the parameter holds no value. Setting it raises no property-change
        /// notification.
        /// </summary>
        public bool FixAddresses
        {
            get { return FixAddressesParameter.Get(false); }
            set { FixAddressesParameter.Set(value); }
        }

		/// <summary>
		/// The IPropertyBase overload of InitAddressFrom compares incoming properties against this
		/// source property to recognise the identifier.
		/// </summary>
		[Obsolete]
		public IPropertyBase ID_IEDProperty
		{
			get { return ID_IEDParameter?.SourceProperty; }
		}
		/// <summary>
		/// Null when the device is not a Meter; ID_IED and ID_CEE then throw on access.
		/// </summary>
		public Parameter ID_IEDParameter
		{
			get { return (this.Device as Meter)?.Properties.ID_IEDParameter; }
		}
		
		[Obsolete]
		public IPropertyBase ID_CEEProperty
		{
			get { return ID_CEEParameter?.SourceProperty; }
		}
		public Parameter ID_CEEParameter
		{
			get { return (this.Device as Meter)?.Properties.ID_CEEParameter; }
		}
        public Parameter FixAddressesParameter
        {
            get { return (this.Device as Meter)?.Properties.FixAddressesParameter; }
        }

        /// <summary>
        /// Null when the device is not a Meter. The upper-cased variants below pass that null
        /// through.
        /// </summary>
        public string TemplateCsv { get { return (this.Device as Meter)?.TemplateCsv; } }

		public string TemplateCsvUpper { get { return TemplateCsv?.ToUpper(); } }

		public string LoadedTemplateCsv { get { return (this.Device as Meter)?.LoadedTemplateCsv; } }

		public string LoadedTemplateCsvUpper { get { return LoadedTemplateCsv?.ToUpper(); } }

	    /// <summary>
	    /// Of two agents sharing a channel, the one with the larger object Id is the reserve.
	    /// </summary>
	    public bool IsReserveAgent
	    {
	        get
	        {
	            var agent = SecondAgentChannel;
	            return agent != null && Object.Id > agent.Object.Id;
	        }
	    }
	    public override string Description
		{
			get { return (this.Device != null) ? this.Device.Description : string.Empty; }
			set { if (this.Device != null) this.Device.Description = value; }
		}

		
		/// <summary>
		/// False when the device is not a Meter, so callers never see a missing device as a
		/// matching state.
		/// </summary>
		public bool IsCurrentState(IU_States state)
		{
			var m = this.Device as Meter;
			return m != null ? m.IsCurrentState(state) : false;
		}

		public override string ToString()
		{
			// Uses the definition name when there is no CSV template, e.g. "Name [3][7]: view".
			return string.Format("{0} [{1}][{2}]: {3}", TemplateCsvUpper.IsNullOrEmpty() ?
				Object.Definition.Name : TemplateCsvUpper, ID_IED, ID_CEE, NameView);
		}
		#region InitAddress
		/// <summary>
		/// Reinit passes false to InitAddressAgent, unlike InitAddress, which passes true.
		/// </summary>
		public void ReInitAddress(IPropertyBase property)
		{
			InitAddressFrom(property,true);
		}

		public override void InitAddress(IPropertyBase property)
		{
			InitAddressFrom(property);
		}

        public void ReInitAddress(Parameter parameter)
        {
            InitAddressFrom(parameter, true);
        }

        public override void InitAddress(Parameter parameter)
        {
            InitAddressFrom(parameter);
        }
		#endregion

        public event EventHandler<ObjectAddRemoveEventArgs> ChangeReserveAgent;
        public void OnChangeReserveAgent()
        {
            // The event is raised only when there is at least one subscriber, with this agent as
            // the event argument.
            if (ChangeReserveAgent != null) new ObjectAddRemoveEventArgs(this).Raise(this, ref ChangeReserveAgent);
        }

	    public AgentMeter(InterfaceKP interfaceKP, IObjectBase agent) : base(interfaceKP, agent) { }
		protected override void ChangedInterface(InterfaceKP value)
		{
			// Only agents on an IU channel react to an interface change; on any other channel this
			// method does nothing.
			var channelIu = Channel as ChannelIU;
			if (channelIu == null) return;
			var server = channelIu?.Object;
			// A new model channel is created only when the logic returns a different server, and
			// the interface ranges are then recomputed.
			var result = Channels.Logic.ChangeTypeChannel(RightLogicObject, server, value.SelectInterface, Object);
			if (result != server)
			{
				// The new channel is created for this agent's controller from the server returned
				// by the logic.
				ExtensionsModel.Workspace().CreateModelChannel(this.Controller, result, this);
				this.Controller.SetInterfacesRanges(this);
			}
		}

		/// <summary>
		/// Resets the identifier to -1 before renumbering, so the controller treats it as
		/// unassigned.
		/// </summary>
		private void InitAddressFrom(IPropertyBase property, bool reinit = false)
		{
			if (property == ID_IEDProperty)
			{
				ID_IED = -1;
				this.Controller.InitIdentificatorsIed();
			}
			else if (property == ID_CEEProperty)
			{
				ID_CEE = -1;
				this.Controller.InitIdentificatorsCee();
			}
			else
			{
				var agdev = this.Device as Meter;
				if (agdev != null)
				{
					// A change to the TIT address is handled by the controller for this whole
					// agent. Every other property falls through to the Meter's own InitAddress.
					if (property == agdev.Properties.AddressTITParameter.SourceProperty)
						this.Controller.InitAddressAgent(this, !reinit);
					else
                        agdev.InitAddress(property);
				}
			}
		}

        /// <summary>
        /// Mirrors the IPropertyBase overload, except that it compares the TIT parameter itself
        /// rather than its SourceProperty.
        /// </summary>
        private void InitAddressFrom(Parameter parameter, bool reinit = false)
        {
            if (parameter == ID_IEDParameter)
            {
                // The -1 is written before InitIdentificatorsIed runs, so the controller sees this
                // agent's identifier as free when it renumbers.
                ID_IED = -1;
                this.Controller.InitIdentificatorsIed();
            }
            else if (parameter == ID_CEEParameter)
            {
                ID_CEE = -1;
                this.Controller.InitIdentificatorsCee();
            }
            else
            {
                var agentDevice = this.Device as Meter;
                if (agentDevice != null)
                {
                    if (parameter == agentDevice.Properties.AddressTITParameter)
                        this.Controller.InitAddressAgent(this, !reinit);
                    else
                        agentDevice.InitAddress(parameter);
                }
            }
        }
	}
	#endregion AgentMeter
}
