/*
 * Holds one datagram of the UDP protocol and converts it to and from bytes. On the wire a message
 * is cmd, cmd_type, 6-byte destination and source MACs, a 4-byte indx and a 2-byte dlen. These are
 * followed by dlen data bytes and a 2-byte CRC, so a serialized message is 22 + dlen bytes long.
 * The query methods overwrite fields to build a specific request. The file-transfer ones first
 * call Init, which clears MACs, data and CRC and restores the default address, while the others
 * keep what the object already held. CRC_Calculate only returns a checksum, so CRC must be
 * assigned before ToBytes for it to be sent.
 */
namespace Melnoro.UDPclient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;

    using NLog;

    using Melnoro.CfgFiles.Common;
    using Melnoro.IKPBasis.KP;

    public class Msg
    {
        public const int MAX_NET_COUNT = 3; // Возможное количество сетевых интерфейсов в ѕ 

        /// <summary>
        /// 20 header bytes plus the 2-byte CRC trailer; data sits between them.
        /// </summary>
        public const int HEAD_LEN = 22;

        public const int MAX_MSG_LEN = 508;

        public const int MAX_DATA_LEN = MAX_MSG_LEN - HEAD_LEN; // 508 - 22

        /// <summary>
        /// 486 minus the 4-byte offset that leads each file chunk, leaving 482 bytes of file
        /// content.
        /// </summary>
        public const int MAX_DATA_LEN_WITHOUT_OFFSET = MAX_MSG_LEN - HEAD_LEN - 4;

        public byte cmd;

        public byte cmd_type;

        /// <summary>
        /// Both MACs are 6-byte arrays created by Init; methods copy into them rather than replace
        /// them, so a longer source array throws.
        /// </summary>
        public byte[] dest_mac;

        public byte[] src_mac;

        /// <summary>
        /// Step or chunk number within an exchange: file transfers use 0 for the name, 1 for the
        /// CRC, 2 after it and higher values for chunks.
        /// </summary>
        public uint indx;

        /// <summary>
        /// Count of meaningful bytes in data; only these are serialized.
        /// </summary>
        public ushort dlen;

        /// <summary>
        /// Always 486 bytes after Init, whatever dlen is.
        /// </summary>
        public byte[] data;

        public ushort CRC;

        /// <summary>
        /// Where the message goes; Init resets it to the configured broadcast address.
        /// </summary>
        public IPAddress ipaddress;

        public Msg()
        {
            this.Init();
        }

        private void Init()
        {
            this.dest_mac = new byte[6];
            this.src_mac = new byte[6];
            this.data = new byte[MAX_DATA_LEN];
            this.cmd_type = 0;
            this.dlen = 0;
            this.CRC = 0;
            // The broadcast address comes from the settings, so a run can point the search at 127.0.0.1.
            this.ipaddress = IPAddress.Parse(global::Melnoro.Model.Properties.Settings.Default.UdpBroadcastAddress);
        }

        #region  

        /// <summary>
        /// Parses a received datagram in place. Input shorter than 22 bytes changes nothing. If the
        /// total length minus 22 differs from the dlen just read, parsing stops after the header
        /// and data and CRC keep their earlier contents. Example: 30 bytes with dlen 8 fill
        /// data[0..7] from offsets 20–27 and CRC from 28–29.
        /// </summary>
        public void FromBytes(byte[] bytes)
        {
            if (bytes == null || bytes.Length.Equals(0) || bytes.Length < HEAD_LEN)
            {
                return;
            }

            int c = 0;

            this.cmd = bytes[c++];
            if (c >= bytes.Length)
                return;

            this.cmd_type = bytes[c++];
            if (c >= bytes.Length)
                return;

            Array.Copy(bytes, c, this.dest_mac, 0, 6);
            c += 6;
            if (c >= bytes.Length)
                return;

            Array.Copy(bytes, c, this.src_mac, 0, 6);
            c += 6;
            if (c >= bytes.Length)
                return;

            this.indx = BitConverter.ToUInt32(bytes, c);
            c += 4;
            if (c >= bytes.Length)
                return;

            this.dlen = BitConverter.ToUInt16(bytes, c);
            c += 2;
            if (c >= bytes.Length)
                return;

            if (bytes.Length - HEAD_LEN != this.dlen)
            {
                return;
            }

            if (this.dlen > 0)
            {
                Array.Copy(bytes, c, this.data, 0, this.dlen);
                c += this.dlen;
                if (c >= bytes.Length)
                    return;
            }

            // Read in the platform's byte order, the same order ToBytes writes; the value is
            // stored, not checked.
            this.CRC = BitConverter.ToUInt16(bytes, c);
            c += 2;
        }

        /// <summary>
        /// Writes a new 22 + dlen array: header at 0–19, data from 20, CRC at 20 + dlen. Integers
        /// go through BitConverter, so byte order is the platform's.
        /// </summary>
        public IEnumerable<byte> ToBytes()
        {
            byte[] bytes = new byte[HEAD_LEN + this.dlen];
            bytes[0] = this.cmd;
            bytes[1] = this.cmd_type;
            Array.Copy(this.dest_mac, 0, bytes, 2, 6);
            Array.Copy(this.src_mac, 0, bytes, 8, 6);
            Array.Copy(BitConverter.GetBytes(this.indx), 0, bytes, 14, 4);
            Array.Copy(BitConverter.GetBytes(this.dlen), 0, bytes, 18, 2);

            for (int i = 0; i < this.dlen; i++)
            {
                bytes[20 + i] = this.data[i];
            }

            Array.Copy(BitConverter.GetBytes(this.CRC), 0, bytes, 20 + this.dlen, 2);
            return bytes;
        }

        /// <summary>
        /// Exchanges the contents of the two MAC arrays in place, so a received message becomes
        /// addressed back to its sender.
        /// </summary>
        public void SwapMAC()
        {
            byte[] temp = new byte[6];

            this.dest_mac.CopyTo(temp, 0);
            this.src_mac.CopyTo(this.dest_mac, 0);
            temp.CopyTo(this.src_mac, 0);
        }

        #endregion

        #region CRC

        /// <summary>
        /// Twelve uppercase hex digits with no separators, the form HexStrToBytArr reads back.
        /// </summary>
        public string SrcMacString
        {
            get
            {
                return string.Format(
                    "{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}",
                    this.src_mac[0], 
                    this.src_mac[1], 
                    this.src_mac[2], 
                    this.src_mac[3], 
                    this.src_mac[4], 
                    this.src_mac[5]);
            }
        }

        /// <summary>
        /// Посчитать CRC сообщения
        /// </summary>
        /// <returns> Значение контрольной суммы</returns>
        public ushort CRC_Calculate()
        {
            // Serializes the message and drops the two trailing CRC bytes, so the current CRC
            // value does not affect the result. The first two bytes of the CRC16 CCITT X25 output
            // become the checksum, and the CRC field is left unchanged.
            byte[] sendBuffer = this.ToBytes().ToArray();
            byte[] sendBufferWithoutCRC = new byte[sendBuffer.Length - 2];
            Array.Copy(sendBuffer, sendBufferWithoutCRC, sendBufferWithoutCRC.Length);
            return BitConverter.ToUInt16(sendBufferWithoutCRC.CRC16_CCITT_X25(), 0);
        }

        public override string ToString()
        {
            // Shows header fields only; data and CRC are left out.
            return string.Format(
                "cmd={0}, cmd_type={1}, dest_mac={2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}, src_mac={8:X2}{9:X2}{10:X2}{11:X2}{12:X2}{13:X2}, indx={14}, dlen={15}",
                this.cmd,
                this.cmd_type,
                this.dest_mac[0],
                this.dest_mac[1],
                this.dest_mac[2],
                this.dest_mac[3],
                this.dest_mac[4],
                this.dest_mac[5],
                this.src_mac[0],
                this.src_mac[1],
                this.src_mac[2],
                this.src_mac[3],
                this.src_mac[4],
                this.src_mac[5],
                this.indx,
                this.dlen);
        }

        #endregion

        #region Client Messages

        /// <summary>
        /// Command 1 with no payload; without a MAC the destination is all 0xFF, the broadcast MAC.
        /// </summary>
        public void HelloQuery(byte[] mac = null)
        {
            this.cmd = 1;
            this.cmd_type = 0;
            this.indx = 0;
            this.dlen = 0;

            if (mac != null)
            {
                mac.CopyTo(this.dest_mac, 0);
            }
            else
            {
                for (int macInd = 0; macInd < this.dest_mac.Length; macInd++)
                    this.dest_mac[macInd] = 0xFF;
            }
        }

        /// <summary>
        /// Same as HelloQuery but with command 6.
        /// </summary>
        public void ACK_HelloQuery(byte[] mac)
        {
            this.cmd = 6;
            this.cmd_type = 0;
            this.indx = 0;
            this.dlen = 0;

            if (mac != null)
            {
                mac.CopyTo(this.dest_mac, 0);
            }
            else
            {
                for (int macInd = 0; macInd < this.dest_mac.Length; macInd++)
                    this.dest_mac[macInd] = 0xFF;
            }
        }

        /// <summary>
        /// Empty commands and commands over 485 characters leave the message untouched, since one
        /// data byte is the result flag. The text goes to data[1..], and data[0] is 1 when a result
        /// is wanted, else 2. Example: "dir" with needResult gives dlen 4 and data 1, 'd', 'i',
        /// 'r'.
        /// </summary>
        public void RunQuery(string runcmd, bool needResult, string strMac)
        {
            if (!runcmd.Any() || runcmd.Length > MAX_DATA_LEN - 1)
            {
                return;
            }

            // dest_mac keeps its old value if strMac has fewer than 12 characters.
            HexStrToBytArr(ref this.dest_mac, strMac, 6);

            this.cmd = 2;
            this.cmd_type = 0;
            this.indx = 0;
            this.dlen = (ushort)runcmd.Length;

            StrToBytArr(ref this.data, runcmd, this.dlen, 1);
            this.dlen++;
            this.data[0] = needResult ? (byte)1 : (byte)2;
        }

        /// <summary>
        /// Command 3: the file name fills data from index 0 and part goes into indx.
        /// </summary>
        public void GetFileQuery(string fname, string strMac, uint part)
        {
            if (!fname.Any() || !strMac.Any())
            {
                return;
            }

            HexStrToBytArr(ref this.dest_mac, strMac, 6);

            this.cmd = 3;
            this.cmd_type = 0;
            this.indx = part;
            this.dlen = (ushort)fname.Length;

            StrToBytArr(ref this.data, fname, this.dlen, 0);
        }

        /// <summary>
        /// Command 5 with no payload, addressed to strMac.
        /// </summary>
        public void CltDirQuery(string strMac)
        {
            this.cmd = 5;
            this.cmd_type = 0;
            this.indx = 0;
            this.dlen = 0;
            HexStrToBytArr(ref this.dest_mac, strMac, 6);
        }
        #endregion

        #region Другие методы обработки строк
        /// <summary>
        /// Parses len two-digit hex pairs from the start of src into dest; a too short src or dest
        /// leaves dest untouched. A pair that is not hex becomes 0xFF, so "00:1A:2B:3C:4D:5E" gives
        /// 00 FF FF 2B FF FF.
        /// </summary>
        public static void HexStrToBytArr(ref byte[] dest, string src, int len)
        {
            if (dest == null || dest.Length < len || string.IsNullOrWhiteSpace(src) || src.Length < len * 2)
            {
                return;
            }

            for (int i = 0; i < len; i++)
            {
                if (!byte.TryParse(src.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out dest[i]))
                {
                    dest[i] = 0xFF;
                }
            }
        }

        /// <summary>
        /// Each char is cast to its low byte. The length check ignores offset; RunQuery's 485 limit
        /// keeps offset 1 plus the text within the 486-byte array.
        /// </summary>
        private void StrToBytArr(ref byte[] dest, string src, int len, int offset = 0)
        {
            if (dest == null || dest.Length < len)
            {
                return;
            }

            for (int i = 0; i < len; i++)
            {
                dest[offset + i] = (byte)src[i];
            }
        }

        #endregion

        #region Методы, отвечающие за передачу файла от ѕ криптопроцессору

        /// <summary>
        /// «апрос о передачи файла от ксерокопии к оригинальному
        /// </summary>
        /// <param name="filename">название файла</param>
        /// <param name="mac">mac-адрес</param>
        /// <param name="ip">ip-адрес</param>
        public void GetFileExQuery(string filename, byte[] mac, IPAddress ip)
        {
            // Command 7 with indx 0 carries the file name as ASCII, where characters outside ASCII
            // are encoded as '?'.
            this.Init();
            byte[] ad = Encoding.ASCII.GetBytes(filename);
            this.cmd = 7;
            this.cmd_type = 0;
            this.indx = 0;
            this.dlen = (ushort)ad.Length;
            this.data.Initialize();
            ad.CopyTo(this.data, 0);
            mac.CopyTo(this.dest_mac, 0);
            this.ipaddress = ip;
        }

        /// <summary>
        /// «апрос о передачи одного куска файла
        /// </summary>
        /// <param name="index">индекс куска</param>
        /// <param name="offset">offset</param>
        /// <param name="mac">mac-адрес</param>
        /// <param name="ip">ip-адрес</param>
        public void GetFilePartQuery(uint index, uint offset, byte[] mac, IPAddress ip)
        {
            // Requests one chunk: indx is the chunk number and data the 4-byte offset.
            this.Init();
            this.cmd = 7;
            this.cmd_type = 0;
            this.indx = index;
            this.dlen = 4;
            this.data.Initialize();
            BitConverter.GetBytes(offset).CopyTo(this.data, 0);
            mac.CopyTo(this.dest_mac, 0);
            this.ipaddress = ip;
        }

        /// <summary>
        /// «апрос о передачей CRC файла
        /// </summary>
        /// <param name="mac">mac-адрес</param>
        /// <param name="ip">ip-адрес</param>
        public void GetFileExSendCRCQuery(byte[] fileCRC, byte[] mac, IPAddress ip)
        {
            // indx 1 carries the file's CRC bytes, and dlen follows their length.
            this.Init();
            this.cmd = 7;
            this.cmd_type = 0;
            this.indx = 1;
            this.data.Initialize();
            fileCRC.CopyTo(this.data, 0);
            this.dlen = (ushort)fileCRC.Length;
            mac.CopyTo(this.dest_mac, 0);
            this.ipaddress = ip;
        }

        /// <summary>
        /// «апрос о перередаче всего файла(физического и CRC)
        /// </summary>
        /// <param name="mac">mac-адрес</param>
        /// <param name="ip">ip-адрес</param>
        public void GetFileExEndTransactionQuery(byte[] mac, IPAddress ip)
        {
            // indx 2 with no payload.
            this.Init();
            this.cmd = 7;
            this.indx = 2;
            this.cmd_type = 0;
            this.data.Initialize();
            this.dlen = 0;
            mac.CopyTo(this.dest_mac, 0);
            this.ipaddress = ip;
        }

        /// <summary>
        /// АЅ«апрос о пересылке файла(размер и название файла)АА
        /// </summary>
        /// <param name="localFileName">локальное название файла</param>
        /// <param name="length">размер файла</param>
        /// <param name="mac">mac-адрес</param>
        /// <param name="ip">ip-адрес</param>
        public void PutFileEx_LengthAndFilenameQuery(string localFileName, int length, byte[] mac, IPAddress ip)
        {
            // Command 8 with indx 0: the 4-byte file length, then the ASCII name, so "a.txt" gives
            // dlen 9.
            this.Init();
            this.indx = 0;
            this.cmd = 8;
            this.cmd_type = 0;
            this.data.Initialize();
            mac.CopyTo(this.dest_mac, 0);
            BitConverter.GetBytes(length).CopyTo(this.data, 0);
            byte[] fb = Encoding.ASCII.GetBytes(localFileName);
            fb.CopyTo(this.data, 4);
            this.dlen = (ushort)(4 + fb.Length);
            this.ipaddress = ip;
        }

        /// <summary>
        /// ј—апрос на отправлениеПЅодного куска файла
        /// </summary>
        /// <param name="index">индекс куска</param>
        /// <param name="offset">offset</param>
        /// <param name="mac">mac-адрес</param>
        /// <param name="filePart">кусок файла</param>
        /// <param name="ip">ip-адрес</param>
        public void PutFileExPartQuery(uint index, int offset, byte[] mac, byte[] filePart, IPAddress ip)
        {
            // filePart may hold up to 482 bytes so that, after the 4-byte offset, it fits the
            // 486-byte data array; a longer part throws.
            this.Init();
            this.indx = index;
            this.cmd_type = 0;
            this.cmd = 8;
            this.data.Initialize();
            mac.CopyTo(this.dest_mac, 0);
            BitConverter.GetBytes(offset).CopyTo(this.data, 0);
            filePart.CopyTo(this.data, 4);
            this.dlen = (ushort)(4 + filePart.Length);
            this.ipaddress = ip;
        }

        /// <summary>
        /// ј—апрос на сравнение CRCќтпраєленнного файла с полученным
        /// </summary>
        /// <param name="CRC">CRC файла</param>
        /// <param name="mac">mac-адрес</param>
        /// <param name="ip">ip-адрес</param>
        public void PutFileEx_CompareCRCQuery(int CRC, byte[] mac, IPAddress ip)
        {
            // indx 1 with the CRC as a 4-byte payload.
            this.Init();
            this.indx = 1;
            this.cmd_type = 0;
            this.cmd = 8;
            mac.CopyTo(this.dest_mac, 0);
            this.data.Initialize();
            BitConverter.GetBytes(CRC).CopyTo(this.data, 0);
            this.dlen = 4;
            this.ipaddress = ip;
        }

        #endregion
    
        /// <summary>
        /// Коды команд в поле cmd (см. UDPCommands)
        /// </summary>
        public static class Command
        {
            public const byte CMD_HELLO = (byte)UDPCommands.HELLO;
            public const byte CMD_STRING = (byte)UDPCommands.RUN;
            public const byte CMD_GET_FILE = (byte)UDPCommands.GET_FILE;
            public const byte CMD_CLT_DIR = (byte)UDPCommands.GET_CLTDIR;
        }

        /// <summary>
        /// Типы сообщения в поле cmd_type (см. CmdType)
        /// </summary>
        public static class cmdType
        {
            public const byte CMD_TYPE_QUERY = (byte)CmdType.QUERY;
            public const byte CMD_TYPE_REPLY = (byte)CmdType.REPLY_OK;
        }
    }
}
