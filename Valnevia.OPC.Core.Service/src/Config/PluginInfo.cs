using System.Runtime.Serialization;

namespace Valnevia.OPC.Core.Service.Config
{
    [DataContract]
    public class PluginInfo
    {
        /// <summary>
        /// Идентификатор плагина (совпадает со значением ItemType для объектов типа Инстанс)
        /// </summary>
        [DataMember]
        public int Id;
        /// <summary>
        /// Имя плагина для показа в списке (для Инстанса, например, - "SC002")
        /// </summary>
        [DataMember]
        public string Name;
        /// <summary>
        /// Описание плагина (например - "УСО-2Н(к)-ТЭ-RTD-AI32")
        /// </summary>
        [DataMember]
        public string Description;
        /// <summary>
        /// Path and version of the plugin as reported by the server.
        /// </summary>
        [DataMember]
        public string Path;
        [DataMember]
        public string Version;
    }
}
