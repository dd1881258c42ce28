namespace Melnoro.Model.KP.Interfaces
{
	using System;
	using System.Linq;

	using Grid;
	using Grid.Logic;

	using Thread.Utils;

	using Melnoro.Common;
	using Melnoro.IKPBasis.KP;
	using Melnoro.Model.KP.Channels;
	using Melnoro.Model.KP.Task.TM.Subblocks;

	public class InterfaceKP : Base
	{
		#region Ctor

		internal InterfaceKP(Controller controller, KP_Interface ident)
			: base(parent:controller, @object:null)
		{
			// An existing interface child is reused. A new one is created only from a matching
			// relation, and if no relation exists construction throws.
			var childObj = controller.Object.Child(ch => IsInterface(ch.Definition, ident));

			if (childObj != null)
			{
                RestoreName(@object:childObj);
			}
            else
			{
				var relation = controller.Object.FirstRelation(def => IsInterface(def, ident));

				if (relation == null)
					throw new InvalidOperationException("Не удалось создать интерфейс связи контроллера");

				childObj = CreateObject(owner:controller.Object, objectDefinition:relation.Object);
			}
			SetObject(childObj);
		}
		#endregion // Ctor
		// =================================================================

		#region Public Methods

		/// <summary>
		/// Возвращает все устройства.
		/// </summary>
		public AgentDevice[] Agents()
		{
			return this.Agents<AgentDevice>();
		}

		/// <summary>
		/// Возвращает все устройства.
		/// </summary>
		public T[] Agents<T>()
		{
			return Children.OfType<T>().ToArray();
		}
		#endregion // Public Methods
		// =================================================================

		/// <summary>
		/// Возвращает контроллер.
		/// </summary>
		public Controller Controller
		{
			get { return Parent as Controller; }
		}

		/// <summary>
		/// Возвращает выбранный интерфейс схемы КП.
		/// </summary>
		public KP_Interface SelectInterface
		{
			get { return Object.GetDicInterface(); }
		}

		/// <summary>
		/// Возвращает наименование выбранного из перечня значения свойства схемы КП.
		/// </summary>
		public String NameInterface
		{
			get { return Object.GetDicInterfaceName(); }
		}

        /// <summary>
        /// Возвращает или задает наименование объекта.
        /// </summary>
        public override String Name
        {
            get { return Object.Name; }
            set
            {
            }
        }

		public override Boolean HaveProblems
		{
			get
			{
				if (base.HaveProblems)
					return true;

				return Children.Any(a => a.HaveProblems);
			}
		}

		/// <summary>
		/// Событие происходит при изменении свойств интерфейса.
		/// </summary>
		public event EventHandler PropertiesChanged;

		/// <summary>
		/// Событие происходит при добавление или удаление устройств в интрфейс.
		/// </summary>
		public event EventHandler DevicesChanged;

		/// <summary>
		/// Если копируемый объект можно переместить на текущий интерфейс - возвращается ИСТИНА.
		/// </summary>
		/// <returns>В случае возможности перемещения объекта возвращается ИСТИНА.</returns>
		public override Boolean CanMove(Base movingObject)
		{
			var agent = movingObject as AgentDevice;

			// A move needs a device from a different interface that is also allowed to be posted
			// here.
			return (agent == null) ? false : SelectInterface != agent.SelectInterface && CanPost(movingObject);
		}

		/// <summary>
		/// Если копируемый объект можно переместить на текущий интерфейс - возвращается ИСТИНА.
		/// </summary>
		/// <returns>В случае возможности перемещения объекта возвращается ИСТИНА.</returns>
		public Boolean CanCopy(Base copyingObject)
		{
			// Operator panels, radio clocks and servers can be moved but never copied.
			if (copyingObject is AgentPanelOperator || copyingObject is AgentRadioClock || copyingObject is AgentServer)
				return false;

			return CanPost(copyingObject);
		}

		/// <summary>
		/// Если копируемый объект можно вставить на текущий интерфейс - возвращается ИСТИНА.
		/// </summary>
		/// <returns>В случае возможности перемещения объекта возвращается ИСТИНА.</returns>
		public Boolean CanPost(Base copyingObject)
		{
			var agent = copyingObject as AgentDevice;
			if (agent != null)
			{
				// Subblock devices can be placed only on I41 interfaces, whatever their property
				// allows.
				if (agent.Device is SubblocBase)
					return this is InterfaceI41;

				var selectInterfaceProperty = agent.SelectInterfaceProperty;
				if (selectInterfaceProperty != null)
				{
					foreach (var value in selectInterfaceProperty.Definition.ValueEnum.Values)
					{
						var currentInterface = (UInt32)SelectInterface;
						// Enum values outside the property's ranges are skipped. Null ranges allow
						// every value.
						if (selectInterfaceProperty.Ranges != null
							&& !selectInterfaceProperty.Ranges.Any(r => r.Min <= currentInterface && currentInterface <= r.Max))
							continue;

						try
						{
							// Enum values that do not convert to UInt32 are ignored instead of
							// failing the check.
							if (Convert.ToUInt32(value: value.Value).Equals(currentInterface))
								return true;
						}
						catch (FormatException) { }
						catch (OverflowException) { }
					}
				}
			}
			return false;
		}

		public Boolean CanReserve(Base source)
		{
			var agent = source as AgentMeter;
			if (agent != null)
			{
				// Only meters without a second channel can be reserved, and accounting meters only
				// on Linux systems.
				if (ExtensionsModel.SupportIU(agent) && agent.SecondAgentChannel == null)
				{
					// Не переносим для интерфейсов LAN и CAN
					if (this is InterfaceLAN || agent.SelectInterface.Group() == KP_InterfaceGroup.LAN
					|| this is InterfaceCAN || agent.SelectInterface.Group() == KP_InterfaceGroup.CAN)
						return false;

					return this.CanMove(source);
				}
				else if (ExtensionsModel.SupportAccounting(agent) && agent.SecondAgentChannel == null && agent.Controller.System.IsLinuxSystem())
				{
					// Не переносим для интерфейсов LAN и CAN
					if (this is InterfaceLAN || agent.SelectInterface.Group() == KP_InterfaceGroup.LAN
					|| this is InterfaceCAN || agent.SelectInterface.Group() == KP_InterfaceGroup.CAN)
						return false;

					return this.CanMove(source);
				}
			}

			return false;
		}

		public AgentDevice AgentByDevice(Device device)
		{
			if (device == null) return null;

			return Children.OfType<AgentDevice>().FirstOrDefault(a => a.Device == device);
		}

		public AgentServer AgentByChannel(ChannelKP channel)
		{
			if (channel == null)
				return null;

			return Children.OfType<AgentServer>().FirstOrDefault(a => a.Channel == channel);
		}

		#region Private Methods

		protected void SetPropertiesChangedEvent()
		{
			if (PropertiesChanged != null)
				EventArgExtensions.Raise(EventArgs.Empty, this, ref PropertiesChanged);
		}

		protected void SetDevicesChangedEvent()
		{
			if (DevicesChanged != null)
				EventArgExtensions.Raise(EventArgs.Empty, this, ref DevicesChanged);
		}

		/// <summary>
		/// Разрывает связь объекта.
		/// </summary>
		/// <param name="model">Объект у которого разрывается связь.</param>
		protected internal override void RemoveChild(Base model)
		{
			// Only device agents are unregistered. Other children are left linked.
			if (model is AgentDevice)
			{
				UnregistrateAgent(agentDevice: model as AgentDevice);
			}
		}

		/// <summary>
		/// Разрывает связь объекта.
		/// </summary>
		protected internal void UnregistrateAgent(AgentDevice agentDevice)
		{
			Unsubscribe(agentDevice.Object);

			base.RemoveChild(agentDevice);

			SetDevicesChangedEvent();
		}

		/// <summary>
		/// Устанавливает связь между объектами.
		/// </summary>
		protected internal void RegistrateAgent(AgentDevice agentDevice)
		{
			// Duplicates and null are ignored, so DevicesChanged fires only on a real addition.
			if (agentDevice != null && Children.All(c => c != agentDevice))
			{
				Children.Add(item:agentDevice);
				Subscribe(@object:agentDevice.Object);
				SetDevicesChangedEvent();
			}
		}

		private Boolean IsInterface(IObjectDefinition def, KP_Interface ident)
		{
			return
				def.Type == ObjectType.CommunicationLink
				&& def.GetPropStatic<KP_Interface>(PropertyType.CM_СurrentCommunicationInterface, KP_Interface.HLEB_1) == ident;
		}

		private IPropertyDefinition ControllerSelectInterface()
		{
			return Parent.Object.GetDeviceController().PropertyStaticByType(PropertyType.CM_СurrentCommunicationInterface);
		}
		#endregion // Private Methods
	}
}
