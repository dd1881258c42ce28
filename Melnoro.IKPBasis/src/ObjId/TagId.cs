using Grid;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Тэги определений устройств под именами контроллера; каждое имя - код Grid.TagID.
    /// </summary>
    public static class TagId
    {
        public const TagID ONE_DEVICE_FOR_ACCOUNTING = TagID.ONE_DEVICE_FOR_ACCOUNTING;
        public const TagID SUPPORTED_INTERFACE_SCADA_MD = TagID.SUPPORTED_INTERFACE_SCADA_MD;
        public const TagID SUPPORTED_INTERFACE_SERIAL = TagID.SUPPORTED_INTERFACE_SERIAL;
        public const TagID SUPPORTED_INTERFACE_SCADA = TagID.SUPPORTED_INTERFACE_SCADA;
        public const TagID SUPPORTED_INTERFACE_TCP = TagID.SUPPORTED_INTERFACE_TCP;
    }
}
