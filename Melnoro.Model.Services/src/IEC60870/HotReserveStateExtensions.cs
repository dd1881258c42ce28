/*
 * Extension methods that classify a HotReserveState for callers and give each of its four named
 * values a fixed Russian display name.
 */
namespace Melnoro.Model.Services.IEC60870
{
    public static class HotReserveStateExtensions
    {
        private const string HotReserveEnabledName = @"Включен";
        private const string HotReserveDisabledName = @"Отключен";
        private const string HotReserveNotAvailableName = @"Недоступен";
        private const string HotReserveUnknownName = @"Неизвестно";

        public static bool IsMutable(this HotReserveState state)
        {
            // Only Enabled and Disabled return true; NotAvailable and Unknown do not.
            return state == HotReserveState.Enabled || state == HotReserveState.Disabled;
        }

        public static bool IsDisabled(this HotReserveState state)
        {
            // NotAvailable counts as disabled, while Unknown is neither disabled nor enabled.
            return state == HotReserveState.Disabled || state == HotReserveState.NotAvailable;
        }

        public static bool IsEnabled(this HotReserveState state)
        {
            return state == HotReserveState.Enabled;
        }

        public static string ToName(this HotReserveState state)
        {
            switch (state)
            {
                case HotReserveState.Disabled:
                    return HotReserveDisabledName;
                case HotReserveState.Enabled:
                    return HotReserveEnabledName;
                case HotReserveState.NotAvailable:
                    return HotReserveNotAvailableName;
                case HotReserveState.Unknown:
                    return HotReserveUnknownName;
                // Any value outside the four named states yields an empty string rather than an
                // exception.
                default:
                    return string.Empty;
            }
        }
    }
}
