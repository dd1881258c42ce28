
namespace Grid.Logic
{
    public static class PairObjects
    {
        /// <summary>
        /// СвязанAn logicChannel device
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="def"></param>
        /// <returns></returns>
        public static bool IsLinkedLogicChannelAndDevice(IObjectBase parent,
            IObjectDefinition def)
        {
            // Checks only the parent's kind and the candidate definition; no existing link between
            // them is looked up.
            return parent.IsLogicalChannel() && def.IsDevice();
        }

        /// <summary>
        /// СвязанA с физическим устройством
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static bool IsLinkedLogicChannelAndDevice(IObjectBase parent,
            IObjectBase child)
        {
            return IsLinkedLogicChannelAndDevice(parent, child.Definition);
        }

        public static bool IsLinkedLogicChannelAndAgent(IObjectBase parent,
            IObjectDefinition def)
        {
            return parent.IsLogicalChannel() && def.IsAgent();
        }

            /// <summary>
        /// Связанa с физическим устройством
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static bool IsLinkedLogicChannelAndAgent(IObjectBase parent,
            IObjectBase child)
        {
            return IsLinkedLogicChannelAndAgent(parent, child.Definition);
        }

        public static bool IsObjectWaitingAgents(IObjectBase parent)
        {
            // Logical channels always take agents; other objects take them only when they carry
            // the ObjectWaitingAgents tag.
            return parent.IsLogicalChannel() || parent.CheckTag(TagID.ObjectWaitingAgents);
        }

        /// <summary>
        /// !!!! FnFinders.Localdevice TrackerEventBase.New TrackerIsMasterDevices.UpdateClient TrackerMasterFillDevicesExternalTM.UpdateClient
        /// !!!! FnFinders.FindChildObject FnFinders.FindChildAddressObject TrackerController.New
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="child">Кандидат</param>
        /// <returns></returns>
        public static bool IsLinkedConnectableDevices(IObjectBase parent,
            IObjectDefinition child)
        {
            // The ExternalTM tag takes precedence: such a parent accepts only children tagged for
            // the KP set, whatever other tags it has.
            if (parent.CheckTag(TagID.ExternalTM))
            {
                return child.CheckTag(TagID.LocateToComplectKP);
            }
            return parent.CheckTag(TagID.ExternalDevices) && child.CheckTag(TagID.LocateToRoot);
        }
    }
}
