/*
 * Extension helpers for the controller model. They clamp property writes to the definition's
 * range, build input children from a newline-separated list, read interface enum values with
 * fallbacks, compare owning controllers and pack a two-part text property. Many helpers handle a
 * null node or a missing property by returning String.Empty, Unknown or null, or by doing nothing.
 * An agent's interface comes from its own property first, then from a logic channel or TM module
 * child, and last from that child property's default value.
 */
using System;
using System.Linq;
using Grid;
using Grid.Logic;
using OPCBase;
using ObjectType = Grid.ObjectType;
using PropertyType = Grid.PropertyType;
using IObjectDefinition = Grid.IObjectDefinition;
using IPropertyDefinition = Grid.IPropertyDefinition;
using Melnoro.IKPBasis.KP;
using Melnoro.IKPBasis.ObjId;
using Melnoro.Model.KP.Channels;
using Melnoro.Model.KP.Services;
using Melnoro.Model.KP.Task.Common;
using Melnoro.Strings.Properties;

namespace Melnoro.Model.KP
{
    internal static class ExtensionsInternal
    {
        /// <summary>
        /// Equal MinValue and MaxValue means no range applies, so the value is stored as given.
        /// Otherwise it is converted to double and clamped: with a range of 0..100, 150 stores 100
        /// and -5 stores 0. An in-range value is stored unconverted.
        /// </summary>
        internal static void SetBound(this IPropertyBase prop, object val)
        {
            if (prop.Definition.MinValue == prop.Definition.MaxValue)
            {
                prop.Set(val);
                return;
            }

            var vel = Convert.ToDouble(val);
            if (vel < prop.Definition.MinValue)
            {
                prop.Set(prop.Definition.MinValue);
                return;
            }

            if (vel > prop.Definition.MaxValue)
            {
                prop.Set(prop.Definition.MaxValue);
                return;
            }

            prop.Set(val);
        }

        /// <summary>
        /// Each line of infoInputs becomes one child, with pin numbers counting up from toi.Pinnum.
        /// With Pinnum 3 and "A\r\nB", the children are "A" on pin 3 and "B" on pin 4; the trailing
        /// '\r' of CRLF line endings is removed. An empty string still yields one child with an
        /// empty name.
        /// </summary>
        internal static void AddInputsCurrent(this Device device, Func<short> getterDevnum, string infoInputs, 
            TOI toi)
        {
            var inputs = infoInputs.Split('\n');
            for (var i = 0; i < inputs.Length; i++)
            {
                var toiInput = new TOI(toi.Module, toi.Devnum, toi.TypePin, toi.Pinnum + i);
                device.Children.Add(new IuIODefCommon(device, getterDevnum, inputs[i].TrimEnd('\r'), toiInput, 1));
            }
        }

        internal static void SortChannelsKP(this Controller controller, ChannelKP channel = null)
        {
            // Channels are re-sorted only when some channel still has a negative NumberSection;
            // the centers are sorted in every case.
            if (controller.Channels.ChannelsTotal.Any(ch => ch.NumberSection < 0))
            {
                ChannelLogic.SortChannelsKP(controller, channel);
            }

            controller.SortCenters();
        }

        /// <summary>
        /// Returns the text before the first '.', or the whole string when it has none.
        /// </summary>
        internal static string NameProperty(this string property)
        {
            return property.Split('.')[0];
        }

        internal static string GetNameFromTemplate(this IObjectBase template)
        {
            string sBasename = template.Name;
            // The Name property takes priority over the object name. A missing property keeps the
            // object name, but a present, unset property yields String.Empty.
            IPropertyBase prop = template[PropertyType.Name];
            if (prop != null)
            {
                sBasename = prop.Get<string>(String.Empty);
            }
            return sBasename;
        }

        internal static void SetDescriptionFor(this IObjectBase device, string description)
        {
            if (device == null) return;
            // The description is kept in Prop_Parameters. GetDescriptionFrom reads it back and
            // returns String.Empty for a null device or a missing property.
            var prop = device[PropertyType.Prop_Parameters];
            if (prop != null) prop.Set(description);
        }

        internal static string GetDescriptionFrom(this IObjectBase device)
        {
            string description = String.Empty;
            if (device == null) return description;
            var prop = device[PropertyType.Prop_Parameters];
            if (prop != null) description = prop.Get<string>(String.Empty);
            return description;
        }

        internal static void SyncProperties(IObjectBase main, IObjectBase reserve)
        {
            // Each main property tagged Task_ConnectReserve is linked both ways to the reserve's
            // property of the same type. Tagged properties with no counterpart on the reserve are
            // skipped.
            foreach (var prop in main.Properties.Where(prop => prop.CheckTag(TagID.Task_ConnectReserve)))
            {
                var propReserve = reserve[prop.Definition.Type];
                if (propReserve != null)
                {
                    PropertiesSynchronizer.Add(prop, propReserve, SynchronizationDirection.Both);
                }
            }
        }

        internal static bool IsChannelDevice(this IObjectDefinition definition, IObjectBase device)
        {
            // True only for a logic channel definition that has a relation to the device's
            // definition.
            return definition.Type == ObjectType.ControllerLogicChannel &&
                   definition.Relations.Any(r => r.Object == device.Definition);
        }

        internal static Base ChildByObject(this Base model, IObjectBase @object)
        {
            return model.Children.FirstOrDefault(m => m.Object == @object);
        }

        internal static void RegistrateUnique<T>(this System.Collections.ObjectModel.ObservableCollection<T> collection, T addItem) where T : Base
        {
            // Skips a null item and any item that is already in the collection under the !=
            // comparison, so repeated calls add it once.
            if (addItem != null && collection.All(item => item != addItem))
            {
                collection.Add(addItem);
            }
        }

        internal static bool IsExhibitor(this IObjectBase agentOrDevice, ObjectSubtype type)
        {
            return agentOrDevice.Definition.Type == ObjectType.ExhibitorDevice &&
                   agentOrDevice.Definition.SubType.ID == type;
        }

        internal static void SetInterface(this IObjectBase node, KP_Interface interfaceKP)
        {
            node.Set(PropertyType.Prop_Interface, interfaceKP, null, Quality.Good);
        }

        internal static IPropertyDefinition SelectInterfaceForController(this IObjectBase node)
        {
            if (node != null)
            {
                // Takes the static Prop_Interface definition from the controller that owns the
                // node; GetDicInterfaceName relies on it for enum names.
                return FnController.GetDeviceController(node).PropertyStaticByType(PropertyType.Prop_Interface);
            }

            return null;
        }

        internal static string GetDicInterfaceName(this IObjectBase interfaceObject)
        {
            if (interfaceObject == null) return String.Empty;

            var definitionInterface = SelectInterfaceForController(interfaceObject.Parent());

            // The stored interface value is translated into the controller-side name through the
            // parent's controller definition. The result is String.Empty when no enum entry has
            // that value.
            var kpInterface = interfaceObject[PropertyType.Prop_Interface].Get(KP_Interface.Unknown);

            var enumValue = definitionInterface.FirstEnumByValue((int)kpInterface);

            return enumValue == null ? String.Empty : enumValue.ValueController;
        }

        internal static KP_Interface GetDicInterface(this IObjectBase node)
        {
            var kpInterface = KP_Interface.Unknown;
            // Any of the three caught read or conversion errors yields Unknown, so callers only
            // need to compare the result against Unknown.
            try
            {
                kpInterface = FnProperty.GetPropStatic(node, PropertyType.Prop_Interface, KP_Interface.Unknown);
            }
            catch (ArgumentException)
            {
                kpInterface = KP_Interface.Unknown;
            }
            catch (InvalidCastException)
            {
                kpInterface = KP_Interface.Unknown;
            }
            catch (FormatException)
            {
                kpInterface = KP_Interface.Unknown;
            }
            return kpInterface;
        }

        /// <summary>
        /// Falls back to a logic channel child (a meter's or a centre's channel, which holds the
        /// port it is on), otherwise to a TM module child, when the agent has no interface of its own.
        /// </summary>
        internal static KP_Interface InterfaceForAgent(this IObjectBase agentObj)
        {
            var kpInterface = agentObj.GetDicInterface();

            if (kpInterface == KP_Interface.Unknown)
            {
                IPropertyBase prop = null;
                // A logic channel child is tried first; a TM module child is used only when no
                // logic channel child exists.
                var deviceHydrant = agentObj.Child(c => c.IsLogicalChannel());

                if (deviceHydrant != null)
                {
                    prop = deviceHydrant[PropertyType.Prop_Interface];
                }
                else
                {
                    var deviceTM = agentObj.Child(FnController.IsModulesTM);
                    if (deviceTM != null) prop = deviceTM[PropertyType.Prop_Interface];
                }

                if (prop != null)
                {
                    kpInterface = prop.Get(KP_Interface.Unknown);
                    try
                    {
                        // When the child's stored value is still Unknown, the property
                        // definition's default value is parsed by enum name or number. A parse
                        // failure leaves Unknown.
                        if (kpInterface == KP_Interface.Unknown)
                        {
                            kpInterface =
                                (KP_Interface)
                                    Enum.Parse(typeof (KP_Interface), prop.Definition.DefaultValue.ToString());
                        }
                    }
                    catch (InvalidCastException)
                    {
                        kpInterface = KP_Interface.Unknown;
                    }
                    catch (ArgumentException)
                    {
                        kpInterface = KP_Interface.Unknown;
                    }
                }
            }

            return kpInterface;
        }

        internal static IObjectBase GetSimpleChild(this IObjectBase parent, IObjectDefinition definition)
        {
            // A child is returned only when the relation allows exactly one such child (LimitCount
            // 1); with any other limit the result is null, even if matching children exist.
            if (FnDictionary.FirstRelationByObjectDefinition(parent, definition).LimitCount != 1)
            {
                return null;
            }

            return parent.Child(child => child.Definition == definition);
        }

        /// <summary>
        /// Null on either side gives false. The same object gives true. When actual is itself a
        /// controller, it is compared with expect's owning controller; otherwise the two owning
        /// controllers are compared.
        /// </summary>
        internal static bool IsEqualController(this IObjectBase expect, IObjectBase actual)
        {
            if (expect == null || actual == null) return false;
            if (expect == actual)
            {
                return true;
            }

            var controller = FnController.GetDeviceController(expect);
            if (actual.Definition.Type == ObjectType.Controller)
            {
                return controller == actual;
            }

            var controller2 = FnController.GetDeviceController(actual);
            return controller == controller2;
        }

        internal static void SetProp(this IPropertyBase setProp, IPropertyBase getProp)
        {
            // A null source clears the target; a null target or copying a property onto itself
            // does nothing.
            if (setProp != getProp && setProp != null)
            {
                setProp.Value = getProp != null ? getProp.Value : null;
            }
        }

        internal static string GetTextFalse(this IObjectBase node)
        {
            return node.GetTextByIndex(0);
        }

        internal static string GetTextTrue(this IObjectBase node)
        {
            return node.GetTextByIndex(1);
        }

        internal static void SetTextFalse(this IObjectBase node, string val)
        {
            node.SetTextByIndex(0, val);
        }

        internal static void SetTextTrue(this IObjectBase node, string val)
        {
            node.SetTextByIndex(1, val);
        }

        private static string GetTextByIndex(this IObjectBase node, int index)
        {
            // Prop_Text holds "false text|true text", and Resources.TextOffOn is used when no
            // value is stored. An index beyond the split parts yields String.Empty.
            string[] sText = node.Get(PropertyType.Prop_Text, Resources.TextOffOn).Split(new[] { '|' });
            return index < sText.Count() ? sText[index] : string.Empty;
        }

        private static void SetTextByIndex(this IObjectBase node, int index, string val)
        {
            string text = node.Get(PropertyType.Prop_Text, Resources.TextOffOn);
            // Only the first two parts are kept; any further '|' parts of the stored text are
            // dropped.
            string[] temptext = new[] { string.Empty, string.Empty };
            var arrayOfStrings = text.Split(new[] { '|' });
            for (int i = 0; i < arrayOfStrings.Count() && i < temptext.Length; i++)
            {
                temptext[i] = arrayOfStrings[i];
            }
            // For example, stored "Off|On" with SetTextTrue("Yes") becomes "Off|Yes".
            temptext[index] = val;
            text = temptext[0] + "|" + temptext[1];
            // Trailing separators are removed: clearing the true text of "Off|On" stores "Off",
            // and clearing both parts stores an empty string.
            text = text.TrimEnd(new[] { '|' });
            node.Set(PropertyType.Prop_Text, text, null, Quality.Good);
        }

        internal static string NameCenter(this string centerName, ChannelKP channel)
        {
            // For example, "Pump" with a channel whose NumberSection is 0 becomes "Pump #К1", and
            // a null channel leaves "Pump".
            return centerName + (channel != null ? " #" : string.Empty) + NameID(channel);
        }

        internal static string NameID(this ChannelKP channel)
        {
            // Uses the one-based section number, so NumberSection 2 gives "К3".
            return channel == null ? string.Empty : ("К" + (channel.NumberSection + 1));
        }

        internal static string NameType(this string deviceName)
        {
            // Drops the channel suffix that NameCenter adds: text after the first '#' goes and
            // trailing spaces are trimmed, so "Pump #К1" gives "Pump".
            return deviceName.Split('#')[0].TrimEnd();
        }

        internal static string NameType(this IObjectBase device)
        {
            return device.Name.NameType();
        }
    }
}
