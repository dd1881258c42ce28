/*
 * Creates meter devices under the current equipment set object, either from a device template
 * matched by its CSV text or from one of the equipment's related definitions.
 * CreateMeterByTemplateCsv picks the definition and template, and CreateAgentDevice adds the
 * object, binds the template and creates the model agent. The requested interface is replaced when
 * the definition's tags do not list its group. The interface comes from SupportedInterfaces and
 * SelectFirstInterfaceByGroup. The new meter's station type and accounting flag follow the
 * accounting choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Grid;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using PropId = Melnoro.IKPBasis.ObjId.PropId;
using TagId = Melnoro.IKPBasis.ObjId.TagId;
using No = Melnoro.IKPBasis.TypeStation;

namespace Melnoro.Model.KP.Task
{
    public class HelperTasks : Controller.Task
    {
        /// <summary>
        /// Returns null when no definition matches. Without accounting, a null is returned when no
        /// relation is TEMPLATE_RZA_AGAT_2000. With accounting, a null is returned when the
        /// template lookup finds nothing, because the null definition stops CreateAgentDevice.
        /// </summary>
        public AgentDevice CreateMeterByTemplateCsv(string templateCsv, bool useAccounting = false)
        {
            var equipment = Controller.EquipmentSetObject();
            AgentDevice agentDevice = null;
            if (useAccounting)
            {
                // The first relation whose template-parameters property equals the CSV, ignoring
                // case, wins and ends the search.
                foreach (var relation in equipment.Definition.Relations)
                {
                    var definition = relation.Object;
                    // A relation without that property is compared using the default string, so it
                    // matches only if the CSV equals that default.
                    if (string.Equals(Grid.Logic.FnProperty.GetPropStatic(definition, PropId.TEMPLATE_PARAMETERS_IU, "```"),
                        templateCsv, StringComparison.CurrentCultureIgnoreCase))
                    {
                        agentDevice = CreateAgentDevice(KP_Interface.KP_INTERFACE_IEC60870, null, true, equipment, definition);
                        break;
                    }
                }
            }
            if (agentDevice == null)
            {
                var template = ExtensionsModel.MelnoroTemplates(ExtensionsModel.AddressSpace())
                    .TemplatesDeviceIU(null)
                    .TemplateIUByTemplateCsv(templateCsv);

                // Reached only when no related definition matched, so the device is built from the
                // template's own definition.
                if (useAccounting)
                    return CreateAgentDevice(KP_Interface.KP_INTERFACE_IEC60870, template, true, equipment, template?.Definition);

                // In the non-accounting path, the template is bound to a TEMPLATE_RZA_AGAT_2000
                // definition taken from the equipment's relations.
                foreach (var relation in equipment.Definition.Relations)
                {
                    if (relation.Object.Is(ObjectConsts.TEMPLATE_RZA_AGAT_2000))
                        return CreateAgentDevice(KP_Interface.KP_INTERFACE_IEC60870, template, false, equipment, relation.Object);
                }
                
            }
            return agentDevice;
        }

        protected AgentDevice CreateAgentDevice(KP_Interface iface, IObjectBase template, bool useAccounting, IObjectBase equipment, IObjectDefinition definition)
        {
            if (definition == null) return null;
            // A null result, like a null definition, ends creation with null before any template
            // binding or agent creation.
            var meterObject = InstanceCasket.GetInstance().Logic.AddObject(equipment, definition, -1);
            if (meterObject == null)
                return null;
            if (template != null)
                ExtensionsModel.AddressSpace().DeviceAsTemplate(meterObject, template);
            var supportedInterfaces = SupportedInterfaces(meterObject).ToArray();
            // For example, a definition tagged only for TCP yields the group Tcp, so a requested
            // IEC60870 interface becomes KP_INTERFACE_TCPUDP.
            if (!supportedInterfaces.Contains(iface.Group()))
                iface = SelectFirstInterfaceByGroup(supportedInterfaces);
            var agent = ExtensionsModel.Workspace()
                    .CreateModelAgentOnAdd(Controller.InterfaceByIndex(iface), meterObject, meterObject, meterObject.Properties);
            // A null is returned when no agent was created or when its device is not a Meter.
            var meter = agent?.Device as Meter;
            if (meter == null) return null;
            // Accounting devices get station type ASCUE, all others ASDU. Telemechanics is always
            // switched on.
            meter.TypeStation = useAccounting ? No.ASCUE : No.ASDU;
            meter.UseAccounting = useAccounting;
            meter.UseTelemechanics = true;
            return agent;
        }

        private static KP_Interface SelectFirstInterfaceByGroup(IEnumerable<KP_InterfaceGroup> supportedInterfaces)
        {
            // Takes the first group in the order SupportedInterfaces yields them. With no tags it
            // falls back to RS485, which, like any unlisted group, maps to IEC60870.
            switch (supportedInterfaces.IsNullOrEmpty() ? KP_InterfaceGroup.RS485 : supportedInterfaces.First())
            {
                case KP_InterfaceGroup.MasterScada:
                    return KP_Interface.KP_INTERFACE_SCADA_SERIAL_MD;
                case KP_InterfaceGroup.SlaveScada:
                    return KP_Interface.KP_INTERFACE_SCADA_SERIAL;
                case KP_InterfaceGroup.Tcp:
                    return KP_Interface.KP_INTERFACE_TCPUDP;
                default:
                    return KP_Interface.KP_INTERFACE_IEC60870;
            }
        }

        /// <summary>
        /// Yields groups lazily in a fixed order: MasterScada, RS485, SlaveScada, Tcp. That order
        /// decides which group SelectFirstInterfaceByGroup prefers.
        /// </summary>
        private static IEnumerable<KP_InterfaceGroup> SupportedInterfaces(IObjectBase meter)
        {
            if (meter.Definition.CheckTag(TagId.SUPPORTED_INTERFACE_SCADA_MD))
                yield return KP_InterfaceGroup.MasterScada;
            if (meter.Definition.CheckTag(TagId.SUPPORTED_INTERFACE_SERIAL))
                yield return KP_InterfaceGroup.RS485;
            if (meter.Definition.CheckTag(TagId.SUPPORTED_INTERFACE_SCADA))
                yield return KP_InterfaceGroup.SlaveScada;
            if (meter.Definition.CheckTag(TagId.SUPPORTED_INTERFACE_TCP))
                yield return KP_InterfaceGroup.Tcp;
        }
    }
}
