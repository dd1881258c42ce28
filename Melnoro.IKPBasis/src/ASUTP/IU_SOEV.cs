/*
 * Default is -1 and Deny is 0, so an unset field of this type reads as Deny, not Default.
 */
namespace Melnoro.IKPBasis.ASUTP
{
    /// <summary>
    /// Поддержка записи/стирания ТС по IEC61850
    /// </summary>
    public enum IU_SOEV
    {
        Default = -1,

        Deny = 0,

        Correct = 1,

        Set = 2,
        CorrectEvents = 3,
        CorrectHour = 4,
        FirstEventCorrect = 5,
        NoCorrect = 6,
        NoCorrectPlus = 7,
        NotSet = 8,
    }
}
