/*
 * Immutable record that pairs an item identifier with a channel description, a controller
 * description and a controller type; the constructor sets each field once, and all of them are
 * read-only afterwards.
 */
using OPCBase;

namespace Melnoro.Channel.OPC
{
    public class ControllerInfo
    {
        public readonly string ItemId;
        public readonly string ChannelDescription;
        public readonly string ControllerDescription;
        public readonly ValneviaControllerType Type;

        public ControllerInfo(string itemId, string channelDescription, string controllerDescription,
            ValneviaControllerType type)
        {
            ItemId = itemId;
            ChannelDescription = channelDescription;
            ControllerDescription = controllerDescription;
            Type = type;
        }
    }
}
