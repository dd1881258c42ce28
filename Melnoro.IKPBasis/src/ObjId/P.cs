using Grid;

namespace Melnoro.IKPBasis.ObjId
{
    /// <summary>
    /// Коды свойств входа ТИТ модуля под короткими именами контроллера (R, S, T, AVGTIME); каждое имя - код Grid.PropertyType.
    /// </summary>
    public static class P
    {
        /// <summary> Время фильтрации </summary>
        public const PropertyType R = PropertyType.PROPERTY_FILTERTIME;
        /// <summary> Время подавления отказа </summary>
        public const PropertyType S = PropertyType.PROPERTY_TIMESUPPRESSIONOFREJECTION;
        /// <summary> Время подавления порога </summary>
        public const PropertyType T = PropertyType.PROPERTY_TIMESUPPRESSIONTHRESHOLD;
        /// <summary> Время усреднения </summary>
        public const PropertyType AVGTIME = PropertyType.PROPERTY_AVERAGINGTIME;
    }
}
