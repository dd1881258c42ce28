namespace Melnoro.IKPBasis.ObjId
{
    /// <summary> Лимиты общие  </summary>
    public enum CommonLimits
    {
        /// <summary>
        /// The same capacity of 32 appears as MAX_NUMBER_PINS_IN_GRID in several Limits enums.
        /// </summary>
        MAX_NUMBER_PINS_IN_GRID = 32, //Максимальная ёмкость раскладки
    }
}
