/*
 * Immutable description of a new controller configuration, carrying the channel, controller name,
 * controller item ID, configuration file path and CRC. Level is set only inside the assembly.
 * ChannelItemId is the text before the first dot of ControllerItemId: "Ch1.Dev2.X" gives "Ch1",
 * and an ID with no dot gives the whole ID.
 */
using System.Linq;

namespace Melnoro.Import.OPC.Model.Client
{
    /// <summary>
    ///     Класс описывает конфигурацию коммуникационного модуля.
    /// </summary>
    public class NewConfigDescriptor
    {
        public readonly string ChannelName;
        public readonly string ControllerName;
        public readonly string ControllerItemId;
        public readonly string ConfigPath;
        public readonly uint Crc;

        /// <summary>
        /// The item ID comes first here, unlike the field order, so positional callers must pass it
        /// before the channel name.
        /// </summary>
        public NewConfigDescriptor(string controllerItemId, string channelName, string controllerName, string configPath, uint crc)
        {
            ChannelName = channelName;
            ControllerName = controllerName;
            ControllerItemId = controllerItemId;
            ConfigPath = configPath;
            Crc = crc;
        }

        public ChangesLevel Level { get; internal set; }

        /// <summary>
        ///     Идентификатор канала связи в OPC-сервере.
        /// </summary>
        public string ChannelItemId => ControllerItemId.Split('.').First();
    }
}
