/*
 * Interface redundancy kinds numbered 0 to 4, with No as the default.
 */
namespace Melnoro.IKPBasis.KP
{
    public enum KP_InterfaceTypeReserve
    {
        No,
        RingV1,
        RingV2,
        HSR,
        PRP
    }
}
