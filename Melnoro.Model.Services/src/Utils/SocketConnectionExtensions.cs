namespace Melnoro.Model.Services.Utils
{
    internal static class SocketConnectionExtensions
    {
        private const string Unknown = "Unknown";

        private const string Available = "Available";

        private const string Unavailable = "Unavailable";

        internal static string Description(SocketConnectionState state)
        {
            switch (state)
            {
                case SocketConnectionState.Unknown:
                    return Unknown;
                case SocketConnectionState.Available:
                    return Available;
                case SocketConnectionState.Unavailable:
                    return Unavailable;
                default:
                    return string.Empty;
            }
        }
    }
}
