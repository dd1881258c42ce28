// Stand-in for the lib60870 fork: the IEC 60870-5-101 master in unbalanced mode over a serial port: FT 1.2 frames
// (fixed 10h..16h, variable 68h L L 68h..16h), reset of the remote link, user data with confirmation and polling
// of class 1/2 data, one slave.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using lib60870.linklayer;

namespace lib60870.CS101
{
    public delegate bool ASDUReceivedHandler(object parameter, int slaveAddress, ASDU asdu);
    public delegate void LinkLayerStateChangedHandler(object parameter, int address, LinkLayerState newState);

    public class CS101Master : Master
    {
        private const int ResetRemoteLink = 0, UserDataConfirmed = 3, RequestClass1 = 10, RequestClass2 = 11;

        private readonly SerialPort _port;
        private readonly LinkLayerParameters _link;
        private readonly Queue<ASDU> _toSend = new Queue<ASDU>();
        private readonly HashSet<int> _slaves = new HashSet<int>();
        private Thread _worker;
        private volatile bool _run;
        private bool _fcb;
        private int _answerTimeout = 500, _charTimeout = 50, _idleTimeout = 1000;
        private ASDUReceivedHandler _received; private object _receivedParam;
        private LinkLayerStateChangedHandler _state; private object _stateParam;

        public CS101Master(SerialPort port, LinkLayerMode mode, LinkLayerParameters linkLayerParameters = null,
            ApplicationLayerParameters alParameters = null, LogParameters logParameters = null, ProtocolParameters protocolParameters = null)
        {
            _port = port;
            _link = linkLayerParameters ?? new LinkLayerParameters();
            if (alParameters != null) Parameters = alParameters;
        }

        public ErrorCode ErrorCode { get; private set; } = ErrorCode.NO_ERROR;
        public bool IsOpen => _run && _port != null && _port.IsOpen && LinkState == LinkLayerState.AVAILABLE;
        public int SlaveAddress { get; set; }
        public LinkLayerState LinkState { get; private set; } = LinkLayerState.IDLE;

        public void ClearErrors() { ErrorCode = ErrorCode.NO_ERROR; }
        public void AddSlave(int address) { _slaves.Add(address); }
        public void SetASDUReceivedHandler(ASDUReceivedHandler handler, object parameter) { _received = handler; _receivedParam = parameter; }
        public void SetLinkLayerStateChangedHandler(LinkLayerStateChangedHandler handler, object parameter) { _state = handler; _stateParam = parameter; }

        /// <summary>Answer timeout, timeout between two characters and idle time between polls, in milliseconds.</summary>
        public void SetTimeouts(int answerTimeoutMs, int charTimeoutMs, int idleTimeoutMs)
        {
            _answerTimeout = answerTimeoutMs;
            _charTimeout = charTimeoutMs;
            _idleTimeout = idleTimeoutMs;
        }

        /// <summary>Toggles the size of the information object address between the two values.</summary>
        public void SwitchIOASize(int first, int second)
        {
            Parameters.SizeOfIOA = Parameters.SizeOfIOA == first ? second : first;
        }

        public void Start()
        {
            if (_run) return;
            _run = true;
            _worker = new Thread(Work) { IsBackground = true, Name = "IEC101 master" };
            _worker.Start();
        }

        public void Stop()
        {
            _run = false;
            _worker?.Join(2000);
            SetState(LinkLayerState.IDLE);
            AbortFileTransfer(FileErrorCode.Timeout);
        }

        protected override void SendASDU(ASDU asdu)
        {
            if (!_run) throw new Exceptions.ConnectionException("master not started");
            lock (_toSend) _toSend.Enqueue(asdu);
        }

        private void SetState(LinkLayerState s)
        {
            if (LinkState == s) return;
            LinkState = s;
            _state?.Invoke(_stateParam, SlaveAddress, s);
        }

        private void Work()
        {
            bool linkReset = false;
            while (_run)
            {
                try
                {
                    if (!linkReset)
                    {
                        _fcb = false;
                        var ack = Exchange(FixedFrame(0x40 | ResetRemoteLink));
                        linkReset = ack != null;
                        SetState(linkReset ? LinkLayerState.AVAILABLE : LinkLayerState.ERROR);
                        if (!linkReset) { ErrorCode = ErrorCode.Connection; Thread.Sleep(_idleTimeout); }
                        continue;
                    }
                    ASDU next = null;
                    lock (_toSend) if (_toSend.Count > 0) next = _toSend.Peek();
                    byte[] answer;
                    if (next != null)
                    {
                        answer = Exchange(VariableFrame(0x40 | FcbFcv() | UserDataConfirmed, next.AsByteArray()));
                        if (answer != null) lock (_toSend) _toSend.Dequeue();
                    }
                    else
                    {
                        answer = Exchange(FixedFrame(0x40 | FcbFcv() | RequestClass1));
                        if (answer != null && answer.Length == 0) answer = Exchange(FixedFrame(0x40 | FcbFcv() | RequestClass2));
                    }
                    if (answer == null)
                    {
                        linkReset = false;
                        ErrorCode = ErrorCode.T1;
                        SetState(LinkLayerState.ERROR);
                        continue;
                    }
                    if (answer.Length > 0)
                    {
                        var asdu = ASDU.Parse(Parameters, answer, 0, answer.Length);
                        if (!HandleFileTransfer(asdu))
                            _received?.Invoke(_receivedParam, SlaveAddress, asdu);
                    }
                    else if (next == null)
                    {
                        Thread.Sleep(Math.Min(_idleTimeout, 200));
                    }
                }
                catch (ASDUParsingException)
                {
                    ErrorCode = ErrorCode.Protocol;
                }
                catch (Exception) when (_run)
                {
                    ErrorCode = ErrorCode.Connection;
                    linkReset = false;
                    SetState(LinkLayerState.ERROR);
                    Thread.Sleep(_idleTimeout);
                }
            }
        }

        private int FcbFcv()
        {
            _fcb = !_fcb;
            return 0x10 | (_fcb ? 0x20 : 0);
        }

        private byte[] FixedFrame(int control)
        {
            byte a = (byte)SlaveAddress;
            return new byte[] { 0x10, (byte)control, a, (byte)(control + a), 0x16 };
        }

        private byte[] VariableFrame(int control, byte[] asdu)
        {
            var f = new List<byte> { 0x68, (byte)(asdu.Length + 2), (byte)(asdu.Length + 2), 0x68, (byte)control, (byte)SlaveAddress };
            f.AddRange(asdu);
            byte cs = 0;
            for (int i = 4; i < f.Count; i++) cs += f[i];
            f.Add(cs);
            f.Add(0x16);
            return f.ToArray();
        }

        /// <summary>Sends a frame and reads the slave's answer: null on timeout or a bad frame, an empty array for an
        /// acknowledgement or "no data", else the ASDU of the user data.</summary>
        private byte[] Exchange(byte[] frame)
        {
            _port.DiscardInBuffer();
            _port.Write(frame, 0, frame.Length);
            _port.ReadTimeout = _answerTimeout;
            int first;
            try { first = _port.ReadByte(); } catch (TimeoutException) { return null; }
            _port.ReadTimeout = Math.Max(_charTimeout, 10) * 20;
            try
            {
                if (first == 0xE5) return new byte[0];
                if (first == 0x10)
                {
                    var rest = Read(4);
                    return rest[3] == 0x16 && (byte)(rest[0] + rest[1]) == rest[2] ? new byte[0] : null;
                }
                if (first == 0x68)
                {
                    var head = Read(3);
                    int len = head[0];
                    if (head[1] != len || head[2] != 0x68) return null;
                    var body = Read(len + 2);
                    byte cs = 0;
                    for (int i = 0; i < len; i++) cs += body[i];
                    if (cs != body[len] || body[len + 1] != 0x16) return null;
                    var asdu = new byte[len - 2];
                    Array.Copy(body, 2, asdu, 0, asdu.Length);
                    return asdu;
                }
            }
            catch (TimeoutException)
            {
            }
            return null;
        }

        private byte[] Read(int count)
        {
            var b = new byte[count];
            int read = 0;
            while (read < count) read += _port.Read(b, read, count - read);
            return b;
        }
    }
}
