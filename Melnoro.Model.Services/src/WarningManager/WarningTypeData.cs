/*
 * Maps a WarningType to a short code and a description text, which WarningItem uses for its
 * messages.
 */
namespace Melnoro.Model.Services.WarningManager
{
    public static class WarningTypeData
    {
        private const string WarningServiceCodeName = "WS";

        private const string ChannelSettings = "Проверьте параметры связи. " + "При записи неверных параметров возможно пропадание связи с контроллером";

        public static string GetCode(WarningType type)
        {
            // The code is "WS" followed by the enum's integer value.
            return WarningServiceCodeName + ((int)type);
        }

        public static string GetDescription(WarningType type)
        {
            if (type == WarningType.ChannelSettings)
            {
                return ChannelSettings;
            }
            // Types other than ChannelSettings have no text, so a WarningItem of such a type with
            // no message shows nothing after its code.
            return string.Empty;
        }
    }
}
