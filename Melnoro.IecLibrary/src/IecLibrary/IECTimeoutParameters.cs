/*
 * Fixed millisecond step and ping timeouts, which IECParameters inherits as constants.
 */
namespace Melnoro.IecLibrary
{
    public class IECTimeoutParameters
    {
        public const int FileTransmitStepMs = 200;
        public const int WaitDataStepMs = 50;
        public const int WaitParamDataStepMs = 50;
        public const int TimeoutPingMs = 2500;
    }
}
