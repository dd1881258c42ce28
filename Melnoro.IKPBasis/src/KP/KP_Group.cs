/*
 * Controller groups spaced in hundreds from USPD to KPR, with later members placed between 501 and
 * 509, just above KPR.
 */
namespace Melnoro.IKPBasis.KP
{
    /// <summary>
    /// Группы контроллеров
    /// </summary>
    public enum KP_Group
    {
        Unknown = 0,
        USPD = 100,
        CP2 = 200,
        MP_nOS = 300,
        MP = 400,
        KPR = 500,
        Base = 501,
        KP_GROUP_MYTRANZIT_1 = 506,
        MNEMOFDR = 507,
        MODBUS_KITS = 508,
        MODBUS_SKSN = 509,
    }
}
