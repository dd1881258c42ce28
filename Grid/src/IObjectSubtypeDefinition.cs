namespace Grid
{
    /// <summary>
    /// Подтип объекта.
    /// </summary>
    public interface IObjectSubtypeDefinition
    {
        #region Properties
        /// <summary>
        /// Идентификатор.
        /// </summary>
        ObjectSubtype ID { get; }

        /// <summary>
        /// Название.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Шаблон имени (для объектов).
        /// </summary>
        string NameMask { get; }

        /// <summary>
        /// Минимальная длина номера.
        /// </summary>
        int OPCMinNumberWidth { get; }
        #endregion
    }
}
