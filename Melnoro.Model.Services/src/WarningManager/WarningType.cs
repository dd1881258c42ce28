/*
 * Lists warning kinds; ChannelSettings, value 1, is the only one.
 */
namespace Melnoro.Model.Services.WarningManager
{
    public enum WarningType
    {
        ChannelSettings = 1
    }
}
