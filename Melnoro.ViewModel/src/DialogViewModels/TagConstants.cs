using Grid;

namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// Теги шаблонов, по которым группировка (GroupsOnProperties) раскладывает устройства по группам:
    /// устройства УСО/ИК КП производителя, устройства Modbus производителя (группа ИУ) и устройства
    /// АСУТП (группа СЭЭ, сокращение предприятия из тегов 19000..19999).
    /// The IU and СЭЭ groups take the tags the model reads for a device's IU and accounting tasks
    /// (ExtensionsModel.SupportIU/SupportAccounting); no tag of the tree marks the maker's УСО/ИК КП
    /// devices, so USOIKKP_INFO stays a code from the free range, next to TagID.GalaktikaUseTM.
    /// </summary>
    internal static class TagConstants
    {
        public const TagID USOIKKP_INFO = (TagID)32306;
        public const TagID MODBUS_VALNEVIA_DEVICE = TagID.SoftwareIU;
        public const TagID ASUTP = TagID.SoftwareAccounting;
    }
}
