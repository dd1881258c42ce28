using Grid;

namespace Melnoro.ViewModel.DialogViewModels
{
    /// <summary>
    /// Идентификаторы определений объектов, которые группировка шаблонов (GroupsOnProperties)
    /// сравнивает с Definition.ID.
    /// </summary>
    internal static class DefinitionsID
    {
        /// <summary>
        /// Объект КП (ЛК:КП): его шаблоны в одной группе могут повторяться.
        /// </summary>
        public const int KP_OBJ = (int)ObjectConsts.Naming_KP_Kp;
    }
}
