/*
 * Integer codes for module kinds, covering the subblocks and the MP02 modules. The values are not
 * in declaration order, each is distinct, and several numbers between 0 and 32 have no constant.
 */
namespace OPCBase
{
    public static class ModuleUserId
    {
        public const int SubblockTI = 1;
        public const int SubblockTII2 = 10;
        public const int SubblockTIT = 3;
        public const int SubblockTIT2 = 4;
        public const int SubblockTS = 0;
        public const int SubblockTS3 = 11;
        public const int SubblockTU = 5;
        public const int BuiltInMP02Group = 32; // Субмодуль "Общестанционные параметры, сигналы и команды"
        public const int TIT_MP02 = 20;
        public const int TS_MP02 = 18;
        public const int TU_MP02 = 19;
        public const int USO_MP02 = 21;
    }
}
