/*
 * Wraps a model agent object that ties a device or a channel to a controller interface, and keeps
 * the two in step. The agent's Channel or Device child is swapped through internal setters. Each
 * setter unregisters the old child, registers the new one and moves property-change subscriptions
 * with it. A change to the child's interface-selection property feeds back through
 * SelectInterface, which calls Move with the controller's matching interface. Setting Interface
 * then pushes that interface's selection into the child object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Grid.Logic;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Interfaces;
using Melnoro.Model.KP.Objects.Properties;
using Melnoro.Model.KP.Task.TM.Modules;


namespace Melnoro.Model.KP
{

    /// <summary>
    /// Name, type and protocol are read from the Device child when there is one, falling back to
    /// the channel or the agent object itself.
    /// </summary>
    public class AgentDevice : Base
    {
        
        #region constructors

        internal AgentDevice(InterfaceKP interfaceKP, Grid.IObjectBase agent)
            : base(interfaceKP, agent)
        {
        }

        #endregion

        public InterfaceKP Interface
        {
            get { return (Parent as InterfaceKP); }
            protected internal set
            {
                // The old parent is captured before Parent changes so the agent can be detached
                // from it. When the same interface is assigned again, only the registration and
                // the selection push below run.
                Base oldParent = Parent;
                RaiseBeginChange();
                if (oldParent != value)
                {
                    oldParent.RemoveChild(this);
                    Parent = value;
                    ChangedInterface(value);
                }
                // Registration runs on every assignment, not only on a real change. It must follow
                // the Parent update because Interface reads Parent.
                Interface.RegistrateAgent(this); 
                // A channel takes precedence: the device object receives the selection only when
                // there is no channel.
                var channel = Channel;
                if (channel != null)
                    channel.Object.SetInterface(Interface.SelectInterface);
                else
                {
                    Device device = Device;
                    if (device != null)
                        device.Object.SetInterface(Interface.SelectInterface);
                }
                
                RaiseEndChange();
            }
        }

        public Controller Controller
        {
            get { return Interface.Controller; }
        }

        public Channels.ChannelPU Server
        {
            get { return Channel as Channels.ChannelPU; }
        }

        public Channels.ChannelKP Channel
        {
            get { return this.ChildOfType<Channels.ChannelKP>(); }
            internal set
            {
                Channels.ChannelKP channel = Channel;
                if (channel == value)
                    return;

                RaiseBeginChange();
                // The property is read before the old channel is removed because
                // SelectInterfaceProperty resolves through Channel. Read any later, it would
                // return a different property and the old handler would stay attached.
                var prop = SelectInterfaceProperty;
                if (channel != null)
                {
                    if (prop != null)
                        prop.Changed -= InterfaceKPOnChanged;
                    channel.UnregistrateAgent(this);
                    RemoveChild(channel);
                }

                if (value != null)
                {
                    value.RegistrateAgent(this);
                    RegistrateSimple(value);
                    // Re-read now that the new channel is a child, so the handler goes onto the
                    // new channel's property. When value is null, no handler is attached here.
                    prop = SelectInterfaceProperty;
                    if (prop != null)
                        prop.Changed += InterfaceKPOnChanged;
                }
                // The event args capture Channel at the moment of raising, so InterfaceBeginChange
                // reports the outgoing channel and InterfaceChanged the incoming one, or null when
                // the channel was cleared.
                RaiseEndChange();
            }
        }
        
        public bool IsRegistered { get { return this.IsRegisteredAgentDevice(); } }

        public Device Device
        {
            get { return this.ChildOfType<Device>(); }
            // Unlike Channel, this setter raises no begin or end interface events.
            internal set
            {
                Device device = Device;
                if (device == value)
                    return;
                // Captured before the swap, since DeviceAddress reads through Device.
                var prop = DeviceAddress;
                if (device != null)
                {
                    if (prop != null)
                        prop.Changed -= DeviceAddressOnChanged;

                    device.UnregistrateAgent(this);
                    RemoveChild(device);
                }
                if (value != null)
                {
                    value.RegistrateAgent(this);
                    RegistrateSimple(value);
                }

                // Re-syncs the agent object's name, which now comes from the new device, or from
                // the object type when the device was cleared.
                if (Object != null)
                    Object.Name = Name;

                // Subscribed after the swap, so address edits on the new device refresh
                // DeviceAddress, NameView and the name.
                prop = DeviceAddress;
                if (prop != null)
                    prop.Changed += DeviceAddressOnChanged;
            }
        }
        

        public bool Activity
        {
            get { return Object.Get(PropertyType.PTAgentActivity, true); }
            set
            {
                Object.Set(PropertyType.PTAgentActivity, value);
                RaisePropertyChanged("Activity");
            }
        }

        public override string Name
        {
            get
            {
                if (Device == null)
                    return Object.NameType();
                return Device.Name;
            }
            set
            {
                // A null or blank name keeps the current one. For example, setting "  " on an
                // agent whose device is named D1 writes D1 back to both the device and the object.
                string name = String.IsNullOrWhiteSpace(value) ? Name : value;
                
                if (Device != null)
                    Device.Name = name;
                Object.Name = name;
                
                RaiseChangeName();
            }
        }

        public override string NameView
        {
            get { return FnController.NameDevice(Name, DeviceAddress); }
            set { base.Name = value.NameType(); }
        }

        #region Device and interface members

        public Grid.IPropertyBase DeviceAddress
        {
            get { return Device == null ? null : Device.DeviceAddressProperty; }
        }

        public Grid.IPropertyBase SelectInterfaceProperty
        {
            get
            {
                // The channel's property wins. Without a channel, the Device's property is used
                // when the Device is a ModuleBase.
                return (Channel == null) ? (Device as ModuleBase).With(m => m.SelectInterfaceProperty) : Channel.SelectInterfaceProperty;
            }
        }

        public string SelectInterfaceName { get { return SelectInterface.GetName(); } }

        public KP_Interface SelectInterface
        {
            get { return Object.InterfaceForAgent(); }
            set
            {
                // Nothing happens when the current interface already has this selection. Otherwise
                // the agent is passed to Move with the controller's interface for that value.
                if (Interface.SelectInterface == value)
                    return;
                this.Move(Controller.InterfaceByIndex(value));
            }
        }

        public int Protocol
        {
            get
            {
                // Device is checked before Channel. A missing object, property or value yields 0.
                if (Device != null)
                    return Device.Object?[PropertyType.TypeProtocol]?.Get(0) ?? 0;
                if (Channel != null)
                    return Channel.Object?[PropertyType.TypeProtocol]?.Get(0) ?? 0;
                return 0;
            }
        }

        public string NameType
        {
            get { return (Device != null) ? Device.NameType() : Object.Definition.Name; }
        }

        public string DescriptionType
        {
            get { return (Device != null) ? Device.DescriptionType() : NameType; }
        }

        public bool UniversalDevice
        {
            get
            {
                var m = Device as Task.Meter;
                // True only for a Task.Meter device that supports IU and whose IED is marked
                // universal.
                return m != null && m.SupportIU && m.IED.UniversalDevice;
            }
        }

        #endregion

        #region public

        public override string ToString()
        {
            return NameView + " " + GetType();
        }

        public virtual void InitAddress(Grid.IPropertyBase property) { }
        public virtual void InitAddress(Parameter parameter) { }


        public IEnumerable<InputOutput> InputOutputs()
        {
            return InputOutputs<InputOutput>();
        }

        public IEnumerable<T> InputOutputs<T>()
        {
            // Without a device an empty sequence is returned rather than null.
            if (Device == null)
                return Enumerable.Empty<T>();
            return Device.InputOutputs<T>();
        }

        public override bool CanDelete()
        {
            return true;
        }

        public override void Remove()
        {
            // Both children drop their registration of this agent before the base removal runs.
            Channel.With(c => c.UnregistrateAgent(this));
            Device.With(c => c.UnregistrateAgent(this));
            base.Remove();
        }

        public AgentDevice SecondAgentChannel
        {
            get
            {
                var device = Device;
                // Returns the first agent that Device.SecondsAgents reports for this agent, or
                // null when there is no device.
                return device == null ? null : device.SecondsAgents(this).FirstOrDefault();
            }
        }
        #endregion

        #region Events

        ~AgentDevice()
        {
            // Detaches the address handler from the current device's property.
            var prop = DeviceAddress;
            if (prop != null)
                prop.Changed -= DeviceAddressOnChanged;
        }

        private void DeviceAddressOnChanged(object sender, Grid.PropertyBaseChangedEventArg arg)
        {
            // NameView is built from Name and DeviceAddress, so all three are refreshed together.
            RaisePropertyChanged("DeviceAddress");
            RaisePropertyChanged("NameView");
            RaiseChangeName();
        }
        private void InterfaceKPOnChanged(object sender, Grid.PropertyBaseChangedEventArg args)
        {
            // Only real value changes are acted on. The new value is converted to Int32 and cast
            // to KP_Interface: a new value of 2 selects interface 2 and triggers the
            // SelectInterface move.
            if (args.ValueChanged)
                SelectInterface = (KP_Interface)Convert.ChangeType(args.NewValue, TypeCode.Int32);
        }

        /// <summary>
        /// Hook called by the Interface setter after Parent is replaced, and only when the
        /// interface actually changes.
        /// </summary>
        protected virtual void ChangedInterface(InterfaceKP value)
        {
        }

        public event EventHandler<InterfacesChangedArgs> InterfaceBeginChange;
        public event EventHandler<InterfacesChangedArgs> InterfaceChanged;

        private void RaiseBeginChange()
        {
            InterfaceBeginChange?.Invoke(this, new InterfacesChangedArgs(Channel));
        }
        private void RaiseEndChange()
        {
            InterfaceChanged?.Invoke(this, new InterfacesChangedArgs(Channel));
        }


        #endregion
    }

    /// <summary>
    /// Carries the channel that was current when the interface event was raised.
    /// </summary>
    public class InterfacesChangedArgs : EventArgs
    {
        public InterfacesChangedArgs(Channels.ChannelKP channel)
        {
            Channel = channel;
        }

        public Channels.ChannelKP Channel { get; private set; }
    }

}
