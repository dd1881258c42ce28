/*
 * Connection state codes with explicit, non-contiguous values: Unknown is -1, Available 0, and 3,
 * 4, 7 and 9 are unassigned.
 */
using Melnoro.IKPBasis.CommonExtensions;

namespace Melnoro.IKPBasis.Common
{
    /// <summary>
    /// Вариант соответствия состояния
    /// </summary>
    public enum ConnectionAvailability
    {
        Unknown = -1,
        Available = 0,
        Unavailable = 1,
        CheckingConnection = 2,
        Fail = 5,
        NoConnection = 6,
        None = 8,
        Off = 10,
        Ok = 11,
        Processing = 12,
    }

}
