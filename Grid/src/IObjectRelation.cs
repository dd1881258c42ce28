namespace Grid
{
    /// <summary>
    /// A rule for how one object definition may contain another.
    /// </summary>
    public interface IObjectRelation
    {
        /// <summary>
        /// FirstObject is the parent in the relation and Object is the child.
        /// </summary>
        int ID { get; }

        /// <summary>
        /// Родительский объект связи.
        /// </summary>
        IObjectDefinition FirstObject { get; }

        /// <summary>
        /// Дочерний объект связи.
        /// </summary>
        IObjectDefinition Object { get; }

        /// <summary>
        /// Тип связи.
        /// </summary>
        Relation Type { get; }

        /// <summary>
        /// Число обязательных для создания объектов.
        /// </summary>
        int RequiredCount { get; }

        /// <summary>
        /// Максимально допустимое количество созданных объектов.
        /// </summary>
        int LimitCount { get; }

        /// <summary>
        /// Минимальный возможный порядковый номер.
        /// </summary>
        int MinNumber { get; }

        /// <summary>
        /// Максимальный возможный порядковый номер.
        /// </summary>
        int MaxNumber { get; }

        /// <summary>
        /// Минимальный доступный номер.
        /// </summary>
        int MinSkipNumber { get; }

        /// <summary>
        /// Максимальный доступный номер.
        /// </summary>
        int MaxSkipNumber { get; }

        /// <summary>
        /// Номер по умолчанию.
        /// </summary>
        int DefaultNumber { get; }

        /// <summary>
        /// Объект создаётся в дереве без номера.
        /// </summary>
        bool NoNumberInName { get; }

        /// <summary>
        /// Идентификатор группы, в которую помещаются объекты при группировке в представлении.
        /// </summary>
        int GroupID { get; }

        /// <summary>
        /// Только для ОПК.
        /// </summary>
        bool ForOPC { get; }
        #region Methods

        /// <summary>
        /// Declared here so every relation gives its own text form.
        /// </summary>
        string ToString();

        #endregion
    }
}
