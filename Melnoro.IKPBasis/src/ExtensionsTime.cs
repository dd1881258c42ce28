namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Расширения для классов работы с временем
    /// </summary>
    public static class ExtensionsTime
    {
        /// <summary>
        /// получение двузначного номера года (1 байт)
        /// </summary>
        /// <param name="y">номер года</param>
        /// <returns>y-2000 для годов от 2000, y-1900 для годов от 1900, иначе y</returns>
        public static byte CUT_BYTE_YEAR_SINCE_1970(ushort y)
        {
            // Keeps the last two digits for years from 1900 on. For example 2023 gives 23 and 1985
            // gives 85. Years below 1900 are passed through unchanged, so 99 stays 99.
            if (y >= 2000) return (byte)(y - 2000);
            if (y >= 1900) return (byte)(y - 1900);
            else return (byte)y;
        }

        /// <summary>
        /// расширяет двузначный год до четырехзначного ushort
        /// если меньше 70, то 2000+n2 (2000-2069), иначе 1900+n2 (1970-1999)
        /// </summary>
        /// <param name="y">двузначный номер года</param>
        /// <returns>четырехзначный год</returns>
        public static ushort GET_YEAR_CONSIDER_1970(ushort y)
        {
            // Two-digit years are pivoted at 70. For example 23 gives 2023 and 85 gives 1985.
            // Values of 100 and above are returned unchanged.
            if (y < 70) return (ushort)(y + 2000);
            if (y <= 99) return (ushort)(y + 1900);
            else return y;
        }
    }
}
