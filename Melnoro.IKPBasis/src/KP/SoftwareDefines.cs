/*
 * Version labels for controller software generations.
 */
namespace Melnoro.IKPBasis.KP
{
    public class SoftwareDefines
    {
        public const string KprSertVersion = "1.F.655";
        public const string Version07xx09xx = "V0.7-V0.9";
        public const string Version14xx = "V14.xx";
        /// <summary>
        /// The label for the 2xx/3xx/15xx generation reads only "V15.xx".
        /// </summary>
        public const string Version2xx3xx15xx = "V15.xx";
    }
}
