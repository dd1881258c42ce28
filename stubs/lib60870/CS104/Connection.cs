// Stand-in for the lib60870 fork: the IEC 60870-5-104 client connection: TCP, APCI frames (I with send and
// receive sequence numbers, S acknowledgements, U STARTDT/STOPDT/TESTFR), the k/w windows and the t0..t3 timers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using lib60870.CS101;
using lib60870.Exceptions;

namespace lib60870.CS104
{
    public class APCIParameters
    {
        public int K { get; set; } = 12;
        public int W { get; set; } = 8;
        /// <summary>Timeouts in seconds.</summary>
        public int T0 { get; set; } = 10;
        public int T1 { get; set; } = 15;
        public int T2 { get; set; } = 10;
        public int T3 { get; set; } = 20;
    }

    public delegate bool ASDUReceivedHandler(object parameter, ASDU asdu);
    public delegate bool ASDUSendedHandler(object parameter, byte[] asdu);
    public delegate void ConnectionHandler(object parameter, ConnectionEvent connectionEvent);

    public class Connection : Master
    {
        private const byte StartDtAct = 0x07, StartDtCon = 0x0B, StopDtAct = 0x13, StopDtCon = 0x23, TestFrAct = 0x43, TestFrCon = 0x83;

        private readonly string _host;
        private readonly int _port;
        private readonly APCIParameters _apci;
        private readonly object _sendLock = new object();
        private TcpClient _tcp;
        private NetworkStream _stream;
        private Thread _receiver;
        private Thread _timers;
        private volatile bool _running;
        private volatile bool _open;
        private int _sendCount, _receiveCount, _unconfirmedReceived;
        private readonly Queue<(int ns, DateTime sent)> _sentUnconfirmed = new Queue<(int, DateTime)>();
        private DateTime _lastReceive, _firstUnconfirmedReceive;
        private DateTime? _uPendingSince;
        private readonly ManualResetEventSlim _startDtCon = new ManualResetEventSlim(false);

        private ASDUReceivedHandler _received; private object _receivedParam;
        private ASDUSendedHandler _sended; private object _sendedParam;
        private ConnectionHandler _connection; private object _connectionParam;

        public Connection(string hostname, APCIParameters apciParameters = null, int tcpPort = 2404,
            LogParameters logParameters = null, ProtocolParameters protocolParameters = null)
        {
            _host = hostname;
            _port = tcpPort;
            _apci = apciParameters ?? new APCIParameters();
            if (protocolParameters?.ApplicationLayer != null) Parameters = protocolParameters.ApplicationLayer;
        }

        public ErrorCode ErrorCode { get; private set; } = ErrorCode.NO_ERROR;

        /// <summary>Connected and data transfer started (STARTDT confirmed).</summary>
        public bool IsRunning => _open && _running;

        public void ClearErrors()
        {
            ErrorCode = ErrorCode.NO_ERROR;
        }

        public void SetASDUReceivedHandler(ASDUReceivedHandler handler, object parameter) { _received = handler; _receivedParam = parameter; }
        public void SetASDUSendedHandler(ASDUSendedHandler handler, object parameter) { _sended = handler; _sendedParam = parameter; }
        public void SetConnectionHandler(ConnectionHandler handler, object parameter) { _connection = handler; _connectionParam = parameter; }

        /// <summary>Opens the TCP connection (within t0) and starts data transfer (STARTDT confirmed within t1).</summary>
        public void Connect()
        {
            Close();
            _sendCount = _receiveCount = _unconfirmedReceived = 0;
            lock (_sendLock) _sentUnconfirmed.Clear();
            _startDtCon.Reset();
            var tcp = new TcpClient();
            try
            {
                var ar = tcp.BeginConnect(_host, _port, null, null);
                if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(_apci.T0)))
                {
                    tcp.Close();
                    ErrorCode = ErrorCode.T0;
                    throw new ConnectionException("t0: no connection to " + _host + ":" + _port);
                }
                tcp.EndConnect(ar);
            }
            catch (SocketException e)
            {
                tcp.Close();
                ErrorCode = ErrorCode.Connection;
                throw new ConnectionException(e.Message, e);
            }
            tcp.NoDelay = true;
            _tcp = tcp;
            _stream = tcp.GetStream();
            _open = true;
            _lastReceive = DateTime.Now;
            _receiver = new Thread(ReceiveLoop) { IsBackground = true, Name = "IEC104 receive" };
            _receiver.Start();
            _timers = new Thread(TimerLoop) { IsBackground = true, Name = "IEC104 timers" };
            _timers.Start();
            _connection?.Invoke(_connectionParam, ConnectionEvent.OPENED);

            SendU(StartDtAct);
            if (!_startDtCon.Wait(TimeSpan.FromSeconds(_apci.T1)) || !_open)
            {
                if (ErrorCode == ErrorCode.NO_ERROR) ErrorCode = ErrorCode.T1;
                Shut();
                throw new ConnectionException("STARTDT not confirmed");
            }
        }

        public void Close()
        {
            if (_tcp == null) return;
            if (_open && _running)
            {
                try { SendU(StopDtAct); } catch (Exception) { }
            }
            Shut();
        }

        private void Shut()
        {
            bool wasOpen = _open;
            _open = false;
            _running = false;
            try { _stream?.Close(); } catch (Exception) { }
            try { _tcp?.Close(); } catch (Exception) { }
            _tcp = null;
            _stream = null;
            _startDtCon.Set();
            AbortFileTransfer(FileErrorCode.Timeout);
            if (wasOpen) _connection?.Invoke(_connectionParam, ConnectionEvent.CLOSED);
        }

        private void Fail(ErrorCode code)
        {
            if (!_open) return;
            ErrorCode = code;
            Shut();
        }

        protected override void SendASDU(ASDU asdu)
        {
            if (!IsRunning)
                throw new ConnectionException("not connected");
            var data = asdu.AsByteArray();
            var deadline = DateTime.Now.AddSeconds(_apci.T1);
            lock (_sendLock)
            {
                // k: at most K I-frames unconfirmed
                while (_sentUnconfirmed.Count >= _apci.K)
                {
                    if (!_open) throw new ConnectionException("connection lost");
                    if (DateTime.Now > deadline) { Fail(ErrorCode.T1); throw new ConnectionException("t1: no acknowledgement"); }
                    Monitor.Wait(_sendLock, 50);
                }
                var frame = new byte[6 + data.Length];
                frame[0] = 0x68;
                frame[1] = (byte)(4 + data.Length);
                frame[2] = (byte)(_sendCount << 1);
                frame[3] = (byte)(_sendCount >> 7);
                frame[4] = (byte)(_receiveCount << 1);
                frame[5] = (byte)(_receiveCount >> 7);
                Array.Copy(data, 0, frame, 6, data.Length);
                Write(frame);
                _sentUnconfirmed.Enqueue((_sendCount, DateTime.Now));
                _sendCount = (_sendCount + 1) % 32768;
                _unconfirmedReceived = 0;
            }
            _sended?.Invoke(_sendedParam, data);
        }

        private void SendU(byte function)
        {
            if (function == StartDtAct || function == TestFrAct) _uPendingSince = DateTime.Now;
            Write(new byte[] { 0x68, 4, function, 0, 0, 0 });
        }

        private void SendS()
        {
            lock (_sendLock)
            {
                Write(new byte[] { 0x68, 4, 0x01, 0, (byte)(_receiveCount << 1), (byte)(_receiveCount >> 7) });
                _unconfirmedReceived = 0;
            }
        }

        private void Write(byte[] frame)
        {
            var s = _stream;
            if (s == null) throw new ConnectionException("not connected");
            try
            {
                lock (s) s.Write(frame, 0, frame.Length);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                Fail(ErrorCode.Connection);
                throw new ConnectionException("send failed", e);
            }
        }

        private void Confirm(int nr)
        {
            lock (_sendLock)
            {
                while (_sentUnconfirmed.Count > 0 && _sentUnconfirmed.Peek().ns != nr)
                    _sentUnconfirmed.Dequeue();
                Monitor.PulseAll(_sendLock);
            }
        }

        private void ReceiveLoop()
        {
            var s = _stream;
            var head = new byte[2];
            try
            {
                while (_open)
                {
                    if (!ReadExactly(s, head, 2))
                    {
                        Fail(ErrorCode.ConnectionTerminatedByServer);
                        return;
                    }
                    if (head[0] != 0x68 || head[1] < 4) { Fail(ErrorCode.Protocol); return; }
                    var body = new byte[head[1]];
                    if (!ReadExactly(s, body, body.Length)) { Fail(ErrorCode.ConnectionTerminatedByServer); return; }
                    _lastReceive = DateTime.Now;
                    if ((body[0] & 1) == 0)
                        OnIFrame(body);
                    else if ((body[0] & 3) == 1)
                        Confirm((body[2] >> 1) + (body[3] << 7));
                    else
                        OnUFrame(body[0]);
                }
            }
            catch (Exception) when (!_open)
            {
            }
            catch (IOException)
            {
                Fail(ErrorCode.ConnectionTerminatedByServer);
            }
            catch (ObjectDisposedException)
            {
                Fail(ErrorCode.Connection);
            }
        }

        private static bool ReadExactly(Stream s, byte[] buf, int count)
        {
            int read = 0;
            while (read < count)
            {
                int n = s.Read(buf, read, count - read);
                if (n <= 0) return false;
                read += n;
            }
            return true;
        }

        private void OnIFrame(byte[] body)
        {
            int ns = (body[0] >> 1) + (body[1] << 7);
            int nr = (body[2] >> 1) + (body[3] << 7);
            if (ns != _receiveCount) { Fail(ErrorCode.Protocol); return; }
            _receiveCount = (_receiveCount + 1) % 32768;
            if (_unconfirmedReceived++ == 0) _firstUnconfirmedReceive = DateTime.Now;
            Confirm(nr);
            if (_unconfirmedReceived >= _apci.W) SendS();

            ASDU asdu;
            try
            {
                asdu = ASDU.Parse(Parameters, body, 4, body.Length - 4);
            }
            catch (ASDUParsingException)
            {
                return;
            }
            if (!HandleFileTransfer(asdu))
                _received?.Invoke(_receivedParam, asdu);
        }

        private void OnUFrame(byte function)
        {
            switch (function)
            {
                case StartDtCon:
                    _uPendingSince = null;
                    _running = true;
                    _startDtCon.Set();
                    _connection?.Invoke(_connectionParam, ConnectionEvent.STARTDT_CON_RECEIVED);
                    break;
                case StopDtCon:
                    _running = false;
                    _connection?.Invoke(_connectionParam, ConnectionEvent.STOPDT_CON_RECEIVED);
                    break;
                case TestFrAct:
                    Write(new byte[] { 0x68, 4, TestFrCon, 0, 0, 0 });
                    break;
                case TestFrCon:
                    _uPendingSince = null;
                    break;
            }
        }

        private void TimerLoop()
        {
            while (_open)
            {
                Thread.Sleep(100);
                if (!_open) return;
                var now = DateTime.Now;
                try
                {
                    bool t1Expired;
                    lock (_sendLock)
                        t1Expired = _sentUnconfirmed.Count > 0 && (now - _sentUnconfirmed.Peek().sent).TotalSeconds > _apci.T1;
                    if (t1Expired || (_uPendingSince.HasValue && (now - _uPendingSince.Value).TotalSeconds > _apci.T1))
                    {
                        Fail(ErrorCode.T1);
                        return;
                    }
                    if (_unconfirmedReceived > 0 && (now - _firstUnconfirmedReceive).TotalSeconds >= _apci.T2)
                        SendS();
                    if (!_uPendingSince.HasValue && (now - _lastReceive).TotalSeconds >= _apci.T3)
                        SendU(TestFrAct);
                }
                catch (ConnectionException)
                {
                    return;
                }
            }
        }
    }
}
