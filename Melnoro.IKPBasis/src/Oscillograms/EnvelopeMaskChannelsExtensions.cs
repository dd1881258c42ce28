namespace Melnoro.IKPBasis.Oscillograms
{
    /// <summary>
    /// Набор расширений для <see cref="EnvelopeMaskChannels"/>
    /// </summary>
    public static class EnvelopeMaskChannelsExtensions
    {
        /// <summary>
        /// Проверка <see cref="EnvelopeMaskChannels"/> на использование определнных каналов
        /// </summary>
        /// <param name="srcData">Проверяемая маска</param>
        /// <param name="mask">Конкретный канал</param>
        /// <returns><para>True - если маска <paramref name="srcData"/> включает канал <paramref name="mask"/>,</para>
        /// <para>False - если маска <paramref name="srcData"/> не включает канал <paramref name="mask"/></para></returns>
        public static bool IsEnabled(this EnvelopeMaskChannels srcData, EnvelopeMaskChannels mask)
        {
            // HasFlag is true for an empty mask, and for a combined mask only when every one of
            // its bits is set.
            return srcData.HasFlag(mask);
        }

        /// <summary>
        /// Получить обновленное значение <see cref="EnvelopeMaskChannels"/> с заданием позиции flag-а <paramref name="mask"/>
        /// </summary>
        /// <param name="srcData">Исходная маска</param>
        /// <param name="offOn">Вкл/Выкл. канал <paramref name="mask"/></param>
        /// <param name="mask">Позиция flag-а</param>
        /// <returns>Обновленное значение <see cref="EnvelopeMaskChannels"/></returns>
        public static EnvelopeMaskChannels GetUpdateValue(this EnvelopeMaskChannels srcData, bool offOn, EnvelopeMaskChannels mask)
        {
            var newMask = srcData;
            if (offOn)
            {
                newMask |= mask;
            }
            else
            {

                // Subtracting works only because HasFlag proved every bit of mask is present.
                // Without that check a clear bit would be borrowed and corrupt other channels.
                if (srcData.HasFlag(mask))
                {
                    // Subtracting here has the same effect as clearing the bits with &~ once
                    // HasFlag has passed. For a combined mask only partly set, nothing is cleared.
                    newMask -= mask;
                }
            }
            return newMask;
        }
    }
}
