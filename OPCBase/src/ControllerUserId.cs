/*
 * Named integer codes for controller kinds, held as int constants like the other user-id classes.
 */
namespace OPCBase
{
    public static class ControllerUserId
    {
        public const int ARK = 0;
        public const int ARK2 = 1;
        public const int ARK2USO = 2;
        public const int USPD = 3;
        public const int ARK2Optim = 4;
        public const int TM512 = 5;
        public const int GroupAddress = 6;
        public const int USPD_CP = 7;
        public const int ModemMC = 8;
        public const int GPP = 9;
        public const int KPP = 10;
        /// <summary>
        /// The sequence skips 11 here and 14 before IECSlave; no constant in this class uses those
        /// codes.
        /// </summary>
        public const int MP4 = 12;
        public const int MP03 = 13;
        public const int IECSlave = 15;
        public const int KPR = 16;
        public const int IECMasterSlave = 17;
    }
}
