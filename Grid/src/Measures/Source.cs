namespace Grid.Measures
{
    using System;

    /// <summary>
    /// Источник уставок
    /// </summary>
    [Serializable]
    public enum Source
    {
        /// <summary>
        /// Опрос автоматический
        /// </summary>
        AutoQuery,

        /// <summary>
        /// Опрос пользовательский с устройства
        /// </summary>
        UserQueryFromDevice,

        /// <summary>
        /// Опрос пользовательский с контроллера
        /// </summary>
        UserQueryFromController,

        /// <summary>
        /// Нарушение порога
        /// </summary>
        Threshold,

        /// <summary>
        /// Изменение значения
        /// </summary>
        ValueChange
    }
}
