// Stand-in for a controller's UDP service (port 4800): frames of cmd, type, destination and source MAC, index, data
// length, data and a CRC-16/X-25 of the rest. It answers a hello (to all-FF or one of its MACs) with its MACs and
// runs command lines in its shell, answering with the output when the query asks for it. It listens on 127.0.0.1
// and answers the sender.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Controller
{
    public class UdpServer : IDisposable
    {
        private const int HeadLength = 22;
        private const int MaxData = 486;
        private static readonly Encoding Text = Encoding.GetEncoding(1251);
        private readonly ControllerState _state;
        private UdpClient _udp;

        public UdpServer(ControllerState state)
        {
            _state = state;
        }

        /// <summary>Command lines the controller received, in order.</summary>
        public System.Collections.Concurrent.ConcurrentQueue<string> Received { get; } = new System.Collections.Concurrent.ConcurrentQueue<string>();

        public int Start(int port)
        {
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            var udp = _udp;
            new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        var from = new IPEndPoint(IPAddress.Any, 0);
                        Handle(udp.Receive(ref from), from);
                    }
                    catch (ObjectDisposedException) { return; }
                    catch (SocketException) { if (udp.Client == null) return; }
                    catch (Exception) { }
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
        }

        private void Handle(byte[] frame, IPEndPoint from)
        {
            if (frame.Length < HeadLength) return;
            int length = BitConverter.ToUInt16(frame, 18);
            if (frame.Length != HeadLength + length || Crc(frame, frame.Length - 2) != BitConverter.ToUInt16(frame, frame.Length - 2)) return;
            byte cmd = frame[0];
            if (frame[1] != 0) return; // answers only queries
            var dest = frame.Skip(2).Take(6).ToArray();
            var src = frame.Skip(8).Take(6).ToArray();
            if (!dest.All(b => b == 0xFF) && !_state.Macs.Any(m => m.SequenceEqual(dest))) return;
            var data = frame.Skip(20).Take(length).ToArray();
            switch (cmd)
            {
                case 1: // hello: device type, then the MACs
                    Send(from, cmd, 1, src, new byte[] { 0 }.Concat(_state.Macs.SelectMany(m => m)).ToArray());
                    break;
                case 2: // command line: flag (1 answer, 2 not), text
                    if (data.Length < 1) return;
                    string line = Text.GetString(data, 1, data.Length - 1).TrimEnd('\0');
                    Received.Enqueue(line);
                    string output = _state.Shell(line);
                    if (data[0] == 1)
                        Send(from, cmd, 1, src, Text.GetBytes(output).Take(MaxData - 1).ToArray());
                    break;
                case 6: // acknowledgement of a hello
                    break;
                default:
                    Send(from, cmd, 3, src, new byte[0]);
                    break;
            }
        }

        private void Send(IPEndPoint to, byte cmd, byte type, byte[] dest, byte[] data)
        {
            var frame = new byte[HeadLength + data.Length];
            frame[0] = cmd;
            frame[1] = type;
            dest.CopyTo(frame, 2);
            _state.Macs[0].CopyTo(frame, 8);
            BitConverter.GetBytes((ushort)data.Length).CopyTo(frame, 18);
            data.CopyTo(frame, 20);
            BitConverter.GetBytes(Crc(frame, frame.Length - 2)).CopyTo(frame, frame.Length - 2);
            _udp.Send(frame, frame.Length, to);
        }

        /// <summary>CRC-16/X-25 (reflected 0x1021, initial 0xFFFF, final complement).</summary>
        private static ushort Crc(byte[] bytes, int count)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < count; i++)
            {
                crc ^= bytes[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0x8408) : (ushort)(crc >> 1);
            }
            return (ushort)~crc;
        }

        public void Dispose()
        {
            _udp?.Close();
        }
    }
}
