/*
 * Seven positions numbered implicitly from zero, from ConnectRS232 at 0 to CorruptedFiles at 6.
 */
namespace Melnoro.Model.KP.Controllers
{
    public enum HotStandbyCommonStatusPos
    {
        ConnectRS232,
        ConnectLAN,
        SyncedSoftware,
        SyncedNetstart,
        SyncedConfig,
        SyncedHotConfig,
        CorruptedFiles
    }
}
