/*
 * Holds two fixed IP address strings, one for the first and one for the second MP in hot reserve.
 */
namespace Melnoro.Logic.KP.MP
{
    public static class MP_NetworkDefines
    {
        public const string DefaultRSIPForFirstMPInHotReserve = "10.98.76.1";
        public const string DefaultRSIPForSecondMPInHotReserve = "10.98.76.2";
    }
}
