/*
 * Builds canned reply messages for the GetFileEx and PutFileEx exchanges, so tests can feed server
 * answers to the client. Each static method fills fresh Msg objects. The command is 7 when the
 * client fetches a file and 8 when it sends one. cmd_type is 1 for accepted and 2 for refused.
 * indx marks the step: 0 for the file name, 1 and 2 for the CRC stage, and higher values for data
 * chunks. The chunk replies can leave out chosen packets to imitate loss, and GetMACAddress reads
 * a local hardware address.
 */
namespace Melnoro.UDPclient
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;

    using Melnoro.CfgFiles.Common;

    /// <summary>The fake server for tests.</summary>
    public abstract class FakeServerForTests
    {
        #region Constants
        private const string BroadcastMac = "FFFFFFFFFFFF";

        /// <summary>
        /// Chunk payload size: a 508-byte message minus 22 header and CRC bytes minus the 4-byte
        /// offset, the same value as Msg.MAX_DATA_LEN_WITHOUT_OFFSET.
        /// </summary>
        private const int DATA_LENGTH_WITHOUT_OFFSET = 482;
        #endregion

        #region Static Methods

        #region Робота с MAC

        /// <summary>
        /// Strips spaces, tabs and colons and uppercases the rest, so "aa:bb:cc:dd:ee:ff" becomes
        /// "AABBCCDDEEFF".
        /// </summary>
        private static string NormalizeMac(string mac)
        {
            return mac.Replace(" ", string.Empty).Replace("\t", string.Empty).Replace(":", string.Empty).ToUpper();
        }

        /// <summary>
        /// Returns the physical address of the first interface whose address text is non-empty, as
        /// uppercase hex with no separators, or an empty string when no interface has one.
        /// </summary>
        public static string GetMACAddress()
        {
            NetworkInterface[] niList = NetworkInterface.GetAllNetworkInterfaces();
            string sMacAddr = string.Empty;

            foreach (NetworkInterface nil in niList)
            {
                // Checked at the top of the next pass, so the loop stops right after the first
                // interface that yielded an address.
                if (sMacAddr != string.Empty)
                {
                    break;
                }

                nil.GetIPProperties();
                sMacAddr = nil.GetPhysicalAddress().ToString();
            }

            return sMacAddr;
        }
        #endregion

        public static List<Msg> GetFileEx_ServerRecievedFileName()
        {
            Msg msg = new Msg();
            msg.cmd = 7;
            msg.cmd_type = 1;
            msg.indx = 0;
            msg.dlen = 4;
            // The 4-byte payload holds the integer 1 in the platform's byte order.
            BitConverter.GetBytes(1).CopyTo(msg.data, 0);
            return new List<Msg> { msg };
        }

        public static List<Msg> GetFileEx_ServerCancelledFileName()
        {
            Msg msg = new Msg();
            msg.cmd = 0x07;
            msg.cmd_type = 0x02;
            msg.indx = 0;
            return new List<Msg> { msg };
        }

        public static List<Msg> PutFileEx_ServerRecievedFileNameFileSize()
        {
            Msg msg = new Msg();
            msg.cmd = 8;
            msg.cmd_type = 1;
            msg.indx = 0;
            return new List<Msg> { msg };
        }

        public static List<Msg> PutFileEx_ServerCancelledFileNameFileSize()
        {
            Msg msg = new Msg();
            msg.cmd = 8;
            msg.cmd_type = 2;
            msg.indx = 0;
            return new List<Msg> { msg };
        }

        /// <summary>
        /// Returns two replies: indx 1 carries the file's CRC32 bytes, or the four bytes of -1 when
        /// isSuccess is false; indx 2 is an empty reply that follows it.
        /// </summary>
        public static List<Msg> GetFileEx_ServerRecieveCRCAndCompare(string filename, bool isSuccess)
        {
            Msg msg1 = new Msg(), msg2 = new Msg();
            byte[] temp;
            if (isSuccess)
            {
                temp = File.ReadAllBytes(filename).CRC32();
            }
            else
            {
                temp = BitConverter.GetBytes(-1);
            }

            temp.CopyTo(msg1.data, 0);
            msg1.dlen = (ushort)temp.Length;
            msg1.cmd = msg2.cmd = 7;
            msg1.cmd_type = msg2.cmd_type = 1;

            msg1.indx = 1;
            msg2.indx = 2;

            return new List<Msg> { msg1, msg2 };
        }

        /// <summary>
        /// Splits the file into chunks of up to 482 bytes, each prefixed by its 4-byte start
        /// offset. For a 1000-byte file: offsets 0, 482 and 964, lengths 482, 482 and 36, dlen 486,
        /// 486 and 40, indx 5, 6 and 7.
        /// </summary>
        public static List<Msg> GetFileEx_ServerSendsFile(string filename, uint[] lostPackagesIndexes)
        {
            List<Msg> msgs = new List<Msg>();
            byte[] ba = File.ReadAllBytes(filename);
            int i = 0, count = ba.Length;
            uint ind = 4;
            while (i < count)
            {
                Msg msg = new Msg();
                msg.cmd = 7;
                msg.cmd_type = 1;
                msg.indx = ind + 1;
                int len = count - i > DATA_LENGTH_WITHOUT_OFFSET ? DATA_LENGTH_WITHOUT_OFFSET : count - i;
                msg.dlen = (ushort)(len + 4);
                BitConverter.GetBytes(i).CopyTo(msg.data, 0);
                Buffer.BlockCopy(ba, i, msg.data, 4, len);
                msg.dlen = (ushort)(len + 4);
                i += len;
                // Loss is matched against the counter before the +1, so listing 4 drops the chunk
                // sent with indx 5.
                if (!lostPackagesIndexes.Contains(ind))
                {
                    msgs.Add(msg);
                }

                ind++;
            }

            return msgs;
        }

        /// <summary>
        /// Acknowledges sixteen chunks, counter 4 to 19, each with indx counter+1 and a 4-byte
        /// payload of counter*482; counter 4 gives indx 5 and payload 1928. Counters listed in
        /// lostPackagesIndexes get no acknowledgement.
        /// </summary>
        public static List<Msg> PutFileEx_ServerRecievesFile(string filename, uint[] lostPackagesIndexes)
        {
            List<Msg> msgs = new List<Msg>();
            for (uint index = 4; index < 20; index++)
            {
                if (!lostPackagesIndexes.Contains(index))
                {
                    Msg msg = new Msg();
                    msg.cmd = 8;
                    msg.cmd_type = 1;
                    msg.dlen = 4;
                    msg.indx = index + 1;
                    BitConverter.GetBytes(index * DATA_LENGTH_WITHOUT_OFFSET).CopyTo(msg.data, 0);
                    msgs.Add(msg);
                }
            }

            return msgs;
        }

        /// <summary>
        /// Single indx 1 reply to the CRC comparison with no payload: cmd_type 1 when isSuccess, 2
        /// otherwise.
        /// </summary>
        public static List<Msg> PutFileEx_ServerCompareCRC(string filename, bool isSuccess)
        {
            Msg msg = new Msg();
            msg.cmd = 8;
            msg.indx = 1;
            if (isSuccess)
            {
                msg.cmd_type = 1;
            }
            else
            {
                msg.cmd_type = 2;
            }

            return new List<Msg> { msg };
        }
        #endregion
    }
}
