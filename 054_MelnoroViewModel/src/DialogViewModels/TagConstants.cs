using Grid;

namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// Теги шаблонов, по которым группировка (GroupsOnProperties) раскладывает устройства по группам:
    /// устройства УСО/ИК КП производителя, устройства Modbus производителя (группа ИУ) и устройства
    /// АСУТП (группа СЭЭ, сокращение предприятия из тегов 19000..19999). Коды из свободного диапазона
    /// тегов, следом за TagID.GalaktikaUseTM.
    /// </summary>
    internal static class TagConstants
    {
        public const TagID USOIKKP_INFO = (TagID)32306;
        public const TagID MODBUS_VALNEVIA_DEVICE = (TagID)32307;
        public const TagID ASUTP = (TagID)32308;
    }
}
