/*
 * Base type whose two overridable address conversions return their input strings unchanged by
 * default.
 */
namespace Melnoro.CfgFiles.Common.AsutpCsv.dev
{
    internal class obj_iu
    {
        internal virtual string GetAdrInt(string adr)
        {
            return adr;
        }

        internal virtual string GetHiAdrInt(string hiAdr)
        {
            return hiAdr;
        }
    }
}
