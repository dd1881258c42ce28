using Melnoro.IKPBasis.ASUTP;

namespace Melnoro.CfgFiles.Common.AsutpCsv
{
    /// <summary>
    /// Начальные пиннумы расписаний опроса ИУ: группа n опрашивается по пиннуму POLL_INTERVAL_GROUP + n
    /// (n = 0..16), журнал n - по пиннуму POLL_JOURNAL_GROUP + n (n = 0..15).
    /// </summary>
    public static class ConstantsPinnumsIU
    {
        public const int POLL_INTERVAL_GROUP = (int)PinnumIU.PollGroupInterval;

        public const int POLL_JOURNAL_GROUP = (int)PinnumIU.EventPollIntervalBegin;
    }
}
