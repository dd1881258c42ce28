/*
 * One-based numbering; 0 is Unknown, which is also the default value.
 */
namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Типы коммуникационных контроллеров
    /// </summary>
    public enum KitNumber
    {
        Unknown = 0,

        FirstDevice = 1,

        SecondDevice = 2,
    }
}
