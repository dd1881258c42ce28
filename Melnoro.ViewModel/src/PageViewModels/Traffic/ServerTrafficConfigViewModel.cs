/*
 * Builds the traffic settings page for a server agent. The constructor reads the agent's channel
 * as a ChannelPU. When there is one, UchetProperties gets eight checkbox rows for the queue's data
 * kinds. OtherProperties gets channel flags, and which flags depends on the parent controller.
 * Without such a channel, UchetProperties is an empty list bound to the server and OtherProperties
 * stays null. CurrStatProperty and DiagChannelsProperty read straight through to the channel and
 * are null when there is none.
 */
using System;
using System.Collections.Generic;
using Grid;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;


namespace Melnoro.ViewModel.PageViewModels.Traffic
{
    public class ServerTrafficConfigViewModel : PageViewModel
    {
        #region Constructor

        public ServerTrafficConfigViewModel(AgentServer server)
        {
            // Rejected up front, since the next line dereferences the server.
            if (server == null)
                throw new ArgumentNullException("server");

            // `as ChannelPU` leaves Channel null for any other channel type, which selects the
            // else branch below.
            Channel = (server as AgentDevice).Channel as ChannelPU;
            if (Channel != null)
            {
                // All eight accounting rows bind to properties of this one queue object.
                var queue = Channel.Queue.Properties;
                UchetProperties = new CheckBoxPropertyListViewModel(Channel, new[]
                    {
                        new PropertyViewModel(queue.CommProfile, Resources.CommercialProfile, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.TechProfile, Resources.TechnicalProfile, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.DayData, Resources.DailyProfile, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.MonthData, Resources.MonthlyProfile, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.AuxData, Resources.VectogramData, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.EventLog, Resources.Events, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.IUParams, Resources.ElectricityMeterParameters, Length.Normal, null,false, false),
                        new PropertyViewModel(queue.ControlDb, Resources.OverflowControl, Length.Normal, null,false, false),
                    });

				var otherProperties = new List<PropertyViewModel>();
				// The built-in TS row is added only when the channel's parent is a USPD
				// controller.
				if (Channel.Parent is ControllerUSPD)
					otherProperties.Add(new PropertyViewModel(queue.BuiltInTS, Resources.BuiltInTS, Length.Normal, null, false, false));

				var controller = Channel.Parent as Controller;
				// A Controller parent with any software type but KP_PCL_CEE adds the IVKE events
				// row and the address-filter row. A KP_PCL_CEE parent, or a parent that is not a
				// Controller, skips both.
				if (controller != null && (controller.SoftwareType != IKPBasis.KP.KP_Software.KP_PCL_CEE))
				{
					otherProperties.Add(new PropertyViewModel(Channel.EventsIVKEProperty, Resources.EventsIVKE, Length.Normal, null, false, false));
					otherProperties.Add(new PropertyViewModel(Channel.FilteredIoaIntoChannel, Resources.FilteringAddressesOI, true, Length.Normal, null));
				}
				// MonState and GiveState are always added last, so OtherProperties holds between
				// two and five rows.
				otherProperties.Add(new PropertyViewModel(Channel.MonStateProperty, Resources.MonState, Length.Normal, null, false, false));
				otherProperties.Add(new PropertyViewModel(Channel.GiveStateProperty, Resources.GiveState, Length.Normal, null, false, false));
				OtherProperties = new CheckBoxPropertyListViewModel(Channel, otherProperties.ToArray());

            }
            else
            {
                // OtherProperties is not assigned in this branch and stays null.
                UchetProperties = new CheckBoxPropertyListViewModel(server, new PropertyViewModel[] { });
            }
        }

        #endregion

        #region Overrided

        internal override PageID ID
        {
            get { return PageID.ServerTrafficConfig; }
        }

        public override TagID Function
        {
            get
            {
				return TagID.IEC104_FM_STAT;
			}
        }


        public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
        {
        }

		public override bool FunctionSupported(TagID tagID = TagID.TCP__INVALID_TCP_CODE)
		{
            // Only IEC104_FM_STAT matches; the default argument returns false.
            return tagID == Function;
        }

        #endregion

        #region Properties

        public ChannelPU Channel { get; private set; }


        public CheckBoxPropertyListViewModel UchetProperties { get; private set; }
        /// <summary>
        /// Null when the server's channel is not a ChannelPU.
        /// </summary>
        public CheckBoxPropertyListViewModel OtherProperties { get; private set; }

        public Grid.IPropertyBase CurrStatProperty
        {
            // The null-conditional operator returns null when there is no ChannelPU.
            get{return Channel?.CurrStatProp;}
        }

        public Grid.IPropertyBase DiagChannelsProperty
        {
            get { return Channel?.DiagChannelsProperty; }
        }

        #endregion

    }
}
