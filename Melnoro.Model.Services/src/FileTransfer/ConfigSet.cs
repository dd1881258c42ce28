/*
 * Names four configuration sets, numbered 0 to 3, as an enum.
 */
namespace Melnoro.Model.Services.FileTransfer
{
    public enum ConfigSet
    {
        Default  = 0,
        Full  = 1,
        Accounting  = 2,
        HotStandby  = 3
    }
}
