namespace Melnoro.CfgFiles.Common.Journals.Enums
{
    /// <summary>
    /// CountPhases = Size = 3, one slot each for A, B and C.
    /// </summary>
    public static class PhaseTypes_Consts
    {
        /// <summary>
        /// Возвращает длину массива, необходимую для того, чтобы хранить значения с трех фаз.
        /// </summary>
        public const int CountPhases = (int)PhaseTypes.Size;


    }

    /// <summary>
    /// Типы фаз
    /// </summary>
    public enum PhaseTypes
    {
        /// <summary>
        /// неопределено
        /// </summary>
        Undefined = -1,

        /// <summary>
        /// Учитывается для циклического рассчета
        /// </summary>
        Begin = 0,
        /// <summary>
        /// Фаза А
        /// </summary>
        A = 0,
        /// <summary>
        /// Фаза B
        /// </summary>
        B = 1,
        /// <summary>
        /// Фаза C
        /// </summary>
        C = 2,
        /// <summary>
        /// Учитывается для циклического рассчета
        /// </summary>
        End = 3,
        /// <summary>
        /// Размерность, количество фаз. Используется для массивов
        /// </summary>
        Size = End,
        /// <summary>
        /// Суммарно по фазам (не считать фазой!)
        /// </summary>
        Summary = Size
    }
}
