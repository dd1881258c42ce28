namespace Melnoro.Model.KP.Controllers.InternalMeasurements
{
    using Grid;

    /// <summary>
    /// Параметрировка внутренних аналоговых измерений КП
    /// </summary>
    public class IOControllerTIT : IOControllerBase
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса 'IOControllerTIT'
        /// Параметрировка внутренних аналоговых измерений КП
        /// </summary>
        /// <param name="device">Контроллер</param>
        /// <param name="inputOutput">Объект вход/выход</param>
        internal IOControllerTIT(Controller device, IObjectBase inputOutput) : base(device, inputOutput) { }
    }
}
