using System.Diagnostics.CodeAnalysis;

namespace Melnoro.IKPBasis.IEC60870
{
    /// <summary>
    /// BY_STATION is 20 and BY_GROUP_n is 20 + n, so BY_GROUP_16 is 36, the same numbers as
    /// GlobalPAnswer and GroupNPAnswer in TransferReason.
    /// </summary>
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    // Идентификатор типа данных
    public enum TypeSurvey
    {
        UNKNOWN = 0,
        /// <summary>
        /// REQUEST is 5, matching TransferReason.QData.
        /// </summary>
        REQUEST = 5,  // Команда общего опроса
        BY_STATION = 20,  // General Interrogation Общий опрос станции

        BY_GROUP_1,
        BY_GROUP_2,
        BY_GROUP_3,
        BY_GROUP_4,
        BY_GROUP_5,
        BY_GROUP_6,
        BY_GROUP_7,
        BY_GROUP_8,
        BY_GROUP_9,
        BY_GROUP_10,
        BY_GROUP_11,
        BY_GROUP_12,
        BY_GROUP_13,
        BY_GROUP_14,
        BY_GROUP_15,
        BY_GROUP_16,
    }
}
