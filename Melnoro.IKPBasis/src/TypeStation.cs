/*
 * Unknown is -1, so the default value 0 is ASCUE.
 */
namespace Melnoro.IKPBasis
{
    /// <summary>
    /// Тип станции (АСДУ,АСКУЭ,СПАРК)
    /// </summary>
    public enum TypeStation
    {
        Unknown = -1,
        ASCUE,
        ASDU,
        SPARK,
    }
}
