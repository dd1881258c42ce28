/*
 * Named integer codes for channel kinds, held as constants in a static class. They share the int
 * type of the UserID parameter of IDictionary.GetObjectByType and of IObjectDefinition.UserID.
 */
namespace OPCBase
{
    public static class ChannelUserId
    {
        /// <summary>
        /// Codes run from 0 through 18 with no gaps or repeats, so each value maps back to exactly
        /// one name.
        /// </summary>
        public const int Radio = 0;
        public const int ComPortOM = 1;
        public const int NetBios = 2;
        public const int BA = 3;
        public const int VirtualOM = 4;
        public const int ComPortIEC = 5;
        public const int VirtualIEC = 6;
        public const int SerialPortIU = 7;
        public const int BAIU = 8;
        public const int ComPortTM512 = 9;
        public const int IECNet = 10;
        public const int Gprs = 11;
        public const int VirtualOMAndIEC = 12;
        public const int VirtualIU = 13;
        public const int OMNet = 14;
        public const int IECNetSlave = 15;
        public const int IECComSlave = 16;
        public const int NetIU = 17;
        public const int IECNetMasterSlave = 18;
    }
}
