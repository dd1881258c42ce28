namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Установочные номера комплекта
    /// </summary>
    public enum KitNumber
    {
        /// <summary>
        /// Устроиство без комплекта
        /// </summary>
        Unknown = -1,
        /// <summary>
        /// Первое устроиство
        /// </summary>
        FirstDevice = 0,
        /// <summary>
        /// Второе устроиство
        /// </summary>
        SecondDevice = 1
    }

    /// <summary>
    /// Helpers for the two-device kit numbering: 0 is the first device, 1 the second, -1 none.
    /// </summary>
    public static class KitNumberExtensions
    {
        /// <summary>
        /// Преобразоват число в номер комплекта 
        /// </summary>
        /// <param name="number">Число</param>
        /// <returns>Номер комплекта, если число входит в диапазон Номеров комплекта, иначе возвращает <see cref="KitNumber.Unknown"/></returns>
        public static KitNumber GetKitNumber(this int number)
        {
            // Only -1, 0 and 1 pass, so any other number maps to Unknown and never to an undefined
            // enum value.
            if (!System.Enum.IsDefined(typeof(KitNumber), number))
            {
                return KitNumber.Unknown; 
            }
            return (KitNumber)number;
        }

        /// <summary>
        /// Является ли  устроиство без комплекта 
        /// </summary>
        /// <param name="number">Устроиство</param>
        /// <returns>true - если устроиство без комплекта (<see cref="KitNumber.Unknown"/>), иначе - false</returns>
        public static bool IsUnknown(this KitNumber number)
        {
            return number == KitNumber.Unknown;
        }

        /// <summary>
        /// Является ли  устроиство первым 
        /// </summary>
        /// <param name="number">Устроиство</param>
        /// <returns>true - если устроиство первое (<see cref="KitNumber.FirstDevice"/>), иначе - false</returns>
        public static bool IsFirst(this KitNumber number)
        {
            return number == KitNumber.FirstDevice;
        }

        /// <summary>
        /// Является ли  устроиство вторым 
        /// </summary>
        /// <param name="number">Устроиство</param>
        /// <returns>true - если устроиство второе (<see cref="KitNumber.SecondDevice"/>), иначе - false</returns>
        public static bool IsSecond(this KitNumber number)
        {
            return number == KitNumber.SecondDevice;
        }

        /// <summary>
        /// Возвращает значения Устройства другого комплекта
        /// </summary>
        /// <param name="number">Текущее устроиство</param>
        /// <returns>Если (<paramref name="number"/> == <see cref="KitNumber.FirstDevice"/>) то <see cref="KitNumber.SecondDevice"/> иначе - <see cref="KitNumber.FirstDevice"/></returns>
        public static KitNumber AnotherNumber(this KitNumber number)
        {
            // Unknown also maps to FirstDevice, so the result is never Unknown.
            if (number == KitNumber.FirstDevice)
            {
                return KitNumber.SecondDevice;
            }
            return KitNumber.FirstDevice;
        }

        /// <summary>
        /// Unknown and any cast value outside the enum take defaultValue, which is MainController
        /// unless one is passed.
        /// </summary>
        public static KP.KP_HotReserveType ToReserveType(this KitNumber kit, KP.KP_HotReserveType defaultValue = KP.KP_HotReserveType.MainController)
        {
            switch (kit)
            {
                case KitNumber.FirstDevice:
                    return KP.KP_HotReserveType.MainController;
                case KitNumber.SecondDevice:
                    return KP.KP_HotReserveType.Reserve;
                default:
                    return defaultValue;
            }
        }
    }
}
