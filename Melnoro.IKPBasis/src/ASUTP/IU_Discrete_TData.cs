/*
 * Two variant enums in which TOP200 and SYBENOR carry different numbers, so casting one enum to
 * the other changes the variant.
 */
namespace Melnoro.IKPBasis.ASUTP
{
    public enum IU_IEC101_103
    {
        SYBENOR = 0,

        SPC = 1,

        IEC103 = 2,

        ResourceE4 = 3,

        IEC101 = 4,

        TOP200 = 5,

        BreslerBAVR = 6,
    }

    /// <summary>
    /// Протокол SPABus
    /// </summary>
    public enum IU_SPABus
    {
        TOP200 = 0,
        ABB = 1,
        SYBENOR = 2
    }
}
