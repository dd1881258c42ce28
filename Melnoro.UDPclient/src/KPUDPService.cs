/*
 * Finds controllers on the local networks over UDP and talks to them with a request/reply
 * protocol: remote commands, pings, and chunked file upload and download with retries and CRC
 * checks. Incoming datagrams arrive through the UDPWrapper DataRecieved event, are checked by CRC
 * and filed in _replies under their source MAC. Every operation builds a Msg, sends it through
 * SendMsg on the chosen interfaces, sleeps, then polls GetReplies with a predicate. Most
 * operations clear _replies when they start and when they end, so one instance should run one
 * operation at a time. Test mode lets replies be injected and stops the start-of-operation
 * clearing from wiping them.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melnoro.CfgFiles.Common;
using Melnoro.CfgFiles.ConfigIni;
using Melnoro.CfgFiles.UchetIni;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;

namespace Melnoro.UDPclient
{
    using Thread = System.Threading.Thread;

    public class KPUDPService
    {
        /// <summary>
        /// Raised with a positive byte count for each accepted incoming reply and with a negative
        /// count once per SendMsg call, however many interfaces the message went out on.
        /// </summary>
        public EventHandler<BytesTransferedArgs> BytesTransfered;
        public EventHandler<InfoKPAddedArgs> NewKPToListAdded;

        /// <summary>
        /// Used as the "any controller" address: GetReplies gathers replies from every source when
        /// given this value, and NetAlias addresses its route commands with it.
        /// </summary>
        private const string BroadcastMac = "FFFFFFFFFFFF";
        /// <summary>
        /// Starts as broadcast and is passed into most file-transfer queries; SetIPAddress replaces
        /// it, and GetFileExSize overwrites it from the first reply only while it still equals
        /// broadcast.
        /// </summary>
        private IPAddress _ipAddress;

        private readonly UDPWrapper _udp;
        /// <summary>
        /// Key is the reply's SrcMacString; the value pairs the local endpoint address that
        /// received the first reply from that MAC with every unconsumed reply from it. The receive
        /// callback writes it and polling loops read it, always under _lockerReplies.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, List<Msg>>> _replies;
        private readonly object _lockerReplies;

        /// <summary>
        /// Payload bytes per file part; offsets advance in these steps, so a 1000-byte file is cut
        /// at offsets 0, 482 and 964.
        /// </summary>
        private const int DATA_LENGTH_WITHOUT_OFFSET = 482;

        /// <summary>
        /// Milliseconds to wait after each send before polling for a reply.
        /// </summary>
        private int _sleepTimeout { get; set; }

        /// <summary>
        /// When true, PutRepliesForTest accepts replies and ClearRepliesBegin leaves _replies
        /// alone, so injected replies last until ClearRepliesEnd.
        /// </summary>
        public bool isTest = false;

        public KPUDPService()
        {
            _lockerReplies = new object();
            _udp = new UDPWrapper();
            // Every datagram the wrapper receives goes through OnDataRecieved, which is the only
            // place replies are added outside test mode.
            _udp.DataRecieved += OnDataRecieved;
            _replies = new Dictionary<string, Tuple<string, List<Msg>>>();
            _sleepTimeout = 20;
            _ipAddress = IPAddress.Broadcast;

            isTest = false;
        }

        /// <summary>
        /// Sends route commands to all controllers, broadcasts a hello, gathers controller data,
        /// drops duplicates and removes the routes again. With no local IPv4 address it returns an
        /// empty list at once. Any exception is logged and whatever list was built so far is
        /// returned, which may still be empty.
        /// </summary>
        public IEnumerable<InfoKP> FindAllKP()
        {
            // Stale replies from earlier operations would otherwise be read as hello answers.
            lock (_lockerReplies)
                _replies.Clear();

            List<InfoKP> infoKps = new List<InfoKP>();
            List<string> localIps = LocalIP4();
            if (!localIps.Any())
                return infoKps;

            var gateways = new[] { "10.0.0.10", "10.1.0.10", "10.2.0.10", "11.0.0.11", "12.0.0.12" };
            try
            {
                foreach (var gateway in gateways)
                    NetAlias(localIps.First(), gateway, true, false);

                // The route commands get no reply, so this fixed pause gives controllers time to
                // act on them before the hello goes out.
                Thread.Sleep(2000);
                SendHello();
                infoKps = CollectKpInfo().ToList();
                // Waits a short time after collection finishes, before the duplicate scan and
                // route removal.
                Thread.Sleep(150);

                // Two entries count as duplicates when the MACs of their first three ParamIP slots
                // match ignoring case; the later one is removed. The non-short-circuit & evaluates
                // all three comparisons every time.
                var count = infoKps.Count();
                for (int i = 0; i < count - 1; i++)
                {
                    for (int j = 1; j < count; j++)
                    {
                        // A removal decrements i, which can make it -1. This guard ends the inner
                        // scan then, and the outer i++ brings it back to 0. Example: entries A, B,
                        // A2 with A2 matching A: i=0, j=2 removes A2, count becomes 2, i becomes
                        // -1, the inner loop ends, i returns to 0 and A is compared with B.
                        if (i >= count || i < 0)
                            break;
                        if (!(i == j)
                            & infoKps[i].ParamIP[0].MAC.ToLower() == infoKps[j].ParamIP[0].MAC.ToLower()
                            & infoKps[i].ParamIP[1].MAC.ToLower() == infoKps[j].ParamIP[1].MAC.ToLower()
                            & infoKps[i].ParamIP[2].MAC.ToLower() == infoKps[j].ParamIP[2].MAC.ToLower())
                        {
                            infoKps.RemoveAt(j);
                            count--;
                            i--;
                        }
                    }
                }
                
                
                // These deletions run only on the normal path; if anything above throws, the catch
                // logs the error and the routes stay.
                foreach (var gateway in gateways)
                    NetAlias(localIps.First(), gateway, false, false);
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e, "Сбой при поиске контроллеров");
            }

            return infoKps;
        }

        /// <summary>
        /// Replaces rather than appends the reply list for the given key and tags it with the
        /// current _ipAddress. The key must be in the same form the polling code later uses, since
        /// GetReplies looks it up exactly.
        /// </summary>
        public void PutRepliesForTest(List<Msg> replies, string mac)
        {
            if (isTest)
            {
                lock (_lockerReplies)
                {
                    if (_replies.ContainsKey(mac))
                        _replies[mac] = new Tuple<string, List<Msg>>(_ipAddress.ToString(), replies);
                    else
                        _replies.Add(mac, new Tuple<string, List<Msg>>(_ipAddress.ToString(), replies));
                }
            }
        }

        public void SetSleepTimeout(int newTimeout)
        {
            _sleepTimeout = newTimeout;
        }

        public void SetIPAddress(string ipaddr)
        {
            _ipAddress = IPAddress.Parse(ipaddr);
        }

        public void ChangeIP(string mac, string ip, string mask)
        {
            if (string.IsNullOrWhiteSpace(mask))
                mask = "255.255.255.0";

            IPAddress parsedIp, parsedMask;
            if (!IPAddress.TryParse(ip, out parsedIp) || !IPAddress.TryParse(mask, out parsedMask)
                || parsedIp.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork
                || parsedMask.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
                return;

            for (int i = 1; i <= 3; i++)
            {
                var cmd = string.Format("ifconfig en{0} {1} netmask {2}", i, ip, mask);
                RunCommand(cmd, null, mac, false);
            }
        }

        /// <summary>
        /// Converts the MAC text to six bytes, sends a hello aimed at it and polls every 500 ms for
        /// a hello reply with data from that MAC. Returns true on the first such reply and false
        /// after about five seconds.
        /// </summary>
        public bool Ping(string macString)
        {
            macString = NormalizeMac(macString);

            lock (_lockerReplies)
                _replies.Clear();
            var mac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref mac, macString, UDPWrapper.ETHER_ADDR_LEN);
            SendHello(mac);
            var time = DateTime.Now;
            // Seconds is the seconds part of the TimeSpan; in the first minute that equals the
            // whole elapsed seconds, so this allows about ten polls.
            while ((DateTime.Now - time).Seconds < 5)
            {
                if (GetReplies(macString, reply => reply.dlen > 0 && reply.cmd == Msg.Command.CMD_HELLO).Any())
                    return true;
                Thread.Sleep(500);
            }
            return false;
        }

        public void StopService()
        {
            _udp.CloseAll();
        }

        public bool IsConnected()
        {
            return _udp.IsConnected;
        }

        /// <summary>
        /// Collects every IPv4 unicast address of the interfaces UDPWrapper uses, in interface
        /// order; FindAllKP uses only the first.
        /// </summary>
        private List<string> LocalIP4()
        {
            var ips = new List<string>();
            foreach (var inf in _udp.Interfaces)
            {
                var unicastIPAddresses = inf.GetIPProperties().UnicastAddresses
                    .Where(o => o.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                ips.AddRange(unicastIPAddresses.Select(ip => ip.Address.ToString()));
            }
            return ips;
        }

        /// <summary>
        /// The first reply from a MAC fixes the address stored for it; later replies from that MAC
        /// are appended and never change that address.
        /// </summary>
        private void AddReply(Msg reply, string ipAddress)
        {
            var strMac = reply.SrcMacString;
            lock (_lockerReplies)
            {
                if (!_replies.ContainsKey(strMac))
                {
                    var newrepls = new List<Msg> { reply };
                    _replies[strMac] = new Tuple<string, List<Msg>>(ipAddress, newrepls);
                }
                else
                    _replies[strMac].Item2.Add(reply);
            }
        }

        /// <summary>
        /// Polling loops call this after consuming a reply so that later polls don't return it
        /// again; an unknown MAC is ignored.
        /// </summary>
        private void RemoveReply(Msg reply)
        {
            var strMac = reply.SrcMacString;
            lock (_lockerReplies)
            {
                if (!_replies.ContainsKey(strMac))
                    return;
                _replies[strMac].Item2.Remove(reply);
            }
        }

        /// <summary>
        /// Parses the datagram and keeps it only if it is not of query type and its CRC field
        /// matches the recomputed CRC; anything else is dropped silently.
        /// </summary>
        private void OnDataRecieved(object sender, UDPDataRecievedArgs e)
        {
            var reply = new Msg();
            reply.FromBytes(e.Bytes);
            var calc = reply.CRC_Calculate();

            if (reply.cmd_type == Msg.cmdType.CMD_TYPE_QUERY || reply.CRC != calc)
                return;

            AddReply(reply, e.Client.Client.LocalEndPoint.ToString().Substring(0, e.Client.Client.LocalEndPoint.ToString().LastIndexOf(':')));
            if (BytesTransfered != null)
                BytesTransfered(this, new BytesTransferedArgs(reply.ToBytes().Count()));
        }

        /// <summary>
        /// With no srcMac the message goes out on every interface, with src_mac set to that
        /// interface's physical address before each send. With srcMac only interfaces whose first
        /// six address bytes equal it are used. The same Msg object is changed on each pass, so its
        /// src_mac ends up holding the last interface's address.
        /// </summary>
        private void SendMsg(Msg msg, byte[] srcMac = null)
        {
            if (srcMac == null)
            {
                foreach (var inf in _udp.Interfaces)
                {
                    msg.src_mac = inf.GetPhysicalAddress().GetAddressBytes();
                    _udp.SendMessage(msg, inf);
                }
            }
            else
            {
                foreach (var inf in _udp.Interfaces)
                {
                    var physicalAddress = inf.GetPhysicalAddress().GetAddressBytes();
                    msg.src_mac = physicalAddress;
                    bool isAdd = true;
                    for (int i = 0; i < 6; i++)
                    {
                        if (physicalAddress[i] != srcMac[i])
                        {
                            isAdd = false;
                            break;
                        }
                    }

                    if (isAdd)
                        _udp.SendMessage(msg, inf);
                }
            }
            // Raised once even when no interface matched srcMac.
            if (BytesTransfered != null)
                BytesTransfered(this, new BytesTransferedArgs(-msg.ToBytes().Count()));
        }

        /// <summary>
        /// Reads a file in parts, asking for index 0, 1, 2 and so on and appending each part's data
        /// to fdata. GetDataFromFileData returns true on a short part and also on a five-second
        /// timeout, so a silent controller ends the loop with whatever has arrived. This path never
        /// clears _replies.
        /// </summary>
        public void GetFile(string fname, string mac, out List<byte> fdata)
        {
            mac = NormalizeMac(mac);
            var msg = new Msg();
            var ended = false;
            fdata = new List<byte>();
            // Unchecked lets the index wrap to 0 past uint.MaxValue instead of throwing.
            unchecked
            {
                uint index = 0;
                while (!ended)
                {
                    msg.GetFileQuery(fname, mac, index);
                    SendMsg(msg);
                    ended = GetDataFromFileData(mac, fdata);
                    index++;
                }
            }
        }

        /// <summary>
        /// Uploads in three stages: announce size and name, send the parts, then confirm the CRC.
        /// The mac string is used unchanged both for parsing into bytes and as the _replies key, so
        /// it must already be in the form SrcMacString produces. Each stage clears _replies when it
        /// ends, which covers the success path that returns before ClearRepliesEnd.
        /// </summary>
        public bool PutFileEx(string localFileName, string mac, string remoteFileName)
        {
            ClearRepliesBegin();
            bool isSizeSuccessful = false;
            bool isCompleteTransfered = false;
            // The attempt runs in the loop's iterator, so the condition is checked after each one:
            // i=0 passes the check, PutFileExSize runs and i becomes 1, and a success stops
            // further attempts. That allows at most three tries.
            for (int i = 0; i < 3 && !isSizeSuccessful; isSizeSuccessful = PutFileExSize(localFileName, mac, remoteFileName), i++) ;

            if (isSizeSuccessful)
            {
                // The CRC stage runs only when every part, including those resent by
                // TryPutLostPackages, was acknowledged.
                if (TryPutFileEx(localFileName, mac))
                    isCompleteTransfered = PutFileExCompareCRC(localFileName, mac);
                return isCompleteTransfered;
            }
            ClearRepliesEnd();
            return false;
        }

        /// <summary>
        /// In test mode this does nothing, so replies injected before the call are still there when
        /// the operation polls.
        /// </summary>
        private void ClearRepliesBegin()
        {
            if (isTest == false)
            {
                lock (_lockerReplies)
                    _replies.Clear();
            }
        }

        /// <summary>
        /// Always clears, test mode or not, so injected replies serve a single operation.
        /// </summary>
        private void ClearRepliesEnd()
        {
            lock (_lockerReplies)
                _replies.Clear();
        }

        /// <summary>
        /// Opens the local file only to read its length, then sends the length-and-name query up to
        /// five times. It succeeds on the first reply-type message with indx 0 from this MAC.
        /// </summary>
        public bool PutFileExSize(string localFileName, string mac, string remoteFileName)
        {
            ClearRepliesBegin();
            bool isSuccess = false;
            var byMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref byMac, mac, UDPWrapper.ETHER_ADDR_LEN);
            var msgIncomingPart = new Msg();
            FileStream fs = new FileStream(localFileName, FileMode.Open, FileAccess.Read);
            int length = (int)fs.Length;
            msgIncomingPart.PutFileEx_LengthAndFilenameQuery(remoteFileName, length, byMac, _ipAddress);
            for (int i = 0; i < 5; i++)
            {
                SendMsg(msgIncomingPart);
                Thread.Sleep(_sleepTimeout);
                var repliesInLoop = GetReplies(mac, reply => (reply.cmd_type == Msg.cmdType.CMD_TYPE_REPLY) && (reply.indx == 0));
                if (repliesInLoop.Any())
                {
                    isSuccess = true;
                    // GetReplies returns a new list, so clearing it leaves _replies untouched.
                    repliesInLoop.Clear();
                    break;
                }
            }
            fs.Close();
            ClearRepliesEnd();
            return isSuccess;
        }

        /// <summary>
        /// Sends the file in parts of up to 482 bytes, starting at index 4, and expects a
        /// reply-type message carrying index + 1. The loop also runs at offset == fileLength, so an
        /// empty last part is always sent. For 1000 bytes that gives index 4 at offset 0, 5 at 482,
        /// 6 at 964 (36 bytes) and 7 at 1000 (0 bytes); an empty file sends only index 4 with no
        /// data.
        /// </summary>
        public bool TryPutFileEx(string localFileName, string mac)
        {
            ClearRepliesBegin();
            var msgPart = new Msg();
            Dictionary<int, int> lostPackages = new Dictionary<int, int>();
            FileStream fs = new FileStream(localFileName, FileMode.Open, FileAccess.Read);
            long fileLength = fs.Length;
            int offset = 0;
            var srcMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref srcMac, mac, UDPWrapper.ETHER_ADDR_LEN);
            bool isSuccess = false;

            for (uint index = 4; offset <= fileLength; index++)
            {
                byte[] data;
                if (fileLength - offset >= DATA_LENGTH_WITHOUT_OFFSET)
                    data = new byte[DATA_LENGTH_WITHOUT_OFFSET];
                else
                    data = new byte[fileLength - offset];                

                fs.Position = offset;
                fs.Read(data, 0, data.Length);
                msgPart.PutFileExPartQuery(index, offset, srcMac, data, _ipAddress);

                for (int i = 0; i < 3; i++) 
                {
                    // isSuccess is reset before each send and set true only when that send got no
                    // reply, so it ends true only after three silent attempts. The part is then
                    // recorded as lost, mapping its index to its offset.
                    isSuccess = false;
                    SendMsg(msgPart);
                    Thread.Sleep(_sleepTimeout);
                    var replies = GetReplies(mac, reply => (reply.indx == index + 1) && (reply.cmd_type == Msg.cmdType.CMD_TYPE_REPLY));
                    if (replies.Any())
                        break;
                    isSuccess = true;
                    replies.Clear();
                }
                if (isSuccess)
                    lostPackages.Add((int)index, offset);
                if (offset == fileLength)
                    break;
                // When exactly 482 bytes or fewer remain, offset jumps to the end, so the next
                // pass sends the empty part and then breaks.
                if (fileLength - offset > DATA_LENGTH_WITHOUT_OFFSET)
                    offset += DATA_LENGTH_WITHOUT_OFFSET;
                else 
                    offset = (int)fileLength;
            }

            fs.Close();

            ClearRepliesEnd();

            // Lost parts get a second pass; the upload succeeds only if that pass gets them all
            // acknowledged.
            if (lostPackages.Any())
                return TryPutLostPackages(lostPackages, mac, localFileName);

            return true;
        }

        /// <summary>
        /// Resends each lost part, up to five times each, and waits for a reply-type message
        /// carrying its index + 1. Acknowledged entries are removed from the caller's dictionary,
        /// so whatever remains afterwards are the parts that never got through, and the result is
        /// false.
        /// </summary>
        public bool TryPutLostPackages(Dictionary<int, int> lostPackages, string mac, string localFileName)
        {
            ClearRepliesBegin();
            Msg msgPart = new Msg();
            FileStream fs = new FileStream(localFileName, FileMode.Open, FileAccess.Read);
            BinaryReader br = new BinaryReader(fs);
            Int64 fileLength = fs.Length;
            var srcMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref srcMac, mac, UDPWrapper.ETHER_ADDR_LEN);

            for (int j = 0; j < lostPackages.Count; j++)
            {
                var package = lostPackages.ElementAt(j);
                byte[] data;

                if (fileLength - package.Value >= DATA_LENGTH_WITHOUT_OFFSET)
                    data = new byte[DATA_LENGTH_WITHOUT_OFFSET];
                else
                    data = new byte[fileLength - package.Value];
                // The BinaryReader reads from the underlying stream at its current position, so
                // setting fs.Position picks the part.
                fs.Position = package.Value;
                br.Read(data, 0, data.Length);
                msgPart.PutFileExPartQuery((uint)package.Key, package.Value, srcMac, data, _ipAddress);
                
                for (int i = 0; i < 5; i++)
                {
                    SendMsg(msgPart);
                    Thread.Sleep(_sleepTimeout);
                    var replies = GetReplies(mac, reply => ((reply.indx == (package.Key + 1)) && (reply.cmd_type == Msg.cmdType.CMD_TYPE_REPLY)));
                    if (replies.Any())
                    {
                        replies.Clear();
                        lostPackages.Remove(package.Key);
                        // After a removal the entries shift down one position, so j is stepped
                        // back to read position j again.
                        j--;
                        break;
                    }
                    replies.Clear();
                }
            }

            br.Close();
            fs.Close();
            ClearRepliesEnd();
            if (lostPackages.Any())
                return false;
            return true;
        }

        /// <summary>
        /// Sends the local file's CRC32 up to five times. Any reply-type message with indx 1 counts
        /// as success; its payload is not examined here.
        /// </summary>
        public bool PutFileExCompareCRC(string localFileName, string mac)
        {
            bool isSuccess = false;
            var srcMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref srcMac, mac, UDPWrapper.ETHER_ADDR_LEN);
            Msg msgIncomingPart = new Msg();
            // BitConverter reads the first four CRC bytes in the machine's byte order, and the
            // controller receives it in that form.
            int crcForCompare = BitConverter.ToInt32(ExtensionsCrc.CRC32(File.ReadAllBytes(localFileName)), 0);
            msgIncomingPart.PutFileEx_CompareCRCQuery(crcForCompare, srcMac, _ipAddress);
            for (int i = 0; i < 5; i++)
            {
                SendMsg(msgIncomingPart);
                Thread.Sleep(_sleepTimeout);
                var repliesInLoop = GetReplies(mac, reply => (reply.indx == 1) && (reply.cmd_type == Msg.cmdType.CMD_TYPE_REPLY));
                if (repliesInLoop.Any())
                {
                    isSuccess = true;
                    break;
                }
                repliesInLoop.Clear();
            }
            ClearRepliesEnd();
            return isSuccess;
        }

        /// <summary>
        /// Downloads into a temporary file through size query, part download and CRC check, and
        /// copies it to localFileName only when the CRCs match and a name was given, replacing any
        /// file already there. The default empty name just verifies the remote file. Unchecked lets
        /// index arithmetic wrap rather than throw.
        /// </summary>
        public bool GetFileEx(string remoteFileName, string mac, string localFileName = "")
        {
            ClearRepliesBegin();
            string tempFileName = Path.GetTempFileName();
            mac = NormalizeMac(mac);
            int sizeOfFile = -1;
            // The size query runs in the iterator, so up to three attempts are made until one
            // returns a non-negative size.
            for (int i = 0; i < 3 && sizeOfFile < 0; sizeOfFile = GetFileExSize(remoteFileName, mac), i++);
            if (sizeOfFile == -1)
                return false;
            unchecked
            {
                uint lastIndex = 0;
                int offset = 0;

                bool isGetOk = false;
                for (int i = 0; i < 3 && !isGetOk; i++)
                    isGetOk = TryGetFile(remoteFileName, sizeOfFile, tempFileName, mac, out lastIndex, out offset);
                if (!isGetOk) 
                    return false;

                // lastIndex and offset tell GetAndCompareCRC where the part sequence ended, so it
                // can ask for the position just after it.
                bool isEqualCRCs = GetAndCompareCRC(tempFileName, remoteFileName, sizeOfFile, mac, lastIndex, offset);

                if (isEqualCRCs && localFileName != string.Empty)
                {
                    if (File.Exists(localFileName))
                        File.Delete(localFileName);
                    File.Copy(tempFileName, localFileName);
                }

                File.Delete(tempFileName);
                ClearRepliesEnd();

                if (isEqualCRCs)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Sends the file query up to five times and takes the first reply-type message; its first
        /// four data bytes, read in machine byte order, are the size. For example 10 27 00 00 gives
        /// 10000 on a little-endian machine. Returns -1 when no reply comes.
        /// </summary>
        public int GetFileExSize(string remoteFileName, string mac)
        {
            ClearRepliesBegin();
            var byMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref byMac, mac, UDPWrapper.ETHER_ADDR_LEN);
            var msgIncomingPart = new Msg();
            var reply = new Msg();
            msgIncomingPart.GetFileExQuery(remoteFileName, byMac, _ipAddress);
            var replies = new List<Msg>();
            for (int i = 0; i < 5; i++)
            {
                SendMsg(msgIncomingPart);
                Thread.Sleep(_sleepTimeout);
                replies = GetReplies(mac, repl => repl.cmd_type == Msg.cmdType.CMD_TYPE_REPLY);
                if (replies.Any())
                    break;
            }
            if (!replies.Any())
                return -1;

            foreach (var repl in replies)
            {
                if (repl.cmd_type == Msg.cmdType.CMD_TYPE_REPLY)
                {
                    reply = repl;
                    break;
                }                
            }

            // The address copied in comes from GetReplies, which sets ipaddress to the local
            // endpoint address OnDataRecieved stored for that MAC.
            if (_ipAddress == IPAddress.Broadcast)
                _ipAddress = reply.ipaddress;

            return BitConverter.ToInt32(reply.data.Take(sizeof(int)).ToArray(), 0);         
        }

        /// <summary>
        /// Downloads parts of 482 bytes from index 4 at offsets counter × 482, writing each at its
        /// offset in a newly created or truncated file. A part's reply carries index + 1, and its
        /// last four data bytes are dropped. The loop stops once the part with 482 or fewer bytes
        /// left has arrived, or when the offset passes sizeOfFile. If that last part never arrived,
        /// lastIndex stays 0.
        /// </summary>
        public bool TryGetFile(string remoteFileName, int sizeOfFile, string localFileName, string mac, out uint lastIndex, out int offset)
        {
            ClearRepliesBegin();
            lastIndex = 0;
            Msg msgIncomingPart = new Msg();
            var srcMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref srcMac, mac, UDPWrapper.ETHER_ADDR_LEN);

            msgIncomingPart.GetFileExQuery(remoteFileName, srcMac, _ipAddress);

            bool ended = false;
            FileStream fs = new FileStream(localFileName, FileMode.Create, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);
            offset = 0;
            var lostPackages = new Dictionary<int, int>();

            for (uint index = 4, cntOfPackages = 0; !ended; index++, cntOfPackages++)
            {
                bool isAnotherPack = false;
                // For size 1000 the offsets are 0, 482 and 964; at 964 only 36 bytes remain, so
                // that part sets ended and lastIndex = 6. For size 964 the part at 482 already
                // ends it, so no empty part is requested.
                offset = (int)cntOfPackages* DATA_LENGTH_WITHOUT_OFFSET;
                if (offset > sizeOfFile)
                    break;
                

                msgIncomingPart.GetFilePartQuery(index,
                    (uint)offset,
                    srcMac,
                    _ipAddress);
                
                for (int i = 0; i < 5; i++)
                {
                    SendMsg(msgIncomingPart);
                    Thread.Sleep(_sleepTimeout);

                    // The match is on index only; the message type is not checked.
                    var repliesInLoop = GetReplies(mac, repl => repl.indx == (index + 1));
                    bool isResend = true;
                    // Set before each attempt and cleared only after a write, so after five empty
                    // polls the part is recorded as lost.
                    isAnotherPack = true;
                    if (!repliesInLoop.Any())
                        isResend = false;
                    if (isResend)
                    {
                        // Keeps the first dlen bytes, then drops the last four: with dlen 486 this
                        // leaves 482 payload bytes.
                        var data = repliesInLoop[0].data.Take(repliesInLoop[0].dlen).Reverse().Take(repliesInLoop[0].dlen - sizeof(Int32)).Reverse().ToArray();
                        if ((sizeOfFile - offset) <= DATA_LENGTH_WITHOUT_OFFSET)
                            ended = true;
                        if (ended)
                            lastIndex = index;
                        repliesInLoop.Clear();
                        bw.Seek(offset, SeekOrigin.Begin);
                        bw.Write(data);
                        isAnotherPack = false;
                        break;
                    }
                }
                if (isAnotherPack)
                    lostPackages.Add((int)index, offset);
            }
            bw.Close();
            fs.Close();
            ClearRepliesEnd();
            if(lostPackages.Any())
                return TryGetLostPackages(localFileName, lostPackages, mac);
            return true;
        }

        /// <summary>
        /// Runs up to five passes over the lost parts, writing each recovered part at its stored
        /// offset in the existing file without truncating it. Within a pass it polls right after
        /// sending with no sleep, but _replies is not cleared between passes, so a reply that
        /// arrives late is found in a later pass. All five passes run even once the dictionary is
        /// empty.
        /// </summary>
        public bool TryGetLostPackages(string localFileName, Dictionary<int, int> lostPackages, string mac)
        {
            ClearRepliesBegin();
            FileStream fs = new FileStream(localFileName, FileMode.Open, FileAccess.Write);
            BinaryWriter bw = new BinaryWriter(fs);

            var srcMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref srcMac, mac, UDPWrapper.ETHER_ADDR_LEN);
            var msgIncomingPart = new Msg();

            for (int j = 0; j < 5; j++)
            {
                Thread.Sleep(_sleepTimeout);
                for (int i = 0; i < lostPackages.Count; i++)
                {
                    var package = lostPackages.ElementAt(i);
                    msgIncomingPart.GetFilePartQuery((uint)package.Key,
                        (uint)package.Value,
                        srcMac,
                        _ipAddress);
                    SendMsg(msgIncomingPart);
                    var repliesInLoop = GetReplies(mac, reply => ((int)reply.indx == (package.Key + 1)));
                    if (repliesInLoop.Any())
                    {
                        byte[] data = repliesInLoop[0].data.Take(repliesInLoop[0].dlen).Reverse().Take(repliesInLoop[0].dlen - sizeof(Int32)).Reverse().ToArray();
                        bw.Seek(package.Value, SeekOrigin.Begin);
                        bw.Write(data);
                        lostPackages.Remove(package.Key);
                        // Removing the entry shifts the rest down, so the position is read again.
                        i--;
                    }
                }
            }
            bw.Close();
            fs.Close();
            ClearRepliesEnd();
            if (!lostPackages.Any())
                return true;
            return false;
        }

        /// <summary>
        /// First asks for the position just past the last part (index lastIndex + 1, offset + 482)
        /// up to five times. The first four data bytes of a reply-type message with indx 1 are the
        /// controller's CRC. It then sends the local CRC32 and waits for a reply with indx 2, and
        /// sends the end-of-transaction query three times without awaiting replies. The result is
        /// true only when both CRCs match and the last captured reply is of reply type.
        /// </summary>
        public bool GetAndCompareCRC(string localFileName, string remoteFileName, int sizeOfFile, string mac, uint lastIndex, int offset)
        {
            ClearRepliesBegin();
            var srcMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
            Msg.HexStrToBytArr(ref srcMac, mac, UDPWrapper.ETHER_ADDR_LEN);
            var msgIncomingPart = new Msg();
            var reply = new Msg();
            // msgIncomingPart is first set up by GetFileExQuery and then reused for every later
            // query in this method.
            msgIncomingPart.GetFileExQuery(remoteFileName, srcMac, _ipAddress);

            for (int i = 0; i < 5; i++)
            {
                msgIncomingPart.GetFilePartQuery(lastIndex + 1,
                (uint)(offset + DATA_LENGTH_WITHOUT_OFFSET),
                srcMac,
                _ipAddress);
                SendMsg(msgIncomingPart);
                Thread.Sleep(_sleepTimeout);
                var repliesInLoop = GetReplies(mac, repl => repl.cmd_type == Msg.cmdType.CMD_TYPE_REPLY);
                if (repliesInLoop.Any())
                {
                    var responseMessFromKP = repliesInLoop.Where(reply1 => reply1.cmd_type == Msg.cmdType.CMD_TYPE_REPLY && reply1.indx == 1).ToList();
                    if (!responseMessFromKP.Any())
                        continue;
                    else
                    {
                        reply = responseMessFromKP[0];
                        break;
                    }
                }
                repliesInLoop.Clear();
            }

            // Read as unsigned and cast to int, which keeps the 32-bit pattern in the default
            // unchecked context: bytes FF FF FF FF give 4294967295 and then -1, the same as
            // ToInt32 gives for the local CRC.
            int crcKP = (int)BitConverter.ToUInt32(reply.data.Take(sizeof(UInt32)).ToArray(), 0);
            byte[] arrCRC = ExtensionsCrc.CRC32(File.ReadAllBytes(localFileName));
            int crcPC = BitConverter.ToInt32(arrCRC, 0);

            msgIncomingPart.GetFileExSendCRCQuery(arrCRC,
                srcMac,
                _ipAddress);

            for (int i = 0; i < 3; i++)
            {
                SendMsg(msgIncomingPart);
                Thread.Sleep(_sleepTimeout);
                // Matches indx 2 of any message type; the type is checked in the final test below.
                var repliesInLoop = GetReplies(mac, reply1 => reply1.indx == 2);
                if (repliesInLoop.Any())
                {
                    reply = repliesInLoop[0];
                    break;
                }
            }


            for (int i = 0; i < 3; i++)
            {
                msgIncomingPart.GetFileExEndTransactionQuery(srcMac, _ipAddress);
                SendMsg(msgIncomingPart);
                Thread.Sleep(_sleepTimeout);
            }

            ClearRepliesEnd();
            // If no indx 2 reply came, reply still holds the indx 1 reply from the first phase,
            // and that decides the type check.
            if (crcPC != crcKP)
                return false;
            else if (reply.cmd_type == Msg.cmdType.CMD_TYPE_REPLY)
                return true;
            
            return false;
        }

        /// <summary>
        /// Goes out on every interface because SendMsg receives no filter.
        /// </summary>
        private void SendHello(byte[] mac = null)
        {
            var m = new Msg();
            m.HelloQuery(mac);
            SendMsg(m);
        }

        /// <summary>
        /// Passing the same MAC to SendMsg limits sending to the interface whose physical address
        /// equals it. CollectKpInfo passes the hello reply's destination MAC, so the ACK leaves
        /// through the interface that received the hello.
        /// </summary>
        private void SendACK_Hello(byte[] mac = null)
        {
            var m = new Msg();
            m.ACK_HelloQuery(mac);
            SendMsg(m, mac);
        }

        private bool NetAlias(string selfIP, string gateway, bool isAdd, bool wait)
        {
            var netaliasCmd = string.Format("route {1} {0} {2}", selfIP, isAdd ? "add" : "delete", gateway);
            // No result list is passed, so wait has no effect and the call always returns true
            // right after sending.
            return RunCommand(netaliasCmd, null, BroadcastMac, wait);
        }

        /// <summary>
        /// Sends a command to the MAC and, when result is given, gathers its text output into it.
        /// Without a list it returns true right after sending. With a list and no output within 5 s
        /// (wait) or 1 s, it returns false.
        /// </summary>
        private bool RunCommand(string cmd, List<string> result, string mac, bool wait = true)
        {
            mac = NormalizeMac(mac);
            LogManager.GetCurrentClassLogger().Trace("Run '{0}', mac = {1}", cmd, mac);

            var msg = new Msg();
            var hasResult = result != null;
            msg.RunQuery(cmd, hasResult, mac);
            SendMsg(msg);
            if (!hasResult)
            {
                LogManager.GetCurrentClassLogger().Trace("Completed '{0}', mac = {1}", cmd, mac);
                return true;
            }
            result.Clear();
            GetAllStringCmdResult(ref result, mac, wait);
            if (!result.Any())
            {
                LogManager.GetCurrentClassLogger().Trace("Failed '{0}', mac = {1}", cmd, mac);
                return false;
            }
            // When the last chunk holds exactly 486 non-NUL characters, the output is also fetched
            // from a file: the controller is asked for its client directory, and GetFile reads
            // "<dir>/02", since port 0x02 formats as "02". The decoded text is appended as one
            // more result entry. If no directory comes back, the method still returns true.
            if (result.Last().Count(o => o != Convert.ToChar(0)) != 486)
            {
                LogManager.GetCurrentClassLogger().Trace("Completed '{0}', mac = {1}", cmd, mac);
                return true;
            }

            var cltDir = new Msg();
            cltDir.CltDirQuery(mac);
            SendMsg(cltDir);
            var dirs = new List<string>();
            GetAllCltDir(mac, dirs);
            if (dirs.Any())
            {
                List<byte> buf;
                string dir = dirs[0];
                string div = "/";
                byte port = 0x02; 
                GetFile(dir + div + port.ToString("X2"), mac, out buf);
                string res = Encoding.GetEncoding(1251).GetString(buf.ToArray());
                result.Add(res);
            }

            LogManager.GetCurrentClassLogger().Trace("Completed '{0}', mac = {1}", cmd, mac);
            return true;
        }

        /// <summary>
        /// Removes spaces, tabs and colons and upper-cases the rest, so "aa:bb:cc:dd:ee:ff" becomes
        /// "AABBCCDDEEFF"; dashes are kept.
        /// </summary>
        private static string NormalizeMac(string mac)
        {
            return mac.Replace(" ", string.Empty).Replace("\t", string.Empty).Replace(":", string.Empty).ToUpper();
        }

        /// <summary>
        /// Runs two commands for one controller on a pool thread and parses their output into inf:
        /// config text through InfoFromConfigIni, then "netstat -ni" output through
        /// InfoFromNetInfo. Each command waits up to 5 s. Exceptions are logged and not rethrown,
        /// so CollectKpInfo's task.Wait does not see them. Several of these tasks poll the shared
        /// _replies at once, each by its own MAC.
        /// </summary>
        private Task RunCommands(InfoKP inf)
        {
            return Task.Factory.StartNew(() =>
            {
                LogManager.GetCurrentClassLogger().Trace(string.Format("Start for {0}", inf.ParamIP[0].MAC));

                try
                {
                    var res = new List<string>();
                    if (RunCommand("/TM/melnoro", res, inf.ParamIP[0].MAC))
                        InfoFromConfigIni(res.Aggregate(string.Empty, (current, o) => current + o), inf);

                    res.Clear();
                    if (RunCommand("netstat -ni", res, inf.ParamIP[0].MAC))
                        InfoFromNetInfo(res.Aggregate(string.Empty, (current, o) => current + o), inf);
                }
                catch (Exception e)
                {
                    LogManager.GetCurrentClassLogger()
                        .Error(e, string.Format("Сбой при чтении даннных о контроллере {0}", inf.ParamIP[0].MAC));
                }


                LogManager.GetCurrentClassLogger().Trace(string.Format("Finish for {0}", inf.ParamIP[0].MAC));
            });
        }

        /// <summary>
        /// Returns matching replies for one MAC, or from every MAC when given BroadcastMac, copying
        /// the stored receiving address into each Msg's ipaddress. It does not remove them, so the
        /// same reply keeps matching until RemoveReply or a clear. The returned list is new, so
        /// clearing it does not touch _replies.
        /// </summary>
        private List<Msg> GetReplies(string mac, Func<Msg, bool> predicate)
        {
            var msgs = new List<Msg>();
            if (mac == BroadcastMac)
            {
                lock (_lockerReplies)
                {
                    foreach (var t in _replies.Values)
                    {
                        foreach (var msg in t.Item2.Where(predicate))
                        {
                            msg.ipaddress = IPAddress.Parse(t.Item1);
                            msgs.Add(msg);
                        }
                    }
                }
            }
            else
            {
                Tuple<string, List<Msg>> reply = null;
                lock (_lockerReplies)
                {
                    if (_replies.TryGetValue(mac, out reply))
                    {
                        foreach (var msg in reply.Item2.Where(predicate))
                        {
                            msg.ipaddress = IPAddress.Parse(reply.Item1);
                            msgs.Add(msg);
                        }
                    }
                }
            }
            return msgs;
        }

        /// <summary>
        /// Reads six-byte MACs from the data starting at byte 1, while the start is below dlen and
        /// the whole MAC fits in data. Example: dlen 19 gives MACs at bytes 1, 7 and 13, then stops
        /// at 19.
        /// </summary>
        private List<byte[]> ProcessHelloData(Msg replyMessage)
        {
            int j = 1;
            List<byte[]> mac = new List<byte[]>();

            for (; j < replyMessage.dlen && j + UDPWrapper.ETHER_ADDR_LEN <= replyMessage.data.Length; j += UDPWrapper.ETHER_ADDR_LEN)
            {
                byte[] dataToMac = new byte[UDPWrapper.ETHER_ADDR_LEN];
                Array.Copy(replyMessage.data, j, dataToMac, 0, dataToMac.Length);
                mac.Add(dataToMac);
            }
            return mac;
        }

        /// <summary>
        /// Repeats rounds until six seconds pass with no new hello reply, since every round that
        /// finds replies restarts the timer. Each round ACKs every hello, builds an InfoKP from its
        /// MAC list, announces it, starts RunCommands for it and removes the reply. Repeated hellos
        /// from one controller produce separate entries, which FindAllKP removes by MAC afterwards.
        /// It returns only after every RunCommands task has finished.
        /// </summary>
        private IEnumerable<InfoKP> CollectKpInfo()
        {
            LogManager.GetCurrentClassLogger().Trace(string.Format("Enter"));

            var tasks = new List<Task>();
            var kps = new List<InfoKP>();
            DateTime lastResponce = DateTime.Now;
            while ((DateTime.Now - lastResponce).Seconds < 6)
            {
                var replies = GetReplies(BroadcastMac,
                    reply => reply.dlen > 0 && reply.cmd == Msg.Command.CMD_HELLO && reply.cmd_type != Msg.cmdType.CMD_TYPE_QUERY);
                if (!replies.Any())
                {
                    Thread.Sleep(400);
                    continue;
                }

                foreach (var t in replies)
                    SendACK_Hello(t.dest_mac);

                for (int i = 0; i < replies.Count(); i++)
                {
                    var inf = new InfoKP();
                    List<byte[]> mac = ProcessHelloData(replies[i]);
                    for (int j = 0; j < mac.Count(); j++)
                    {
                        foreach (var bt in mac[j])
                            inf.ParamIP[j].MAC += bt.ToString("X2");

                        // Stops once the last ParamIP slot is filled, so extra MACs in the hello
                        // are ignored.
                        if (j == inf.ParamIP.Count() - 1)
                            break;
                    }

                    kps.Add(inf);
                    // Handlers get the entry before RunCommands has filled in its config and
                    // network details.
                    if (NewKPToListAdded != null) NewKPToListAdded(this, new InfoKPAddedArgs(inf));

                    tasks.Add((RunCommands(inf)));
                    RemoveReply(replies[i]);
                }
                lastResponce = DateTime.Now;
            }

            foreach (var task in tasks)
                task.Wait();
            LogManager.GetCurrentClassLogger().Trace("Exit");
            return kps;
        }

        /// <summary>
        /// Polls for string-reply chunks, decodes each chunk's full data buffer, including any NUL
        /// padding, with code page 1251, and removes the chunk. The timer is never reset, so the
        /// total wait is at most about 5 s, or 1 s without wait. A specific MAC only returns
        /// replies stored under that MAC, so the first batch completes and ends the loop. With an
        /// all-F MAC it keeps collecting until the time runs out.
        /// </summary>
        private void GetAllStringCmdResult(ref List<string> list, string strMac, bool wait)
        {
            DateTime lastResolution = DateTime.Now;
            while ((DateTime.Now - lastResolution).Seconds < (wait ? 5 : 1))
            {
                var reply = GetReplies(strMac, o => o.cmd == Msg.Command.CMD_STRING && o.cmd_type == Msg.cmdType.CMD_TYPE_REPLY);
                if (!reply.Any())
                {
                    Thread.Sleep(500);
                    continue;
                }

                bool completed = false;
                for (int i = 0; i < reply.Count(); i++)
                {
                    if (list != null)
                    {
                        var str = Encoding.GetEncoding(1251).GetString(reply[i].data);
                        list.Add(str);
                    }
                    RemoveReply(reply[i]);
                    if (reply[i].SrcMacString == strMac)
                        completed = true;
                }
                if (!strMac.All(c => c == 'F') && completed)
                    break;
            }
        }

        /// <summary>
        /// Waits up to five seconds for a file-data reply and handles only the first one.
        /// Everything up to and including the first zero byte within dlen is skipped, and the rest
        /// is appended. Example: dlen 20 with a zero at byte 5 appends bytes 6 to 19, which is 14
        /// bytes, and with no zero nothing is appended. Returns true, which ends GetFile, when dlen
        /// is below 486 or when nothing arrived in time.
        /// </summary>
        private bool GetDataFromFileData(string mac, List<byte> fdata)
        {
            DateTime lastResolution = DateTime.Now;
            while ((DateTime.Now - lastResolution).Seconds < 5)
            {
                var reply = GetReplies(mac, o => o.dlen > 0 && o.cmd == Msg.Command.CMD_GET_FILE && o.cmd_type == Msg.cmdType.CMD_TYPE_REPLY);
                if (!reply.Any())
                {
                    Thread.Sleep(500);
                    continue;
                }

                for (int k = 0; k < reply.Count(); ++k)
                {
                    int offset = 0;
                    int dataLength = Math.Max(0, Math.Min(reply[k].dlen, reply[k].data.Length));
                    for (int j = 0; j < dataLength; ++j)
                    {
                        offset++;
                        if (reply[k].data[j] == 0)
                            break;
                    }

                    int num = dataLength - offset;
                    var data = new byte[num];
                    Array.Copy(reply[k].data, offset, data, 0, num);
                    fdata.AddRange(data);
                    RemoveReply(reply[k]);
                    return reply[k].dlen < 486;
                }
                break;
            }
            return true;
        }

        /// <summary>
        /// Takes the first batch of client-directory replies, decoding each with code page 1251 and
        /// trimming trailing NULs. After five seconds with no reply, dirs is left unchanged.
        /// </summary>
        private void GetAllCltDir(string mac, List<string> dirs)
        {
            DateTime lastResolution = DateTime.Now;
            while ((DateTime.Now - lastResolution).Seconds < 5)
            {
                var reply = GetReplies(mac,
                    r => r.dlen > 0 && r.cmd == Msg.Command.CMD_CLT_DIR && r.cmd_type == Msg.cmdType.CMD_TYPE_REPLY);
                if (!reply.Any())
                {
                    Thread.Sleep(500);
                    continue;
                }

                for (int i = 0; i < reply.Count(); ++i)
                {
                    string str = Encoding.GetEncoding(1251).GetString(reply[i].data).TrimEnd('\0');
                    dirs.Add(str);
                    RemoveReply(reply[i]);
                }
                return;
            }
        }

        /// <summary>
        /// Text without a "[Main]" section is ignored, so failed or unrelated output leaves inf
        /// unchanged.
        /// </summary>
        private void InfoFromConfigIni(string configval, InfoKP inf)
        {
            if (!configval.Contains("[Main]"))
                return;

            configval = configval.Trim('\0');
            var cfgIni = new ConfigIni();
            cfgIni.LoadFromMemory(configval);

            inf.Name = cfgIni.Name;
            inf.Guid = cfgIni.Guid;
            inf.UID = cfgIni.UID;
            inf.TypeController = ((UchetIni)cfgIni).TypeController;
            inf.TotalRam = ((UchetIni)cfgIni).TotalMemoryKb;
            inf.TotalDisk = ((UchetIni)cfgIni).TotalSizeKb;
            inf.FreeDisk = cfgIni.FreeSizeKb;
            inf.FreeRam = cfgIni.FreeMemoryKb;
            inf.TypeDisk = ((UchetIni)cfgIni).TypeDisk;
            inf.StructPO = cfgIni.StructPO;
        }

        /// <summary>
        /// Uses lines whose interface name starts with "en" and that have at least four columns.
        /// The number after "en" (with "*" removed), minus 1, is the ParamIP slot, and the fourth
        /// column is taken as a MAC if it has colons or as an address if it has dots. Example: "en2
        /// 1500 &lt;Link#2&gt; 00:11:22:33:44:55" puts "001122334455" in slot 1.
        /// </summary>
        private void InfoFromNetInfo(string netstat, InfoKP inf)
        {
            string[] lines = netstat.Split('\n');
            foreach (var line in lines)
            {
                if (!line.StartsWith("en"))
                    continue;

                var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Count() < 4)
                    continue;
                // A name with no number, or a number that maps outside ParamIP (such as en0, which
                // gives -1), throws here. RunCommands catches and logs the exception.
                int idx = short.Parse(words[0].Replace("en", string.Empty).Replace("*", string.Empty)) - 1;

                if (words[3].Contains(":"))
                    inf.ParamIP[idx].MAC = words[3].Replace(":", string.Empty);

                if (words[3].Contains("."))
                    inf.ParamIP[idx].NetIPs.Add(words[3]);
            }
        }
    }
}
