/*
 * Fixed integer limits declared as constants. Assemblies that use them embed the values when they
 * are compiled.
 */
namespace Melnoro.CfgFiles.udcp2uf
{
    public static class SubbloksLimits
    {
        public const int CP2_TC = 3;
        public const int Sub_TC = 64;
        public const int Sub_TC3 = 64;
        public const int Sub_TII = 31;
        public const int Sub_TI = 64;
        public const int Sub_TIT = 48;
        public const int Sub_TU = 6;
    }
}
