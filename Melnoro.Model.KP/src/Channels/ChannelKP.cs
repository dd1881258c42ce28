/*
 * A base class for controller channels that wraps one model object and exposes its interface,
 * section number and UID as typed properties over that object's stored values. NameSelectInterface
 * converts between the interface enum in Prop_Interface and the display names defined on the
 * parent's device controller. It falls back to a raw controller value when no enum item matches.
 * RegistrateAgent, UnregistrateAgent and OnNewCreate are empty virtual hooks for derived channels.
 */
using System.Linq;
using Grid;
using Grid.Logic;
using OPCBase;
using PropertyType = Grid.PropertyType;
using IPropertyDefinition = Grid.IPropertyDefinition;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Objects.Properties;
using Property = Grid.Property;

namespace Melnoro.Model.KP.Channels
{
    /// <summary>
    /// Base of all controller channels, tied to one model object.
    /// </summary>
    public abstract class ChannelKP : Base
    {
        internal ChannelKP(Base parent, IObjectBase @object)
            : base(parent, @object)
        {
        }

        public string NameSelectInterface
        {
            get
            {
                // The enum item whose value equals the current SelectInterface supplies the name.
                // When there is no such item, the raw controller value stored on the property is
                // shown instead.
                IEnumValue valueController = ControllerSelectInterface().FirstEnumByValue((int) SelectInterface);
                return valueController != null
                    ? valueController.ValueController
                    : SelectInterfaceProperty.GetValueController();
            }
            set
            {
                // Several enum items can share a display name; null entries are dropped.
                var values = ControllerSelectInterface().GetEnumItemsByValueController(value).Where(e => e != null);
                // A name with no matching enum item is kept as the raw controller value instead of
                // an enum value.
                if (values.Any())
                {
                    IEnumValue enumValue = null;
                    ControllerCP2 cpCtrl = null;
                    // On Ethernet CP2 controllers, when a name maps to both UDP and IEC104_CP20,
                    // UDP is chosen.
                    if (values.Count() > 1 && Parent.IsCPControllerType(out cpCtrl) && cpCtrl.ModificationType == ModificationType_CP20.Ethernet)
                    {
                        var vals = values.Where(e => e.OPCValue == (int) KP_Interface.UDP
                                                     || e.OPCValue == (int) KP_Interface.IEC104_CP20);
                        // When fewer than two items are UDP or IEC104_CP20, the first item of the
                        // whole list is used.
                        if (vals.Count() > 1)
                            enumValue = vals.FirstOrDefault(e => e.OPCValue == (int) KP_Interface.UDP);
                        else
                            enumValue = values.FirstOrDefault();
                    }
                    else
                        enumValue = values.FirstOrDefault();
                    // The item's Value is stored, not its OPCValue.
                    if (enumValue != null)
                        SelectInterfaceProperty.Set(enumValue.Value);
                        
                }
                else
                    SelectInterfaceProperty.SetValueController(value);
            }
        }

        public virtual KP_Interface SelectInterface
        {
            get { return SelectInterfaceProperty.Get(KP_Interface.No); }
            // Reads come from the property with No as the default. Writes go through
            // Object.SetInterface rather than a direct property set.
            protected internal set { Object.SetInterface(value); }
        }

        public IPropertyBase SelectInterfaceProperty => Object[PropertyType.Prop_Interface];

        public int NumberSection
        {
            // A missing object reads as 0, while an unset number reads as -1.
            get { return Object?.Get(PropertyType.PROP_Number, -1) ?? 0; }
            set { Object.Set(PropertyType.PROP_Number, value); }
        }

        public int UID
        {
            get {
                // A non-positive UID is replaced by the object id and saved, so reading this
                // property can write to the model.
                int uid = Object.Get(PropertyType.PROP_UIDChannel, -1);
                if (uid<=0)
                {
                    uid=Object.Id;
                    // For example, a stored -1 on an object with id 57 makes this return 57 and
                    // store 57, so later reads take the stored value.
                    UID = uid;
                }
                return uid; }
            set { Object.Set(PropertyType.PROP_UIDChannel, value); }
        }

        internal virtual void RegistrateAgent(AgentDevice agent)
        {
        }

        internal virtual void UnregistrateAgent(AgentDevice agent)
        {
        }

        private IPropertyDefinition ControllerSelectInterface()
        {
            // The interface definition comes from the parent object's device controller, not from
            // this channel's own object.
            return Parent.Object.GetDeviceController().PropertyStaticByType(PropertyType.Prop_Interface);
        }

        public virtual void OnNewCreate()
        {
        }
    }
}
