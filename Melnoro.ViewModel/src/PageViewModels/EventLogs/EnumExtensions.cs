/*
 * Extension methods that test and set flag bits on the two journal-type enums, with the same logic
 * for each; GetUpdateValue returns a new value and leaves the caller's variable alone, so callers
 * must store the result.
 */
namespace Melnoro.ViewModel.PageViewModels.EventLogs
{
    /// <summary>
    /// Разрешает изменение маск для журналов событий
    /// </summary>
    public static class ETypeJournalLinuxExtensions
    {
        public static bool IsEnabled(this ETypeJournalLinux srcData, ETypeJournalLinux mask)
        {
            return srcData.HasFlag(mask);
        }
        /// <summary>
        /// True ORs the mask in; false removes it only when HasFlag finds every bit of the mask
        /// set, so a mask with just some of its bits set is left as it is, and in the other case
        /// subtracting equals clearing those bits.
        /// </summary>
        public static ETypeJournalLinux GetUpdateValue(this ETypeJournalLinux srcData, bool offOn, ETypeJournalLinux mask)
        {
            if (offOn)
                srcData |= mask;
            else
            {
                if (srcData.HasFlag(mask))
                    srcData -= mask;
            }
            return srcData;
        }
    }
    public static class ETypeJournalQNXExtensions
    {
        public static bool IsEnabled(this ETypeJournalQNX srcData, ETypeJournalQNX mask)
        {
            return srcData.HasFlag(mask);
        }
        public static ETypeJournalQNX GetUpdateValue(this ETypeJournalQNX srcData, bool offOn, ETypeJournalQNX mask)
        {
            if (offOn)
                srcData |= mask;
            else
            {
                if (srcData.HasFlag(mask))
                    srcData -= mask;
            }
            return srcData;
        }
    }
}
