/*
 * Classifies the controller operating system and gives its version string.
 */
namespace Melnoro.IKPBasis.KP
{
    public static class KP_SystemExtensions
    {
        private const string Linux2_6_OSValnevia = "2.6";
        
        private const string Linux4_xx_OSValnevia = "4.14";
        
        /// <summary>
        /// Every value other than QNX425 counts as Linux, so exactly one of the two checks is true.
        /// </summary>
        public static bool IsLinuxSystem(this KP_System system) { return system != KP_System.QNX425; }
        
        public static bool IsQNXSystem(this KP_System system) { return system == KP_System.QNX425; }

        /// <summary>
        /// Only the two Linux members have a version string; QNX425 and any other value get an
        /// empty string.
        /// </summary>
        public static string GetVersionOSValnevia(this KP_System system)
        {
            switch (system)
            {
                case KP_System.Linux2_6:   return Linux2_6_OSValnevia;
                case KP_System.Linux4_xx:  return Linux4_xx_OSValnevia;
                default:                   return string.Empty;
            }
        }
    }
}
