/*
 * Hot standby role: main controller is 0, reserve is 1.
 */
namespace Melnoro.IKPBasis.KP
{
    public enum KP_HotReserveType
    {
        MainController = 0,
        Reserve,
    }
}
