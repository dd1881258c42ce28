/*
 * Address size values 1 to 3 match their names; Undefined takes 4.
 */
namespace Melnoro.Model.Iec870.KP
{
    public enum IEC_AddressSize
    {
        e1 = 1,
        e2 = 2,
        e3 = 3,
        Undefined = 4,
    }
}
