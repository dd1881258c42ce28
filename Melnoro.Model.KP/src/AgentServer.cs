/*
 * Adapts a server-side agent's communication channel for editing: it exposes the channel's name,
 * description, protocol, main/reserve role and connection state. It also builds the lists a UI
 * selects from. The three list fields are cleared and refilled each time the matching getter or
 * helper runs, so selection setters that index into them depend on a preceding read having filled
 * them. Changing the protocol can replace the channel model entirely, so code that needs the
 * channel afterwards must read `Channel` again. Interface and channel ranges on the controller are
 * recomputed after each such replacement or interface change.
 */
#region Using directives

using System;
using global::System.Collections.Generic;
using global::System.Linq;
using Grid;
using Melnoro.IKPBasis.CommonExtensions;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Strings.Properties;

#endregion

namespace Melnoro.Model.KP
{
	public class AgentServer : AgentDevice
	{
		/// <summary>
		/// Connection state meaning "unknown"; also returned whenever the device does not support
		/// connection state.
		/// </summary>
		private const int DefaultConnectState = -1;

		/// <summary>
		/// Refilled by `UpdateListActiveChannel`; the `ActiveChannelSelectValue` setter refuses to
		/// act while this is still empty.
		/// </summary>
		private readonly List<ChannelPuList> _activePuListsPO1 = new List<ChannelPuList>();
		/// <summary>
		/// Refilled by `UpdateListTypeChannel`; index 0 is always the "main" entry bound to this
		/// agent's own channel.
		/// </summary>
		private readonly List<ChannelPuList> _typePuLists = new List<ChannelPuList>();
		/// <summary>
		/// Filled only by the `NameProtocolList` getter; `NameProtocolListSelect` indexes into
		/// whatever that last read produced.
		/// </summary>
		private readonly List<ChannelProtList> _typeProtLists = new List<ChannelProtList>();

		private int _connectState;

		internal AgentServer(Interfaces.InterfaceKP interfaceKP, IObjectBase agent)
			: base(interfaceKP, agent)
		{
			// The setter ignores this when connection state is unsupported, and the getter then
			// reports -1 anyway.
			ConnectState = DefaultConnectState; //подключение не известно
		}

		public override string Description
		{
			get
			{
				// Without a channel the setter below stores nothing and only raises the
				// notification.
				return Channel == null ? string.Empty : Channel.Description;
			}
			set
			{
				if (Channel != null)
					Channel.Description = value;
				RaisePropertyChanged("Description");
			}
		}

		public override string Name
		{
			get
			{
				return Channel == null ? ExtensionsInternal.NameType(Object) : Channel.Name;
			}
			set
			{
				// A blank or whitespace name falls back to the localized center name, and the
				// value is written to both the channel and the object.
				string val = string.IsNullOrWhiteSpace(value) ? Resources.Center : value;

				if (Channel != null)
					Channel.Name = val;
				Object.Name = val;
				RaiseChangeName();
			}
		}

		public override string NameView
		{
			get
			{
				return ExtensionsInternal.NameCenter(Name, Channel);
			}
			set
			{
				Name = value;
			}
		}

		/// <summary>
		/// Возвращает список каналов ОП, у которых и основные и резервные. c свойствами BaseNumberChannel, NameChannel канала
		/// </summary>
		public IEnumerable<ChannelPuList> ActiveChannelList
		{
			get
			{
				return UpdateListActiveChannel();
			}
		}

		/// <summary>
		/// Возвращает список каналов ОП CannelDU, c свойствами BaseNumberChannel, NameChannel канала  DU
		/// </summary>
		public IEnumerable<ChannelPuList> TypeChannelList
		{
			get
			{
				return UpdateListTypeChannel();
			}
		}

		/// <summary>
		/// Возвращает КП-Агент  :СОД
		/// </summary>
		public AgentController AgentController
		{
			get
			{
				Controller controller;
				// Walks `Server.Parent` up to a controller and returns its agent, giving null when
				// any link in that chain is missing.
				return Server == null || Server.Parent == null || !Server.Parent.IsController(out controller)
						   ? null
						   : controller.Agent;
			}
		}

		/// <summary>
		/// Возвращает список протоколов каналов, c свойствами Protocol, NameProtocol
		/// </summary>
		public IEnumerable<ChannelProtList> NameProtocolList
		{
			get
			{
				// Rebuilt from scratch on each read; a channel that is not a `ChannelPU` yields an
				// empty list.
				_typeProtLists.Clear();
				var channelPU = Channel as ChannelPU;
				if (channelPU == null)
					return _typeProtLists;
				bool isLinux = AgentController.OnLinux();
				bool isKPR01 = AgentController.IsKPRControllerType();
				var prop = channelPU.Object.PropertyStaticByType(PropertyType.ProtocolChannel);

				// The LAN interface group offers only MelnoroOverLAN, whatever the platform.
				if (channelPU.SelectInterface.Group() == KP_InterfaceGroup.LAN)
				{
					_typeProtLists.Add(new ChannelProtList(prop.GetValueDescription(prop.Ranges, (int)ProtocolChannelCommon.MelnoroOverLAN), ProtocolChannelCommon.MelnoroOverLAN));
				}
				else if (isLinux)
				{
					// On Linux, IEC101 is accepted as a current type but is not offered. IEC104
					// and Iec103 are offered only on a KPR controller type; otherwise just
					// PcClientGsm is offered.
					if (channelPU.TypeChannel == ProtocolChannelCommon.PcClientGsm || channelPU.TypeChannel == ProtocolChannelCommon.IEC101 || channelPU.TypeChannel == ProtocolChannelCommon.IEC104 || channelPU.TypeChannel == ProtocolChannelCommon.Iec103)
					{
						_typeProtLists.Add(new ChannelProtList(prop.GetValueDescription(prop.Ranges, (int)ProtocolChannelCommon.PcClientGsm), ProtocolChannelCommon.PcClientGsm));
						if (isKPR01)
						{
							_typeProtLists.Add(new ChannelProtList(prop.GetValueDescription(prop.Ranges, (int)ProtocolChannelCommon.IEC104), ProtocolChannelCommon.IEC104));
							_typeProtLists.Add(new ChannelProtList(prop.GetValueDescription(prop.Ranges, (int)ProtocolChannelCommon.Iec103), ProtocolChannelCommon.Iec103));
						}
					}
				}
				else
				{
					// On other platforms, only a Melnoro or PcClientGsm channel can switch between
					// those two protocols.
					if (channelPU.TypeChannel == ProtocolChannelCommon.Melnoro || channelPU.TypeChannel == ProtocolChannelCommon.PcClientGsm)
					{
						_typeProtLists.Add(new ChannelProtList(prop.GetValueDescription(prop.Ranges, (int)ProtocolChannelCommon.Melnoro), ProtocolChannelCommon.Melnoro));
						_typeProtLists.Add(new ChannelProtList(prop.GetValueDescription(prop.Ranges, (int)ProtocolChannelCommon.PcClientGsm), ProtocolChannelCommon.PcClientGsm));
					}
				}
				return _typeProtLists;
			}
		}

		public int NameProtocolListSelect
		{
			get
			{
				var channelPU = Channel as ChannelPU;
				// On Linux the result is the position of the current protocol in the last-built
				// list, or 0 when it is absent.
				if (AgentController.OnLinux())
				{
					if (channelPU != null && _typeProtLists != null)
					{
						for (int i = 0; i < _typeProtLists.Count; i++)
						{
							if (_typeProtLists[i].Protocol == channelPU.TypeChannel)
								return i;
						}
					}
					return 0;
				}
				// On other platforms the list is [Melnoro, PcClientGsm], so PcClientGsm is index 1
				// only when both entries are present; every other case is index 0.
				if (channelPU == null || channelPU.TypeChannel != ProtocolChannelCommon.PcClientGsm)
					return 0;
				return (_typeProtLists.Count > 1).ToInt(false);
			}
			set
			{
				// `value` is an index into the list from the last `NameProtocolList` read;
				// choosing an entry may replace the channel model through `SetTypeChannel`.
				var typeChannel = _typeProtLists[value].Protocol;
				SetTypeChannel(typeChannel);
			}
		}

		/// <summary>
		/// Выбранный активный канал (MainPO1=номеру)
		/// </summary>
		public ChannelPuList ActiveChannelSelectValue
		{
			get
			{
				var channelPuLists = UpdateListActiveChannel();
				var portSwitcherIface = Parent as Interfaces.InterfaceKP;
				if (portSwitcherIface == null || portSwitcherIface.Controller == null)
					return channelPuLists.FirstOrDefault();
				// The selection is the center channel whose section number equals the controller's
				// `MainChannelPO1`.
				return channelPuLists.FirstOrDefault(ch => ch.Channel.NumberSection == portSwitcherIface.Controller.Channels.MainChannelPO1);
			}
			set
			{
				var channelPU = Channel as ChannelPU;
				if (value == null || channelPU == null || !_activePuListsPO1.Any())
					return;
				// Matches by channel reference rather than by list item, because each rebuild
				// creates new `ChannelPuList` wrappers.
				var cpu = UpdateListActiveChannel().FirstOrDefault(m => m.Channel == value.Channel);
				if (cpu != null && cpu.Channel != null)
				{
					var portSwitcherIface = Parent as Interfaces.InterfaceKP;
					if (portSwitcherIface != null && portSwitcherIface.Controller != null)
					{
						portSwitcherIface.Controller.Channels.MainChannelPO1 = cpu.Channel.NumberSection;
					}
					RaisePropertyChanged("ActiveChannelSelectValue");
				}
			}
		}

		/// <summary>
		/// Выбранный тип канала ОП
		/// </summary>
		public ChannelPuList TypeChannelSelectValue
		{
			get
			{
				var channel = Channel as ChannelPU;
				var cpuLists = UpdateListTypeChannel();
				if (channel == null || !channel.IsReserve)
					return _typePuLists[0];
				return cpuLists.FirstOrDefault(ch => ch.Channel.NumberSection == channel.BaseNumberChannel);
			}
			set
			{
				var channel = Channel as ChannelPU;
				// Read before this setter rebuilds the list, so `_typePuLists` must already hold
				// its "main" entry from an earlier fill.
				ChannelPuList selectedItem = _typePuLists[0];
				if (value == null || channel == null || selectedItem == null)
					return;
				var cpu = UpdateListTypeChannel().FirstOrDefault(m => m.Channel == value.Channel);
				if (cpu == null || selectedItem.Channel == cpu.Channel)
				{
					// Picking the "main" entry or an unknown channel stores -1. Any other pick
					// stores the chosen channel's section number, for example 3.
					channel.BaseNumberChannel = -1;
				}
				else
				{
					channel.BaseNumberChannel = cpu.Channel.NumberSection;
				}
				RaisePropertyChanged("TypeChannelSelectValue");
			}
		}

		/// <summary>
		/// Статус соединения с прибором ("-1"-соединение не известно; "0"-соединения нет; "1"-соединение есть)
		/// </summary>
		public int ConnectState
		{
			get { return this.SupportConnectionState() ? _connectState : DefaultConnectState; }
			protected internal set
			{
				if (!this.SupportConnectionState())
					return;
				_connectState = value;
				RaisePropertyChanged("ConnectState");
			}
		}

		/// <summary>
		/// Загружается список выделыенных каналов на связь для выбора канала основного и базового для резерва
		/// ControllerChannels.Centers - все выделенные на связь каналы ЦС
		/// </summary>
		/// <returns>список выделенных каналов</returns>
		private IEnumerable<ChannelPuList> UpdateListTypeChannel()
		{
			var channel = Channel as ChannelPU;

			_typePuLists.Clear();
			// The "main" entry is added even when `channel` is null.
			_typePuLists.Add(new ChannelPuList(Resources.ChannelMain, channel));

			if (channel != null)
			{
				// Reserve candidates are the other center channels that are not reserves
				// themselves; unless the controller runs QNX, their protocol must also be
				// compatible in reserve with this channel's protocol.
				var channelCs = from m in Controller.Channels.Centers
								where m != channel && channelPU_TypeValid(m)
								select m;

				if (!channelCs.IsNullOrEmpty())
					_typePuLists.AddRange(channelCs.Select(ch => new ChannelPuList(Resources.ChannelReserveTo + " " + ch.NameView, ch)));
			}
			return _typePuLists;

			bool channelPU_TypeValid(ChannelPU m) => m.IsReserve == false && (this.Controller.OnQNX() || ExtensionChannel.IsCompatibleInReserveWith(channel.TypeChannel, m.TypeChannel));
		}

		private IEnumerable<ChannelPuList> UpdateListActiveChannel()
		{
			_activePuListsPO1.Clear();
			_activePuListsPO1.AddRange(Controller.Channels.Centers.Select(ch => new ChannelPuList(ch.NameView, ch)));
			return _activePuListsPO1;
		}

		protected override void ChangedInterface(Interfaces.InterfaceKP value)
		{
			var channelPu = Channel as ChannelPU;
			if (channelPu == null) return;

			// A LAN interface forces MelnoroOverLAN. Any other interface keeps a supported
			// protocol and otherwise falls back to PcClientGsm.
			if (value is Interfaces.InterfaceLAN)
			{
				// LAN interfaces accept only MelnoroOverLAN, so the channel is converted
				// regardless of its current protocol.
				SetTypeChannel(ProtocolChannelCommon.MelnoroOverLAN);
			}
			else
			{
				if (channelPu.TypeChannel != ProtocolChannelCommon.PcClientGsm
					&& channelPu.TypeChannel != ProtocolChannelCommon.Melnoro
					&& channelPu.TypeChannel != ProtocolChannelCommon.IEC101
					&& channelPu.TypeChannel != ProtocolChannelCommon.IEC104
					&& channelPu.TypeChannel != ProtocolChannelCommon.Iec103)
				{
					SetTypeChannel(ProtocolChannelCommon.PcClientGsm);
				}
			}

			var serverInterface = value.SelectInterface;
			// `SetTypeChannel` may have replaced the channel model, so the reference is read again
			// before the interface is synchronized.
			channelPu = Channel as ChannelPU;
			if (channelPu.SelectInterface != serverInterface)
				channelPu.SelectInterface = serverInterface;

			Controller.SetInterfacesRanges(this);
			Controller.SetChannelRanges(Channel);
		}

		private void SetTypeChannel(ProtocolChannelCommon typeChannel)
		{
			var channelPu = Channel as ChannelPU;
			if (channelPu == null) return;
			// Returns the same object when no conversion is needed, in which case the model is
			// left untouched.
			var newObj = global::Melnoro.Model.KP.Channels.Logic.ChangeTypeChannel(RightLogicObject, channelPu.Object, typeChannel);
			if (channelPu.Object == newObj) return;
			// The section number is kept and restored on the new model, because `MainChannelPO1`
			// and `BaseNumberChannel` refer to channels by that number.
			int cs = channelPu.NumberSection;
			Controller.RemoveChild(channelPu);
			ExtensionsModel.Workspace().CreateModelChannel(Controller, newObj, this).NumberSection = cs;
			// Ranges are recomputed from the freshly created channel, not from the removed one.
			Controller.SetInterfacesRanges(this);
			Controller.SetChannelRanges(Channel);
		}
	}
}
