// Stand-in for a telemechanics controller (KP): its IEC 60870-5-104 server (controlled station). APCI: STARTDT,
// STOPDT, TESTFR, I-frames with sequence numbers, S acknowledgements. ASDUs: interrogation and counter
// interrogation (every kept parameter, COT = the qualifier), read (time-tagged answer, negative when unknown),
// set-points, bitstrings and single commands (kept, confirmed), clock sync (clock set, echoed), authorisation
// (password kept; negative when it differs from the one configured), file transfer in both directions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using lib60870;
using lib60870.CS101;

namespace Controller
{
    public class Iec104Server : IDisposable
    {
        private readonly ControllerState _state;
        private readonly int _ca;
        private readonly string _password;
        private readonly ApplicationLayerParameters _al = new ApplicationLayerParameters();
        private TcpListener _listener;
        private volatile bool _run;
        private readonly List<TcpClient> _clients = new List<TcpClient>();

        public Iec104Server(ControllerState state, int ca, string password)
        {
            _state = state;
            _ca = ca;
            _password = password;
        }

        public int Start(int port, IPAddress address = null)
        {
            _listener = new TcpListener(address ?? IPAddress.Loopback, port);
            _listener.Start();
            _run = true;
            new Thread(Accept) { IsBackground = true, Name = "iec104 accept" }.Start();
            return ((IPEndPoint)_listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            _run = false;
            _listener?.Stop();
            lock (_clients) foreach (var c in _clients) c.Close();
        }

        private void Accept()
        {
            while (_run)
            {
                TcpClient c;
                try { c = _listener.AcceptTcpClient(); } catch (Exception) { return; }
                lock (_clients) _clients.Add(c);
                new Thread(() => new Session(this, c).Run()) { IsBackground = true, Name = "iec104 session" }.Start();
            }
        }

        private class Session
        {
            private readonly Iec104Server _s;
            private readonly TcpClient _c;
            private NetworkStream _io;
            private readonly object _send = new object();
            private int _ns, _nr, _unacked;
            private bool _started;
            // file transfer, one at a time
            private int _fileIoa = -1;
            private List<byte> _incoming;
            private byte _sectionSum, _fileSum;
            private byte[] _outgoing;

            public Session(Iec104Server s, TcpClient c)
            {
                _s = s;
                _c = c;
            }

            public void Run()
            {
                try
                {
                    // inside the try: Dispose may have closed the client before this thread began
                    _io = _c.GetStream();
                    var head = new byte[2];
                    while (Read(head, 2))
                    {
                        if (head[0] != 0x68 || head[1] < 4) break;
                        var body = new byte[head[1]];
                        if (!Read(body, body.Length)) break;
                        if ((body[0] & 1) == 0)
                        {
                            _nr = (_nr + 1) % 32768;
                            if (++_unacked >= 8) SendS();
                            if (_started) OnAsdu(ASDU.Parse(_s._al, body, 4, body.Length - 4));
                        }
                        else if ((body[0] & 3) == 3)
                        {
                            if (body[0] == 0x07) { _started = true; WriteFrame(new byte[] { 0x68, 4, 0x0B, 0, 0, 0 }); }
                            else if (body[0] == 0x13) { _started = false; WriteFrame(new byte[] { 0x68, 4, 0x23, 0, 0, 0 }); }
                            else if (body[0] == 0x43) WriteFrame(new byte[] { 0x68, 4, 0x83, 0, 0, 0 });
                        }
                    }
                }
                catch (Exception)
                {
                    // a dropped client or a frame the station cannot take ends the session, never the server
                }
                finally
                {
                    _c.Close();
                }
            }

            private bool Read(byte[] b, int n)
            {
                int r = 0;
                while (r < n)
                {
                    int k = _io.Read(b, r, n - r);
                    if (k <= 0) return false;
                    r += k;
                }
                return true;
            }

            private void WriteFrame(byte[] f)
            {
                lock (_send) _io.Write(f, 0, f.Length);
            }

            private void SendS()
            {
                lock (_send)
                {
                    WriteFrame(new byte[] { 0x68, 4, 1, 0, (byte)(_nr << 1), (byte)(_nr >> 7) });
                    _unacked = 0;
                }
            }

            private void Send(ASDU asdu)
            {
                var data = asdu.AsByteArray();
                lock (_send)
                {
                    var f = new byte[6 + data.Length];
                    f[0] = 0x68; f[1] = (byte)(4 + data.Length);
                    f[2] = (byte)(_ns << 1); f[3] = (byte)(_ns >> 7);
                    f[4] = (byte)(_nr << 1); f[5] = (byte)(_nr >> 7);
                    Array.Copy(data, 0, f, 6, data.Length);
                    WriteFrame(f);
                    _ns = (_ns + 1) % 32768;
                    _unacked = 0;
                }
            }

            private ASDU New(TypeID type, CauseOfTransmission cot, bool negative = false)
            {
                return new ASDU(_s._al, type, cot, false, negative, 0, _s._ca);
            }

            private void Mirror(ASDU a, CauseOfTransmission cot, bool negative = false)
            {
                var r = New(a.TypeId, cot, negative);
                for (int i = 0; i < a.NumberOfElements; i++) r.AddInformationObject(a.GetElement(i));
                Send(r);
            }

            private void OnAsdu(ASDU a)
            {
                if (a.Ca != _s._ca && a.Ca != 0xFFFF)
                {
                    Mirror(a, CauseOfTransmission.UNKNOWN_COMMON_ADDRESS_OF_ASDU, true);
                    return;
                }
                var io = a.NumberOfElements > 0 ? a.GetElement(0) : null;
                switch (a.TypeId)
                {
                    case TypeID.C_IC_NA_1:
                    {
                        var qoi = ((InterrogationCommand)io).QOI;
                        Mirror(a, CauseOfTransmission.ACTIVATION_CON);
                        foreach (var p in _s._state.All())
                            Send(New(MonitorType(p.Value, false), (CauseOfTransmission)qoi).AddInformationObject(MonitorObject(p.Key, p.Value, false)));
                        Mirror(a, CauseOfTransmission.ACTIVATION_TERMINATION);
                        break;
                    }
                    case TypeID.C_CI_NA_1:
                    {
                        Mirror(a, CauseOfTransmission.ACTIVATION_CON);
                        var now = new CP56Time2a(_s._state.Now);
                        foreach (var p in _s._state.All().Where(p => p.Value.Type == PVType.UInt32 || p.Value.Type == PVType.Int32))
                            Send(New(TypeID.M_IT_TB_1, CauseOfTransmission.UNKNOWN)
                                .AddInformationObject(new IntegratedTotalsWithCP56Time2a(p.Key, new BinaryCounterReading(p.Value.ToInt()), now)));
                        Mirror(a, CauseOfTransmission.ACTIVATION_TERMINATION);
                        break;
                    }
                    case TypeID.C_RD_NA_1:
                    {
                        var v = _s._state.Get(io.ObjectAddress);
                        if (v == null)
                            Mirror(a, CauseOfTransmission.REQUEST, true);
                        else
                            Send(New(MonitorType(v, true), CauseOfTransmission.REQUEST).AddInformationObject(MonitorObject(io.ObjectAddress, v, true)));
                        break;
                    }
                    case TypeID.C_SE_NC_1:
                    case TypeID.C_SE_NB_1:
                    case TypeID.C_BO_NA_1:
                    case TypeID.C_SC_NA_1:
                    {
                        var v = new ParamVariant();
                        switch (io)
                        {
                            case SetpointCommandFloat f: v.SetValue(f.Value); break;
                            case SetpointCommand sc: v.SetValue(sc.ScaledValue.ShortValue); break;
                            case Bitstring32Command b: v.SetValue(b.Value); break;
                            case SingleCommand c: v.SetValue(c.State); break;
                        }
                        // A select only reserves the object; the execute sets it.
                        if (!(io is SingleCommand sel && sel.Select))
                            _s._state.Write(io.ObjectAddress, v);
                        Mirror(a, CauseOfTransmission.ACTIVATION_CON);
                        break;
                    }
                    case TypeID.C_CS_NA_1:
                        _s._state.SetClock(((ClockSynchronizationCommand)io).NewTime.GetDateTime());
                        Mirror(a, CauseOfTransmission.ACTIVATION_CON);
                        break;
                    case TypeID.C_AU_NA_1:
                    {
                        var pw = ((AuthorizationCommand)io).Password;
                        _s._state.Authorize(pw);
                        bool ok = _s._password == null || ParamVariant.TextEncoding.GetString(pw) == _s._password;
                        Mirror(a, CauseOfTransmission.ACTIVATION_CON, !ok);
                        break;
                    }
                    case TypeID.F_FR_NA_1:
                    case TypeID.F_SR_NA_1:
                    case TypeID.F_SC_NA_1:
                    case TypeID.F_LS_NA_1:
                    case TypeID.F_AF_NA_1:
                    case TypeID.F_SG_NA_1:
                        OnFile(io);
                        break;
                    default:
                        Mirror(a, CauseOfTransmission.UNKNOWN_TYPE_ID, true);
                        break;
                }
            }

            private static TypeID MonitorType(ParamVariant v, bool timeTagged)
            {
                switch (v.Type)
                {
                    case PVType.Bool: return timeTagged ? TypeID.M_SP_TB_1 : TypeID.M_SP_NA_1;
                    case PVType.Byte:
                    case PVType.Int16:
                    case PVType.UInt16: return timeTagged ? TypeID.M_ME_TE_1 : TypeID.M_ME_NB_1;
                    case PVType.Int32:
                    case PVType.UInt32: return timeTagged ? TypeID.M_BO_TB_1 : TypeID.M_BO_NA_1;
                    case PVType.Float:
                    case PVType.Double: return timeTagged ? TypeID.M_ME_TF_1 : TypeID.M_ME_NC_1;
                    default: return TypeID.P_AC_NA_1;
                }
            }

            private InformationObject MonitorObject(int ioa, ParamVariant v, bool timeTagged)
            {
                var t = new CP56Time2a(_s._state.Now);
                switch (MonitorType(v, timeTagged))
                {
                    case TypeID.M_SP_NA_1: return new SinglePointInformation(ioa, v.ToBool());
                    case TypeID.M_SP_TB_1: return new SinglePointWithCP56Time2a(ioa, v.ToBool(), t);
                    case TypeID.M_ME_NB_1: return new MeasuredValueScaled(ioa, (short)v);
                    case TypeID.M_ME_TE_1: return new MeasuredValueScaledWithCP56Time2a(ioa, (short)v, t);
                    case TypeID.M_BO_NA_1: return new Bitstring32(ioa, v.ToUInt());
                    case TypeID.M_BO_TB_1: return new Bitstring32WithCP56Time2a(ioa, v.ToUInt(), t);
                    case TypeID.M_ME_NC_1: return new MeasuredValueShort(ioa, (float)v);
                    case TypeID.M_ME_TF_1: return new MeasuredValueShortWithCP56Time2a(ioa, (float)v, t);
                    default: return new StringData(ioa, v.ToString());
                }
            }

            private void SendFileAsdu(InformationObject io)
            {
                Send(New(io.Type, CauseOfTransmission.FILE_TRANSFER).AddInformationObject(io));
            }

            /// <summary>The controlled station's side of the file transfer of IEC 60870-5-101 §7.4.11.</summary>
            private void OnFile(InformationObject io)
            {
                int ioa = io.ObjectAddress;
                switch (io)
                {
                    // control direction: the master sends a file
                    case FileReady fr:
                        _fileIoa = ioa;
                        _incoming = new List<byte>(fr.LengthOfFile);
                        _fileSum = 0;
                        SendFileAsdu(new FileCallOrSelect(ioa, fr.NOF, 0, 2));
                        break;
                    case SectionReady sr when ioa == _fileIoa && _incoming != null:
                        _sectionSum = 0;
                        SendFileAsdu(new FileCallOrSelect(ioa, sr.NOF, sr.NameOfSection, 6));
                        break;
                    case FileSegment sg when ioa == _fileIoa && _incoming != null:
                        _incoming.AddRange(sg.Data);
                        foreach (var b in sg.Data) { _sectionSum += b; _fileSum += b; }
                        break;
                    case FileLastSegmentOrSection ls when ioa == _fileIoa && _incoming != null:
                        if (ls.LSQ == 3 || ls.LSQ == 4)
                            SendFileAsdu(new FileACK(ioa, ls.NOF, ls.NameOfSection, (byte)(ls.CHS == _sectionSum ? 3 : 4)));
                        else
                        {
                            bool ok = ls.CHS == _fileSum;
                            if (ok) _s._state.PutFile(ioa, _incoming.ToArray());
                            _incoming = null;
                            SendFileAsdu(new FileACK(ioa, ls.NOF, 0, (byte)(ok ? 1 : 2)));
                        }
                        break;

                    // monitor direction: the master fetches a file
                    case FileCallOrSelect sc when sc.SCQ == 1:
                        _outgoing = _s._state.GetFile(ioa);
                        _fileIoa = ioa;
                        SendFileAsdu(new FileReady(ioa, sc.NOF, _outgoing?.Length ?? 0, (byte)(_outgoing == null ? 0x80 : 0)));
                        break;
                    case FileCallOrSelect sc when sc.SCQ == 2 && ioa == _fileIoa && _outgoing != null:
                        SendFileAsdu(new SectionReady(ioa, sc.NOF, 1, _outgoing.Length, 0));
                        break;
                    case FileCallOrSelect sc when sc.SCQ == 6 && ioa == _fileIoa && _outgoing != null:
                    {
                        byte sum = 0;
                        for (int off = 0; off < _outgoing.Length; off += Master.SegmentSize)
                        {
                            var seg = _outgoing.Skip(off).Take(Master.SegmentSize).ToArray();
                            foreach (var b in seg) sum += b;
                            SendFileAsdu(new FileSegment(ioa, sc.NOF, sc.NameOfSection, seg));
                        }
                        SendFileAsdu(new FileLastSegmentOrSection(ioa, sc.NOF, sc.NameOfSection, 3, sum));
                        break;
                    }
                    case FileACK ack when ioa == _fileIoa && _outgoing != null:
                        if (ack.AFQ == 3)
                        {
                            byte sum = 0;
                            foreach (var b in _outgoing) sum += b;
                            SendFileAsdu(new FileLastSegmentOrSection(ioa, ack.NOF, 0, 1, sum));
                        }
                        else
                            _outgoing = null;
                        break;
                }
            }
        }
    }
}
