namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Класс методов-расширений
    /// </summary>
    public static class ExtensionKP
    {
        /// <summary>Проверяет попадание числа int в диапазон от begin до end.
        /// не включительно диапазон!</summary>
        /// <param name="x">Проверяемое число int</param>
        /// <param name="begin">Начало диапазона</param>
        /// <param name="end">Конец диапазона</param>
        /// <remarks>Корректно для неотрицательных чисел</remarks>
        public static bool in_range(this int x, int begin, int end)
        {
            // Half-open range [begin, end). 5.in_range(0, 5) is false and 4.in_range(0, 5) is
            // true. If begin >= end, the result is always false.
            return x >= begin && x < end;
        }

        /// <summary>Проверяет попадание числа uint в диапазон от begin до end.
        /// не включительно диапазон!</summary>
        /// <param name="x">Проверяемое число uint</param>
        /// <param name="begin">Начало диапазона</param>
        /// <param name="end">Конец диапазона</param>
        /// <remarks>Корректно для неотрицательных чисел</remarks>
        public static bool in_range(this uint x, uint begin, uint end)
        {
            // Same half-open rule as the int version: x == end is outside.
            return x >= begin && x < end;
        }

        /// <summary>Проверяет попадание числа int в диапазон от begin до end.
        /// включительно диапазон!</summary>
        /// <param name="x">Проверяемое число int</param>
        /// <param name="begin">Начало диапазона</param>
        /// <param name="end">Конец диапазона</param>
        /// <remarks>Корректно для неотрицательных чисел</remarks>
        public static bool in_interval(this int x, int begin, int end)
        {
            // Closed range [begin, end]. 5.in_interval(0, 5) is true. If begin > end, the result
            // is always false.
            return x >= begin && !(x > end);
        }

        /// <summary>Проверяет попадание числа uint в диапазон от begin до end.
        /// включительно диапазон!</summary>
        /// <param name="x">Проверяемое число uint</param>
        /// <param name="begin">Начало диапазона</param>
        /// <param name="end">Конец диапазона</param>
        /// <remarks>Корректно для неотрицательных чисел</remarks>
        public static bool in_interval(this uint x, uint begin, uint end)
        {
            // Same closed rule as the int version: x == end is inside.
            return x >= begin && !(x > end);
        }
    }
}
