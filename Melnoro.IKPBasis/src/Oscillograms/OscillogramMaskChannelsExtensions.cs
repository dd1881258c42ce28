namespace Melnoro.IKPBasis.Oscillograms
{
    /// <summary>
    /// Набор расширенний к <see cref="OscillogramMaskChannels"/>
    /// </summary>
    public static class OscillogramMaskChannelsExtensions
    {
        /// <summary>
        /// Проверка <see cref="OscillogramMaskChannels"/> на канал <paramref name="mask"/>
        /// </summary>
        /// <param name="srcData">Маска</param>
        /// <param name="mask">Канал</param>
        /// <returns>
        ///     <para>True - если маска <paramref name="srcData"/> включает канал <paramref name="mask"/></para>
        ///     <para>False - если маска <paramref name="srcData"/> не включает канал <paramref name="mask"/></para>
        /// </returns>
        public static bool IsEnabled(this OscillogramMaskChannels srcData, OscillogramMaskChannels mask)
        {
            // HasFlag is true for an empty mask, and for a combined mask only when every one of
            // its bits is set.
            return srcData.HasFlag(mask);
        }

        /// <summary>
        /// Получить обновленное значение <see cref="OscillogramMaskChannels"/> с обновленной позицией 
        /// flag-а для ток/напр. канала <paramref name="mask"/>
        /// </summary>
        /// <param name="srcData">Маска</param>
        /// <param name="offOn">Вкл/Выкл. канал <paramref name="mask"/></param>
        /// <param name="mask">Канал</param>
        /// <returns>Обновленное значение <see cref="OscillogramMaskChannels"/></returns>
        public static OscillogramMaskChannels GetUpdateValue(this OscillogramMaskChannels srcData, bool offOn, OscillogramMaskChannels mask)
        {
            var newMask = srcData;
            if (offOn)
            {
                newMask |= mask;
            }
            else
            {

                // The HasFlag check guards the subtraction; if only part of a combined mask is
                // set, nothing is cleared.
                if (srcData.HasFlag(mask))
                {
                    newMask -= mask;
                }
            }
            return newMask;
        }
    }
}
