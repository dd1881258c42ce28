/*
 * Wraps one IEC 60870-5-101 (serial) or 60870-5-104 (TCP) master connection to one controller
 * through lib60870, and turns the library's asynchronous replies into blocking calls. Configure
 * picks the transport, stores _type and _addr, and registers the handlers. Every ASDU that arrives
 * goes to OnASDUHandler, which fills the value dictionaries and sets the completion and failure
 * flags. Each public operation resets those flags, sends one command through _currentMaster, then
 * polls with Thread.Sleep until a flag changes, the link drops, an error is reported or the token
 * is cancelled. _currentMaster is assigned only inside IsConnected, so every operation runs a
 * connection check before it sends.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using lib60870;
using lib60870.CS101;
using lib60870.CS104;
using lib60870.Exceptions;
using lib60870.Extensions.EnumerableExtensions;
using lib60870.linklayer;
using NLog;
using Melnoro.Model.Iec870;
using Melnoro.Model.Iec870.KPR;
using TcpClient = System.Net.Sockets.TcpClient;

namespace Melnoro.IecLibrary
{
    using Thread = System.Threading.Thread;

    /// <summary>
    /// All time LOCAL assume <see cref="CS101.TypeFormat"/> == <see cref="CS101.TypeFormat.FORMAT_CP56Time2a"/>
    /// To set as UTC use <see cref="CS101.TypeFormat.FORMAT_CP56Time2aAsUTC"/>
    /// </summary>
    public class Iec10X : IECParameters, IIec10X, IIec870Facade, IDisposable
    {
        /// <summary>
        /// Replies to a read command (cause REQUEST), keyed by object address. ReadParam clears
        /// this before each read and then polls it for the one address it asked for.
        /// </summary>
        private Dictionary<int, ParamVariant> _requested_values;
        /// <summary>
        /// Time tags of those replies. Only the time-tagged types write here, so a reply can exist
        /// in _requested_values without an entry in this dictionary.
        /// </summary>
        private Dictionary<int, DateTime> _requested_values_timestamp;
        /// <summary>
        /// Values collected during a station, group or counter interrogation, keyed by object
        /// address. A later value for the same address overwrites the earlier one, so each address
        /// appears once when the result is copied out.
        /// </summary>
        private Dictionary<int, ParamVariant> _interrogated_values;
        /// <summary>
        /// Qualifier that the controller confirmed for the interrogation in progress. It is set to
        /// UNDEFINED before sending and again on termination. The activation confirmation copies
        /// the confirmed qualifier here, which ends the first wait in DataPolled and is the value
        /// AddValueToInterrogatedData compares each cause of transmission against.
        /// </summary>
        private byte _qoi;
        private bool _requested_success;
        /// <summary>
        /// Set by the handler only when a clock sync confirmation carries a time equal to
        /// _date_time. WriteTime clears it before sending and again after success.
        /// </summary>
        private bool _time_writed;
        /// <summary>
        /// Set together with clearing _last_param when a positive confirmation matches the pending
        /// command's type and address. WriteParam resets it both before sending and after the wait.
        /// </summary>
        private bool _param_writed;
        /// <summary>
        /// Set by any negative confirmation of the same command type as _last_param, whatever its
        /// object address.
        /// </summary>
        private bool _param_write_fail;
        /// <summary>
        /// Set from the negative flag of a read command reply; it ends the ReadParam wait loop
        /// without a value.
        /// </summary>
        private bool _param_read_fail;
        /// <summary>
        /// Command that WriteParam is waiting on. The setpoint, bitstring and single command cases
        /// in OnASDUHandler compare each confirmation against its type and address, and set it to
        /// null on a match, which ends the wait.
        /// </summary>
        private InformationObject _last_param;
        /// <summary>
        /// Time last sent by WriteTime; the clock sync confirmation must equal it for the write to
        /// count as done.
        /// </summary>
        private CP56Time2a _date_time;
        private Connection _conIec104;
        private CS101Master _conIec101;
        /// <summary>
        /// When true, IsSafetyConnected tries a reconnect on a dropped link instead of only
        /// reporting the state.
        /// </summary>
        private bool _isSafetyConnection;
        private SerialPort _port;
        /// <summary>
        /// Master that all commands are sent through. It is refreshed on every successful
        /// IsConnected call, so it always belongs to the connection selected by _type.
        /// </summary>
        private Master _currentMaster;
        /// <summary>
        /// Sender of the current or most recent file transfer, exposed through LastFileSender.
        /// </summary>
        private FileSender _fileSender;
        /// <summary>
        /// Selects which of the two connections every switch in this class acts on. Configure sets
        /// it, and nothing resets it, so Disconnect in a later Configure still reaches the previous
        /// link.
        /// </summary>
        private ConnectionType _type;
        private EIec870Mode _iecMode;
        /// <summary>
        /// Common address of the controller, passed with every command and registered as the only
        /// slave on a serial link.
        /// </summary>
        private int _addr;
        /// <summary>
        /// Text log of raw frames in hex, appended to by the raw message handlers.
        /// </summary>
        private string _debug;
        /// <summary>
        /// The internal source is created by OnStartProcessing and linked with _externalToken into
        /// the combined source. Every wait loop checks _cancellationToken, which is the combined
        /// token, so either Cancel or the caller's token stops an operation.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private CancellationTokenSource _combinedCancellationTokenSource;
        private CancellationToken _cancellationToken;
        private CancellationToken _externalToken;

        /// <summary>
        /// Bytes that must be sent since the last progress callback before WriteFile reports again.
        /// For example, with a 250000 byte file and polls seeing 60000, 110000, 230000 and 250000
        /// bytes, callbacks fire at 110000 (110000 − 0 ≥ 102400), at 230000 (120000 more) and at
        /// 250000 because that equals the file size.
        /// </summary>
        private const int SizeBeforeUpdateCallBackMax = 102400;
        private const int FileSizeKb = 1024;

        #region ctor
        public Iec10X()
        {
            Initialize();
        }

        public Iec10X(int writeAddressOffset, int readAddressOffset, int writeAddressOffsetEnd) :
            base(writeAddressOffset, readAddressOffset, writeAddressOffsetEnd)
        {
            Initialize();
        }

        /// <summary>
        /// Gives every dictionary an empty instance before any handler can run, and puts the object
        /// in KPR mode. In that mode ExecuteSystemCommand and Shutdown are allowed until SetupMode
        /// changes it.
        /// </summary>
        private void Initialize()
        {
            _requested_values           = new Dictionary<int, ParamVariant>();
            _requested_values_timestamp = new Dictionary<int, DateTime>();
            _interrogated_values        = new Dictionary<int, ParamVariant>();

            _debug           = string.Empty;
            _iecMode         = EIec870Mode.KPR;
            _isSafetyConnection = false;
        }
        #endregion

        #region public methods
        public bool IsSafetyConnection()
        {
            return _isSafetyConnection;
        }
        public void SetSafetyConnection(bool isSafetyConnection)
        {
            _isSafetyConnection = isSafetyConnection;
        }

        /// <summary>
        /// Opens a serial 101 link. It returns false and fills err when the port cannot be opened;
        /// it returns true once the master has started, which does not mean the controller has
        /// answered yet.
        /// </summary>
        public bool Configure(int addr, string portname, int baudRate, Parity parity, int idleTimeoutMs, out string err,
            ApplicationLayerParameters alParameters = null, LogParameters logParameters = null,
            ProtocolParameters protocolParameters = null)
        {
            err = string.Empty;
            // Runs while _type still names the previous transport, so the old link and port are
            // closed before the fields are replaced.
            Disconnect();
            // Creates a cancellation source if none exists. After a cancellation, OnStopProcessing
            // has set it to null, so a fresh, uncancelled token is made here.
            OnStartProcessing();

            _port = new SerialPort();
            _port.PortName = portname;
            _port.BaudRate = baudRate > 0 ? baudRate : default(int);
            _port.Parity = parity;
            // The port uses RTS handshaking, 8 data bits and one stop bit; only the port name,
            // baud rate and parity come from the caller.
            _port.Handshake = Handshake.RequestToSend;
            _port.RtsEnable = true;
            _port.DataBits = 8;
            _port.StopBits = StopBits.One;

            try
            {
                _port.Open();
                // Drops bytes left in the input buffer so the master does not parse stale frames.
                _port.DiscardInBuffer();
            }
            catch (Exception e)
            {
                _port?.Dispose();
                err = e.Message;
                return false;
            }
            if (!_port.IsOpen)
            {
                _port?.Dispose();
                err = "Не удалось открыть порт " + _port.PortName;
                return false;
            }

            // _type and _addr change only after the port is open, so an early return leaves them
            // as they were.
            _type = ConnectionType.Iec101;
            _addr = addr;
            LinkLayerParameters linkLayerParameters = new LinkLayerParameters();
            // In unbalanced mode the master polls; the one slave at _addr is registered and made
            // the current slave before the link is started.
            _conIec101 = new CS101Master(_port, LinkLayerMode.UNBALANCED, linkLayerParameters,
                alParameters, logParameters, protocolParameters);
            _conIec101.SetTimeouts(200, 50, idleTimeoutMs);
            _conIec101.AddSlave(_addr);
            _conIec101.SlaveAddress = _addr;
            // Both transports send their ASDUs to the same OnASDUHandler through thin adapters.
            _conIec101.SetASDUReceivedHandler(asduReceivedIec101Handler, null);
            _conIec101.SetLinkLayerStateChangedHandler(linkLayerStateChanged, null);
            _conIec101.Start();

            return true;
        }
        /// <summary>
        /// Takes effect only on a configured 101 master; on a 104 link or before Configure it does
        /// nothing.
        /// </summary>
        public void SwitchIOASize()
        {
            if (_type == ConnectionType.Iec101 && _conIec101 != null)
                _conIec101.SwitchIOASize(2, 3);
        }

        /// <summary>
        /// Opens a 104 TCP link. If Connect throws, it returns false, but the connection object and
        /// _type stay set, so Connect or IsConnectedAndTryConnect can retry later.
        /// </summary>
        public bool Configure(int addr, string hostname, int tcpPort, APCIParameters parameters = null,
            LogParameters logParameters = null, ProtocolParameters protocolParameters = null)
        {
            Disconnect();
            OnStartProcessing();

            _type = ConnectionType.Iec104;
            _addr = addr;
            _conIec104 = new Connection(hostname, parameters, tcpPort, logParameters, protocolParameters);
            _conIec104.SetASDUSendedHandler(asduSendedHandler, null);
            _conIec104.SetASDUReceivedHandler(asduReceivedIec104Handler, null);
            _conIec104.SetConnectionHandler(ConnectionHandler, null);

            try
            {
                _conIec104.Connect();
            }
            catch (ConnectionException)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Maps the active library error code through ToErrorCode. It returns None when no
        /// connection of the current type exists.
        /// </summary>
        public ErrorCode ErrorCode()
        {
            switch (_type)
            {
                case ConnectionType.Iec101 when _conIec101 != null:
                    return _conIec101.ErrorCode.ToErrorCode();
                case ConnectionType.Iec104 when _conIec104 != null:
                    return _conIec104.ErrorCode.ToErrorCode();
                default:
                    return IecLibrary.ErrorCode.None;
            }
        }
        #endregion

        #region public properties
        public FileSender LastFileSender => _fileSender;
        #endregion

        #region IIec10X implementation

        /// <summary>
        /// Stores the caller's token. If a source already exists, it builds a new linked source so
        /// that operations started from now on also stop on that token. If none exists yet,
        /// OnStartProcessing links the stored token when the next Configure runs.
        /// </summary>
        public void SetCancellation(CancellationToken externalToken)
        {
            _externalToken = externalToken;
            if (_cancellationTokenSource != null)
            {
                var internalToken = _cancellationTokenSource.Token;
                _combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    internalToken, _externalToken);
                _cancellationToken = _combinedCancellationTokenSource?.Token ?? _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Creates the source only when none exists, so repeated Configure calls keep one token
        /// until OnStopProcessing sets the source to null.
        /// </summary>
        private void OnStartProcessing()
        {
            if (_cancellationTokenSource == null)
            {
                _cancellationTokenSource = new CancellationTokenSource();
                var internalToken = _cancellationTokenSource.Token;
                _combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(
                    internalToken, _externalToken);
                _cancellationToken = _combinedCancellationTokenSource?.Token ?? _cancellationTokenSource.Token;
            }
        }

        /// <summary>
        /// Only requests cancellation. The connection is torn down by OnStopProcessing the next
        /// time a waiting method or OnASDUHandler checks the token.
        /// </summary>
        public void Dispose()
        {
            Cancel();
        }

        public void Cancel()
        {
            _cancellationTokenSource?.Cancel();
            _combinedCancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// After OnStopProcessing, _cancellationToken still holds the cancelled token, so this
        /// keeps returning true until a later Configure creates a new source.
        /// </summary>
        public bool IsCancelled()
        {
            return _cancellationToken.IsCancellationRequested;
        }
        /// <summary>
        /// Restarts the already configured connection and does nothing before Configure. A 104
        /// connect failure is swallowed, so callers check IsConnected afterwards, as
        /// IsConnectedAndTryConnect does.
        /// </summary>
        public void Connect()
        {
            switch (_type)
            {
                case ConnectionType.Iec101 when _port != null && _conIec101 != null:
                    _conIec101.Start();
                    break;
                case ConnectionType.Iec104 when _conIec104 != null:
                    try
                    {
                        _conIec104.Connect();
                    }
                    catch (ConnectionException) { }
                    break;
            }
        }
        /// <summary>
        /// Stops the link but keeps the connection objects, so Connect can restart the same
        /// configuration.
        /// </summary>
        public void Disconnect()
        {
            switch (_type)
            {
                case ConnectionType.Iec101:
                    _conIec101?.Stop();
                    if (_port != null)
                        _port.Close();
                    break;
                case ConnectionType.Iec104:
                    if (_conIec104 != null)
                        _conIec104.Close();
                    break;
            }
        }

        /// <summary>
        /// Both branches end in IsConnected, so on success _currentMaster is refreshed. Only the
        /// safety mode tries to reconnect.
        /// </summary>
        public bool IsSafetyConnected()
        {
            if (_isSafetyConnection)
            {
                return IsConnectedAndTryConnect(out _);
            }
            else
            {
                return IsConnected();
            }
        }

        /// <summary>
        /// If the link is up, it returns true with wasDisconnected false and does not reconnect.
        /// Otherwise it calls Connect and checks again. Stale errors are cleared only after a
        /// successful reconnect, so the HasError checks in the following wait loops do not fail on
        /// the error left by the old link.
        /// </summary>
        public bool IsConnectedAndTryConnect(out bool wasDisconnected)
        {
            wasDisconnected = false;
            var connected = IsConnected();

            if (!connected)
            {
                wasDisconnected = true;

                Connect();

                connected = IsConnected();

                if (connected)
                {
                    ClearErrors();
                }
            }

            return connected;
        }

        /// <summary>
        /// Returns false when no connection of the current type exists.
        /// </summary>
        public bool HasError()
        {
            switch (_type)
            {
                case ConnectionType.Iec101:
                    return _conIec101 != null && _conIec101.ErrorCode != lib60870.ErrorCode.NO_ERROR;
                case ConnectionType.Iec104:
                    return _conIec104 != null && _conIec104.ErrorCode != lib60870.ErrorCode.NO_ERROR;
            }

            return false;
        }

        public void ClearErrors()
        {
            switch (_type)
            {
                case ConnectionType.Iec101:
                    _conIec101?.ClearErrors();
                    break;
                case ConnectionType.Iec104:
                    _conIec104?.ClearErrors();
                    break;
            }
        }

        /// <summary>
        /// Checks IsOpen for a 101 master and IsRunning for a 104 connection. On success it stores
        /// that master in _currentMaster, a side effect that every sending method relies on.
        /// </summary>
        public bool IsConnected()
        {
            switch (_type)
            {
                case ConnectionType.Iec101 when _conIec101 == null || !_conIec101.IsOpen:
                    return false;
                case ConnectionType.Iec101:
                    _currentMaster = _conIec101;
                    break;
                case ConnectionType.Iec104 when _conIec104 == null || !_conIec104.IsRunning:
                    return false;
                case ConnectionType.Iec104:
                    _currentMaster = _conIec104;
                    break;
            }

            return true;
        }
        /// <summary>
        /// Only probes whether a host answers. It pings, then opens and closes a plain TCP
        /// connection, and does not touch the configured link unless the token is already
        /// cancelled, in which case OnStopProcessing tears that link down.
        /// </summary>
        public bool TryConnect(string hostname, int tcpPort)
        {
            if (!Ping(hostname))
                return false;

            TcpClient tcpClient = new TcpClient();
            try
            {
                // Checked before the blocking connect, because the connect itself does not watch
                // the token.
                _cancellationToken.ThrowIfCancellationRequested();
                tcpClient.Connect(hostname, tcpPort);
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            // a port that is closed or refuses the connection finds no controller there, as a timeout does
            catch (Exception e) when (e is TimeoutException || e is SocketException)
            {
                return false;
            }
            finally
            {
                tcpClient.Close();
            }

            return true;
        }
        /// <summary>
        /// Uses TimeoutPingMs from the base class. Any reply status other than Success, and a
        /// PingException, give false.
        /// </summary>
        public bool Ping(string hostname)
        {
            bool result = false;
            Ping pingSender = null;
            try
            {
                pingSender = new System.Net.NetworkInformation.Ping();
                PingReply dataReceived = pingSender.Send(hostname, TimeoutPingMs);
                result = dataReceived.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                result = false;
            }
            finally
            {
                pingSender?.Dispose();
            }

            return result;
        }

        public bool WriteFile(int file_num, byte[] data)
        {
            return WriteFile(file_num, data, null);
        }
        /// <summary>
        /// Sends data as a transparent file and blocks, polling every 200 ms, until the sender
        /// reports the whole file sent. It returns false on a dropped link, a library error, a
        /// connection or timeout exception, or cancellation.
        /// </summary>
        public bool WriteFile(int file_num, byte[] data, TFileSendProgressDelegate update = null)
        {
            ClearErrors();

            if (!IsSafetyConnected())
            {
                return false;
            }

            // A null array counts as size 0, so the "last chunk" test in the loop compares against
            // 0.
            int dataSize = data?.Length ?? 0;
            FileSender fileSender = null;
            try
            {
                LogManager.GetCurrentClassLogger().Debug("Try to write File №{0}, size={1} bytes", file_num, dataSize);
                _cancellationToken.ThrowIfCancellationRequested();
                fileSender = new FileSender(data, _cancellationToken, true);
                // Published before the transfer starts, so LastFileSender shows the progress of a
                // running transfer.
                _fileSender = fileSender;
                // Only starts the transfer; the library moves the data while the loop below
                // samples SendedSize.
                _currentMaster.SendFile(_addr, file_num, NameOfFile.CODE_TRANSPARENT_FILE, fileSender,
                    TypeFormat.FORMAT_CP56Time2a);

                var prevSended = 0;
                var sended = 0;
                DateTime lastProgressUpdate = DateTime.Now;
                var updatedSended = 0;
                while (!fileSender.FileSended)
                {
                    if (fileSender.FileData != null && fileSender.SendedSize != sended)
                    {
                        sended = fileSender.SendedSize;

                        // The size-equals-file-size test makes sure the final chunk is reported
                        // even when less than SizeBeforeUpdateCallBackMax came after the last
                        // callback.
                        if (sended - updatedSended >= SizeBeforeUpdateCallBackMax || fileSender.SendedSize == dataSize)
                        {
                            updatedSended = sended;
                            update?.Invoke(file_num, updatedSended);
                        }
                    }

                    if (prevSended != sended)
                    {
                        prevSended = sended;
                        lastProgressUpdate = DateTime.Now;
                    }

                    // Leaves the transfer unfinished and returns false. The finally block still
                    // logs the outcome.
                    if (!IsConnected() || HasError())
                    {
                        return false;
                    }

                    _cancellationToken.ThrowIfCancellationRequested();
                    Thread.Sleep(200);
                }

                // Covers the case where FileSended turns true between two polls. For example, if
                // the last poll saw 230000 bytes and the file then finished at 250000, the loop
                // exits without sampling again, so 250000 is reported here.
                if (fileSender.FileSended && update != null && updatedSended != fileSender.SendedSize)
                {
                    update(file_num, fileSender.SendedSize);
                }
            }
            catch (ConnectionException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }
            finally
            {
                var success = fileSender != null && fileSender.FileSended ? "successfully" : "unsuccessfully";
                LogManager.GetCurrentClassLogger().Debug("End to write File №{0}: {1}", file_num, success);
            }

            // Reached only after the loop has seen FileSended, so true means the sender reported
            // the whole file as sent.
            return true;
        }
        /// <summary>
        /// Requests a transparent file and polls every 200 ms until the receiver reports it
        /// complete or failed. The ref array is replaced with the received bytes whenever the loop
        /// ends on its own, including when it ends on an error.
        /// </summary>
        public bool ReadFile(int file_num, ref byte[] data)
        {
            ClearErrors();

            var result = false;

            if (!IsSafetyConnected())
            {
                return result;
            }

            FileReceiver fileReceiver = null;
            try
            {
                LogManager.GetCurrentClassLogger().Debug("Try to read File №{0}", file_num);
                _cancellationToken.ThrowIfCancellationRequested();
                fileReceiver = new FileReceiver(_cancellationToken);
                _currentMaster.GetFile(_addr, file_num, NameOfFile.CODE_TRANSPARENT_FILE, fileReceiver,
                    TypeFormat.FORMAT_CP56Time2a);

                var prevSize = 0;
                // Ends on either completion or a receiver error; the result decides between them.
                while (!fileReceiver.FileReaded && !fileReceiver.FinishWithError)
                {
                    var currentSize = fileReceiver.GetCurrentSize();
                    if (prevSize != currentSize)
                    {
                        prevSize = currentSize;
                    }

                    _cancellationToken.ThrowIfCancellationRequested();
                    Thread.Sleep(200);

                    if (!IsConnected() || HasError())
                    {
                        return result;
                    }
                }

                // An empty or missing file gives null instead of an empty array.
                data = fileReceiver.FileData.IsNullOrEmpty() ? null : fileReceiver.FileData.ToArray();
            }
            catch (ConnectionException)
            {
                return result;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return result;
            }
            catch (TimeoutException)
            {
                return false;
            }
            finally
            {
                // A return inside try has already fixed its value before this block runs, so the
                // assignment here only feeds the log line and the final return. For example, a
                // receiver that finished with an error gives false.
                result = fileReceiver != null && fileReceiver.FileReaded && !fileReceiver.FinishWithError;
                bool fail = fileReceiver != null && fileReceiver.FinishWithError;
                var success = result ? "successfully" : "unsuccessfully";
                if (fail)
                    LogManager.GetCurrentClassLogger().Debug("End to read File №{0}: {1}, size={2} bytes: {3}", file_num, success, fileReceiver.GetCurrentSize(), fileReceiver.ErrorMessage);
                else
                    LogManager.GetCurrentClassLogger().Debug("End to read File №{0}: {1}, size={2} bytes", file_num, success, fileReceiver?.GetCurrentSize() ?? 0);
            }

            return result;
        }
        /// <summary>
        /// Sends a clock sync and blocks, polling every 50 ms, until the controller confirms the
        /// same time. A confirmation that carries a different time is ignored, so the loop ends
        /// only on that match, a lost link, an error or cancellation.
        /// </summary>
        public bool WriteTime(DateTime dateTime)
        {
            ClearErrors();

            if (!IsSafetyConnected())
            {
                return false;
            }

            // Kept in a field because OnASDUHandler compares the confirmed time against it.
            _date_time = new CP56Time2a(dateTime);
            _time_writed = false;

            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
                // The time is encoded with the UTC time format.
                _currentMaster.SendClockSyncCommand(_addr, _date_time, TypeFormat.FORMAT_CP56Time2aAsUTC);

                while (!_time_writed)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    if (!IsConnected() || HasError())
                    {
                        return false;
                    }

                    Thread.Sleep(50);
                }
            }
            catch (ConnectionException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            _time_writed = false;
            return true;
        }
        /// <summary>
        /// Returns once the authorization command is sent; it does not wait for a confirmation.
        /// With useConnLostException true, the connection check is skipped, so the command goes
        /// through _currentMaster as set by the last IsConnected call, and a ConnectionException is
        /// rethrown instead of giving false.
        /// </summary>
        public bool Authorize(byte[] password, bool useConnLostException = false)
        {
            if (!useConnLostException && !IsSafetyConnected())
            {
                return false;
            }

            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
                _currentMaster.SendRunAuthorizationCommand(_addr, password);
            }
            catch (ConnectionException e)
            {
                if (useConnLostException)
                    throw e;
                else
                    return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Maps the address, sends the command that matches the value's type, and blocks until the
        /// controller confirms it. useConnLostException turns a lost connection into a
        /// ConnectionException instead of false.
        /// </summary>
        public bool WriteParam(int ioa, ParamVariant value, bool useConnLostException = false)
        {
            ClearErrors();

            if (!useConnLostException && !IsSafetyConnected())
            {
                return false;
            }

            // The mapped address is used both in the command and when matching the confirmation.
            int address = GetRealWriteAddress(ioa);

            // All three are reset before sending, so a confirmation left over from an earlier
            // write cannot end this wait.
            _param_writed = false;
            _param_write_fail = false;
            _last_param = null;

            try
            {
                _cancellationToken.ThrowIfCancellationRequested();

                switch (value.Type)
                {
                    case PVType.Float:
                        SetpointCommandFloat setpointCommandFloat =
                            new SetpointCommandFloat(address, (float) value);
                        _last_param = setpointCommandFloat;
                        _currentMaster.SendControlCommand(CauseOfTransmission.ACTIVATION, _addr, setpointCommandFloat);
                        break;
                    case PVType.UInt16:
                        // The 16-bit pattern is kept and only reinterpreted: for example, 40000 is
                        // sent as the scaled value −25536.
                        SetpointCommand setpointCommandUInt16 =
                            new SetpointCommand(address, new ScaledValue((short) (ushort) value));
                        _last_param = setpointCommandUInt16;
                        _currentMaster.SendControlCommand(CauseOfTransmission.ACTIVATION, _addr, setpointCommandUInt16);
                        break;
                    case PVType.Int16:
                        SetpointCommand setpointCommand =
                            new SetpointCommand(address, new ScaledValue((short) value));
                        _last_param = setpointCommand;
                        _currentMaster.SendControlCommand(CauseOfTransmission.ACTIVATION, _addr, setpointCommand);
                        break;
                    case PVType.UInt32:
                        Bitstring32Command bitstring32 = new Bitstring32Command(address, (uint) value);
                        _last_param = bitstring32;
                        _currentMaster.SendControlCommand(CauseOfTransmission.ACTIVATION, _addr, bitstring32);
                        break;
                    case PVType.Int32:
                        // Signed values go as their bit pattern: for example, −1 is sent as
                        // 4294967295.
                        Bitstring32Command bitstring32Int =
                            new Bitstring32Command(address, (uint) (int) value);
                        _last_param = bitstring32Int;
                        _currentMaster.SendControlCommand(CauseOfTransmission.ACTIVATION, _addr, bitstring32Int);
                        break;
                    case PVType.Bool:
                        // Sent with the select flag false and qualifier 0.
                        SingleCommand singleCommand = new SingleCommand(address, (bool) value, false, 0);
                        _last_param = singleCommand;
                        _currentMaster.SendControlCommand(CauseOfTransmission.ACTIVATION, _addr, singleCommand);
                        break;
                    // Types without a matching command give false and nothing is sent.
                    default:
                        return false;
                }

                // Waits for a positive confirmation with the same type and address; a negative
                // confirmation sets _param_write_fail. The command is recorded before it is sent, so
                // a confirmation that comes at once is not missed.
                while (_last_param != null && !_param_writed)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    if (!IsConnected() || HasError() || _param_write_fail)
                    {
                        // A failure is final unless the error is ConnectionTerminatedByServer and
                        // IsSafetyConnected then reports the link as up, in which case waiting
                        // continues. Any other error code, including None after a negative
                        // confirmation, gives failure.
                        if ((ErrorCode() == IecLibrary.ErrorCode.ConnectionTerminatedByServer && !IsSafetyConnected()) 
                            || ErrorCode() != IecLibrary.ErrorCode.ConnectionTerminatedByServer)
                        {
                            if (useConnLostException)
                                throw new ConnectionException("connection lost");
                            else
                                return false;
                        }
                    }

                    Thread.Sleep(50);
                }

                // Reset so the next write starts from a cleared flag.
                _param_writed = false;
            }
            catch (ConnectionException e)
            {
                if (useConnLostException)
                    throw e;
                else
                    return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Sends a read command for the mapped address and waits for a reply with cause REQUEST at
        /// that address. The value is wrapped with its time tag when the reply carried one.
        /// </summary>
        public bool ReadParam(int ioa, ref ParamVariant value)
        {
            ClearErrors();

            if (!IsSafetyConnected())
            {
                return false;
            }

            int address = GetRealReadAddress(ioa);

            // Cleared before sending so that a reply from an earlier read cannot satisfy this one.
            _requested_values.Clear();
            _requested_values_timestamp.Clear();
            _param_read_fail = false;

            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
                _currentMaster.SendReadCommand(_addr, address);
            }
            catch (ConnectionException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            ParamVariant pvar = new ParamVariant();
            // Replies for other addresses land in the dictionary but do not end the loop; only the
            // mapped address or a negative read reply does.
            while (!_requested_values.TryGetValue(address, out pvar) && !_param_read_fail)
            {
                if (!IsConnected() || HasError() || _param_read_fail)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            // TryGetValue sets pvar to its default on a miss, so a read that ended through
            // _param_read_fail returns false here.
            if (pvar != null)
            {
                DateTime timestamp;
                if (_requested_values_timestamp.TryGetValue(address, out timestamp))
                    value = new ParamVariantWithDateTime(pvar, timestamp);
                else
                    value = pvar;

                return true;
            }

            return false;
        }
        // для существующей общей интроргации используется '_qoi'
        public bool CounterInterrogation(byte qoi, ref Dictionary<int, ParamVariant> values)
        {
            // Counter interrogation follows the same flow as Interrogation, but it reconnects only
            // in safety mode.
            if (!IsSafetyConnected())
            {
                return false;
            }

            // The flags and the value dictionary are reset before sending, so only replies to this
            // request count.
            _interrogation_success = false;
            _interrogation_fail = false;
            _interrogated_values.Clear();
            _qoi = QualifierOfInterrogation.UNDEFINED;

            // A caller's dictionary is reused and emptied, so on failure it is left empty rather
            // than holding old values.
            if (values == null) values = new Dictionary<int, ParamVariant>();
            else values.Clear();

            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
                _currentMaster.SendCounterInterrogationCommand(CauseOfTransmission.ACTIVATION, _addr, qoi,
                    TypeFormat.FORMAT_CP56Time2aAsUTC);

                // Blocks through the confirmation and the termination phases; any failure ends the
                // call before values are copied.
                if (!DataPolled())
                {
                    return false;
                }

                // Keys in _interrogated_values are unique and the target was just emptied, so Add
                // cannot meet a duplicate.
                foreach (var kvp in _interrogated_values)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    values.Add(kvp.Key, kvp.Value);
                }

            }
            catch (ConnectionException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unlike the other operations, this always tries a reconnect when the link is down,
        /// whatever the safety flag says.
        /// </summary>
        public bool Interrogation(byte qoi, ref Dictionary<int, ParamVariant> values)
        {
            if (!IsConnectedAndTryConnect(out _))
            {
                return false;
            }

            _interrogation_success = false;
            _interrogation_fail = false;
            _interrogated_values.Clear();
            _qoi = QualifierOfInterrogation.UNDEFINED;

            if (values == null) values = new Dictionary<int, ParamVariant>();
            else values.Clear();

            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
                _currentMaster.SendInterrogationCommand(CauseOfTransmission.ACTIVATION, _addr, qoi,
                    TypeFormat.FORMAT_CP56Time2aAsUTC);

                if (!DataPolled())
                {
                    return false;
                }

                foreach (var kvp in _interrogated_values)
                {
                    _cancellationToken.ThrowIfCancellationRequested();
                    values.Add(kvp.Key, kvp.Value);
                }

            }
            catch (ConnectionException)
            {
                return false;
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }
            catch (TimeoutException)
            {
                return false;
            }

            return true;
        }

        public ConnectionType Type()
        {
            return _type;
        }

        /// <summary>
        /// Runs a full interrogation on every call. It gives null when the interrogation fails and
        /// a new dictionary otherwise.
        /// </summary>
        public IDictionary<int, ParamVariant> InterrogationGroup(byte qoi)
        {
            Dictionary<int, ParamVariant> parameters = null;
            if (Interrogation(qoi, ref parameters)) return parameters;
            return null;
        }
        /// <summary>
        /// Each of these readers runs its own interrogation and then picks one address, used as
        /// given without the read-address mapping that ReadParam applies. It returns null when the
        /// interrogation fails or the address did not come back.
        /// </summary>
        public bool? ReadBoolFromInterrogationGroup(byte qoi, int ioa)
        {
            var group = InterrogationGroup(qoi);
            if (group != null)
            {
                if (group.TryGetValue(ioa, out var val))
                    return Convert.ToBoolean(val.Value);
            }

            return null;
        }
        public ushort? ReadUInt16FromInterrogationGroup(byte qoi, int ioa)
        {
            var group = InterrogationGroup(qoi);
            if (group != null)
            {
                if (group.TryGetValue(ioa, out var val))
                    return Convert.ToUInt16(val.Value);
            }

            return null;
        }
        /// <summary>
        /// An OverflowException from the conversion gives null, for example for a negative value.
        /// </summary>
        public uint? ReadUInt32FromInterrogationGroup(byte qoi, int ioa)
        {
            var group = InterrogationGroup(qoi);
            try
            {
                if (group != null)
                {
                    if (group.TryGetValue(ioa, out var val))
                        return Convert.ToUInt32(val.Value);
                }
            }
            catch (OverflowException)
            {
                return null;
            }

            return null;
        }
        public float? ReadFloatFromInterrogationGroup(byte qoi, int ioa)
        {
            var group = InterrogationGroup(qoi);
            if (group != null)
            {
                if (group.TryGetValue(ioa, out var val))
                    return Convert.ToSingle(val.Value);
            }

            return null;
        }
        public string ReadStringFromInterrogationGroup(byte qoi, int ioa)
        {
            var group = InterrogationGroup(qoi);
            if (group != null)
            {
                if (group.TryGetValue(ioa, out var val))
                    return val.ToString();
            }

            return null;
        }
        public byte[] ReadBytesFromInterrogationGroup(byte qoi, int ioa)
        {
            var group = InterrogationGroup(qoi);
            if (group != null)
            {
                if (group.TryGetValue(ioa, out var val))
                    return val.ToBytes();
            }

            return null;
        }

        /// <summary>
        /// Reads through ReadParam, so the address is mapped. A value that does not fit an unsigned
        /// 32-bit integer, such as −1, gives null instead of an exception.
        /// </summary>
        public uint? ReadUInt32(int adr)
        {
            ParamVariant pvar = new ParamVariant();
            try
            {
                if (ReadParam(adr, ref pvar))
                    return Convert.ToUInt32(pvar.Value);
            }
            catch (OverflowException)
            {
                return null;
            }
            return null;
        }
        public bool? ReadBool(int adr)
        {
            ParamVariant pvar = new ParamVariant();
            if (ReadParam(adr, ref pvar))
                return Convert.ToBoolean(pvar.Value);

            return null;
        }
        public float? ReadFloat(int adr)
        {
            ParamVariant pvar = new ParamVariant();
            if (ReadParam(adr, ref pvar))
                return Convert.ToSingle(pvar.Value);

            return null;
        }
        /// <summary>
        /// An OverflowException from the conversion, for example for 70000, reaches the caller.
        /// </summary>
        public ushort? ReadUInt16(int adr)
        {
            ParamVariant pvar = new ParamVariant();
            if (ReadParam(adr, ref pvar))
                return Convert.ToUInt16(pvar.Value);

            return null;
        }
        public string ReadString(int adr)
        {
            ParamVariant pvar = new ParamVariant();
            if (ReadParam(adr, ref pvar))
                return pvar.ToString();

            return null;
        }
        public byte[] ReadBytes(int adr)
        {
            ParamVariant pvar = new ParamVariant();
            if (ReadParam(adr, ref pvar))
                return pvar.ToBytes();

            return null;
        }

        /// <summary>
        /// The SetValue overload fixes the ParamVariant type, which chooses the command in
        /// WriteParam: unsigned 32-bit goes as a bitstring, 16-bit as a scaled setpoint, float as a
        /// float setpoint, and bool as a single command.
        /// </summary>
        public bool WriteIec(int adr, uint value)
        {
            ParamVariant pvar = new ParamVariant();
            pvar.SetValue(value);
            return WriteParam(adr, pvar);
        }
        public bool WriteIec(int adr, ushort value)
        {
            ParamVariant pvar = new ParamVariant();
            pvar.SetValue(value);
            return WriteParam(adr, pvar);
        }
        public bool WriteIec(int adr, float value)
        {
            ParamVariant pvar = new ParamVariant();
            pvar.SetValue(value);
            return WriteParam(adr, pvar);
        }
        public bool WriteIec(int adr, bool value)
        {
            ParamVariant pvar = new ParamVariant();
            pvar.SetValue(value);
            return WriteParam(adr, pvar);
        }

        public bool QueryProfilesForInterval(int ioa, DateTime begin, DateTime end)
        {
            // The interval and the profile asked for go to the controller as commands: the begin and
            // the end as seconds since 1970 (UTC), then the profile's address as the interval's data type.
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The && chain stops at the first failed write, so the end and the type are never sent
            // if the begin fails. ToUniversalTime treats an Unspecified kind as local time, and
            // the uint cast drops fractions: for example, 2000-01-01 00:00:00.5 UTC becomes
            // 946684800.
            return WriteIec((int)IoaKpr.AccIntervalBegin, (uint)(begin.ToUniversalTime() - epoch).TotalSeconds)
                && WriteIec((int)IoaKpr.AccIntervalEnd, (uint)(end.ToUniversalTime() - epoch).TotalSeconds)
                && WriteIec((int)IoaKpr.AccIntervalDataType, (uint)ioa);
        }

        /// <summary>
        /// Allowed only in KPR mode. The command text is encoded with code page 1251 and written as
        /// file 250, and the answer is read back from file 251 into the same variable. It returns
        /// null if the mode is wrong or either transfer fails.
        /// </summary>
        public string ExecuteSystemCommand(string cmd)
        {
            var enc = System.Text.Encoding.GetEncoding(1251);
            var data = enc.GetBytes(cmd);

            if (_iecMode == EIec870Mode.KPR && WriteFile(250, data) && ReadFile(251, ref data))
            {
                // ReadFile gives an empty answer (a command with no output) as null
                return enc.GetString(data ?? new byte[0]);
            }
            return null;
        }
        /// <summary>
        /// Writes the text "reboot" as file 250. It returns true only in KPR mode and when that
        /// file write succeeds.
        /// </summary>
        public bool Shutdown()
        {
            return (_iecMode == EIec870Mode.KPR && WriteFile(250, System.Text.Encoding.GetEncoding(1251).GetBytes("reboot")));
        }

        public void SetupMode(EIec870Mode mode)
        {
            _iecMode = mode;
        }
        #endregion

        #region private methods
        #region connection
        /// <summary>
        /// Called wherever a cancellation is observed. It closes the link and sets both connections
        /// and the cancellation sources to null, so the next Configure builds everything new.
        /// </summary>
        private void OnStopProcessing()
        {
            Disconnect();

            _conIec104 = null;
            _conIec101 = null;
            _port?.Dispose();

            // Setting the field to null lets OnStartProcessing create a fresh source; a disposed
            // source could not be reused.
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;

            _combinedCancellationTokenSource?.Dispose();
            _combinedCancellationTokenSource = null;
        }
        #endregion

        /// <summary>
        /// Подавленное состояние
        /// </summary>
        bool _interrogation_fail;
        /// <summary>
        /// Все данные успешно прочитаны
        /// </summary>
        bool _interrogation_success;
        /// <summary>
        /// Attention: connectionHandler function must not perform or use any blocking operation like network or file I/O.
        /// </summary>
        /// <param name="parameter"></param>
        /// <param name="connectionEvent"></param>
        private void ConnectionHandler(object parameter, ConnectionEvent connectionEvent)
        {
            switch (connectionEvent)
            {
                case ConnectionEvent.OPENED:
                    break;
                case ConnectionEvent.CLOSED:
                    break;
                case ConnectionEvent.STARTDT_CON_RECEIVED:
                    break;
                case ConnectionEvent.STOPDT_CON_RECEIVED:
                    break;
            }
        }

        /// <summary>
        ///  Вернуть True, если данные успешно прочитаны (_interrogation_success), иначе false.
        /// </summary>
        /// <returns></returns>
        private bool DataPolled()
        {
            // Clears errors after the command has already been sent, so an error from before the
            // request does not end the wait at once.
            ClearErrors();

            // Phase one waits for the activation confirmation, which sets _qoi to the confirmed
            // qualifier. A termination or a failure also ends this phase.
            while (_qoi == QualifierOfInterrogation.UNDEFINED && !_interrogation_success && !_interrogation_fail)
            {
                if (!IsConnected() || HasError() || _interrogation_fail)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            // Checked again because phase one can end on failure as well as on confirmation.
            if (!IsConnected() || HasError() || _interrogation_fail)
            {
                return false;
            }

            int prevCountOfParams = _interrogated_values.Count;
            // Phase two waits for the activation termination, which sets _interrogation_success,
            // while values collect in _interrogated_values.
            while (!_interrogation_success && !_interrogation_fail)
            {
                var countOfParams = _interrogated_values.Count;
                if (prevCountOfParams != countOfParams)
                {
                    prevCountOfParams = countOfParams;
                }

                if (!IsConnected() || HasError() || _interrogation_fail)
                {
                    return false;
                }

                Thread.Sleep(50);
            }

            return true;
        }

        /// <summary>
        /// The causes of transmission for station and groups 1 to 16 share their numbers with the
        /// matching qualifiers, so only values answering the confirmed request are kept. For
        /// example, during a group 2 interrogation (qualifier 22), a value with cause
        /// INTERROGATED_BY_GROUP_2 is stored and one with cause INTERROGATED_BY_STATION is dropped.
        /// </summary>
        private void AddValueToInterrogatedData(CauseOfTransmission cot, int ioa, ParamVariant param)
        {
            if (cot >= CauseOfTransmission.INTERROGATED_BY_STATION && cot <= CauseOfTransmission.INTERROGATED_BY_GROUP_16 && (byte) cot == _qoi)
            {
                _interrogated_values[ioa] = param;
            }
        }

        /// <summary>
        /// Accepts values whose cause is UNKNOWN while a station or group qualifier in the
        /// station-to-group-16 range is the confirmed _qoi. Only the float and integrated-totals
        /// time-tagged types call this.
        /// </summary>
        private void AddCustomValueToInterrogatedData(CauseOfTransmission cot, int ioa, ParamVariant param)
        {
            if (cot == CauseOfTransmission.UNKNOWN && _qoi >= QualifierOfInterrogation.STATION && _qoi <= QualifierOfInterrogation.GROUP_16)
            {
                _interrogated_values[ioa] = param;
            }
        }

        /// <summary>
        /// Only read replies carry a stored time; time tags from spontaneous or interrogated data
        /// are dropped.
        /// </summary>
        private void AddDateTimeValueToRequestedData(CauseOfTransmission cot, int ioa, DateTime dateTime)
        {
            if (cot == CauseOfTransmission.REQUEST)
            {
                _requested_values_timestamp[ioa] = dateTime;
            }
        }

        /// <summary>
        /// Only replies to a read command reach _requested_values; other causes leave ReadParam
        /// still waiting.
        /// </summary>
        private void AddValueToRequestedData(CauseOfTransmission cot, int ioa, ParamVariant param)
        {
            if (cot == CauseOfTransmission.REQUEST)
            {
                _requested_values[ioa] = param;
            }
        }

        #region handlers

        private bool asduSendedHandler(object parameter, byte[] buffer)
        {
            return true;
        }


        /// <summary>
        /// Entry point for every received ASDU on either transport. It stores measured values into
        /// the read or interrogation dictionaries by type and cause, and turns command
        /// confirmations into the flags that the blocking methods poll. It returns true for the
        /// handled type IDs and false otherwise.
        /// </summary>
        private bool OnASDUHandler(object parameter, ASDU asdu)
        {
            // A cancellation seen here tears down the connection even when no method is waiting,
            // so Dispose also takes effect on the next incoming ASDU.
            try
            {
                _cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                OnStopProcessing();
                return false;
            }

            switch (asdu.TypeId)
            {
                case TypeID.M_ME_ND_1: // (21) measured value, normalized value without quality descriptor
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        MeasuredValueNormalizedWithoutQuality io = (MeasuredValueNormalizedWithoutQuality) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.RawValue);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.P_AC_NA_1: // (128) 
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        StringData io = (StringData) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(new StringZ(io.DataString));

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                // Time-tagged types feed ReadParam: the value and its time go to the read
                // dictionaries, and this type also goes to the UNKNOWN-cause interrogation path.
                case TypeID.M_ME_TF_1: // (36) Measured value, short floating point with time tag
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        MeasuredValueShortWithCP56Time2a io = (MeasuredValueShortWithCP56Time2a) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToRequestedData(asdu.Cot, io.ObjectAddress, param);
                        AddDateTimeValueToRequestedData(asdu.Cot, io.ObjectAddress, io.Timestamp.GetDateTime());

                        AddCustomValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                // Scaled values with time tag answer reads only; they are never collected during
                // an interrogation.
                case TypeID.M_ME_TE_1: // (35) Measured value, scaled with time tag
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        MeasuredValueScaledWithCP56Time2a io = (MeasuredValueScaledWithCP56Time2a) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.ScaledValue.ShortValue);

                        AddValueToRequestedData(asdu.Cot, io.ObjectAddress, param);
                        AddDateTimeValueToRequestedData(asdu.Cot, io.ObjectAddress, io.Timestamp.GetDateTime());
                    }
                    break;
                case TypeID.M_IT_TB_1: // (37) Integrated totals with time tag
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        IntegratedTotalsWithCP56Time2a io = (IntegratedTotalsWithCP56Time2a) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.BCR.Value);

                        AddValueToRequestedData(asdu.Cot, io.ObjectAddress, param);
                        AddDateTimeValueToRequestedData(asdu.Cot, io.ObjectAddress, io.Timestamp.GetDateTime());

                        AddCustomValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_BO_TB_1: // (33) Bitstring(32 bit) of bits with time tag
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        Bitstring32WithCP56Time2a io = (Bitstring32WithCP56Time2a) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToRequestedData(asdu.Cot, io.ObjectAddress, param);
                        AddDateTimeValueToRequestedData(asdu.Cot, io.ObjectAddress, io.Timestamp.GetDateTime());
                    }
                    break;
                // Single points with time tag answer both reads and interrogations.
                case TypeID.M_SP_TB_1: // (30) Single-point information with time tag
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        SinglePointWithCP56Time2a io = (SinglePointWithCP56Time2a) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToRequestedData(asdu.Cot, io.ObjectAddress, param);
                        AddDateTimeValueToRequestedData(asdu.Cot, io.ObjectAddress, io.Timestamp.GetDateTime());

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                // Types without a time tag are collected only during interrogations; a read
                // command never completes on them.
                case TypeID.M_ME_NC_1: // (13) measured value, short floating point
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        MeasuredValueShort io = (MeasuredValueShort) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_ME_NA_1: // (9) measured value, normalized value
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        MeasuredValueNormalized io = (MeasuredValueNormalized) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.RawValue);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_ME_NB_1: // (11) measured value, scaled value
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        MeasuredValueScaled io = (MeasuredValueScaled) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.ScaledValue.ShortValue);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_IT_NA_1: // (15) Integrated totals
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        IntegratedTotals io = (IntegratedTotals) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.BCR.Value);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_BO_NA_1: // (7) Bitstring(32 bit) of bits
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        Bitstring32 io = (Bitstring32) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_SP_TA_1: // (2) Single-point information with time tag
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        SinglePointInformation io = (SinglePointInformation) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_DP_NA_1: // (3) Double point information
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        DoublePointInformation io = (DoublePointInformation) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        // The double-point state is stored as its numeric value from 0 to 3.
                        param.SetValue((byte) io.Value);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;
                case TypeID.M_SP_NA_1: // (1) Single-point information
                    for (int i = 0; i < asdu.NumberOfElements; i++)
                    {
                        SinglePointInformation io = (SinglePointInformation) asdu.GetElement(i);
                        ParamVariant param = new ParamVariant();
                        param.SetValue(io.Value);

                        AddValueToInterrogatedData(asdu.Cot, io.ObjectAddress, param);
                    }
                    break;


                // A positive confirmation stores the qualifier and so ends phase one of
                // DataPolled. A positive termination resets the qualifier and ends phase two. A
                // negative answer in either phase ends the interrogation with failure.
                case TypeID.C_IC_NA_1: // (100) interrogation command
                {
                    if (asdu.Cot == CauseOfTransmission.ACTIVATION_CON)
                    {
                        if (!asdu.IsNegative)
                        {
                            InterrogationCommand io = (InterrogationCommand) asdu.GetElement(0);
                            _qoi = io.QOI;
                        }
                        else
                        {
                            _interrogation_fail = true;
                        }
                    }
                    else if (asdu.Cot == CauseOfTransmission.ACTIVATION_TERMINATION) // interrogation command TERM
                    {
                        if (!asdu.IsNegative)
                        {
                            _qoi = QualifierOfInterrogation.UNDEFINED;
                            _interrogation_success = true;
                        }
                        else
                        {
                            _interrogation_fail = true;
                        }
                    }

                    break;
                }
                // Same pattern as the interrogation command, using the counter qualifier QCC as
                // the value of _qoi.
                case TypeID.C_CI_NA_1: // (101) counter interrogation command
                {
                    if (asdu.Cot == CauseOfTransmission.ACTIVATION_CON)
                    {
                        if (!asdu.IsNegative)
                        {
                            CounterInterrogationCommand io = (CounterInterrogationCommand) asdu.GetElement(0);
                            _qoi = io.QCC;
                        }
                        else
                        {
                            _interrogation_fail = true;
                        }
                    }
                    else if (asdu.Cot == CauseOfTransmission.ACTIVATION_TERMINATION) // counter interrogation command TERM
                    {
                        if (!asdu.IsNegative)
                        {
                            _qoi = QualifierOfInterrogation.UNDEFINED;
                            _interrogation_success = true;
                        }
                        else
                        {
                            _interrogation_fail = true;
                        }
                    }

                    break;
                }
                // A negative read reply marks both the read and any running interrogation as
                // failed.
                case TypeID.C_RD_NA_1: // (102) read command
                {
                    if (asdu.Cot == CauseOfTransmission.REQUEST)
                    {
                        _requested_success = !asdu.IsNegative;
                        _interrogation_fail = asdu.IsNegative;
                        _param_read_fail = asdu.IsNegative;
                    }

                    break;
                }
                // Only a confirmation whose time equals the one sent completes WriteTime.
                case TypeID.C_CS_NA_1: // (103) clock sync command
                {
                    if (asdu.Cot == CauseOfTransmission.ACTIVATION_CON)
                    {
                        ClockSynchronizationCommand io = (ClockSynchronizationCommand) asdu.GetElement(0);
                        if (io.NewTime.Equals(_date_time))
                        {
                            _time_writed = true;
                        }
                    }

                    break;
                }
                // The setpoint and command confirmations share one rule: ignored unless a command
                // of this type is pending, any negative answer fails the write, and a positive
                // answer completes it only when its object address matches.
                case TypeID.C_SE_NC_1: // setpoint value (float)
                {
                    if (_last_param != null && _last_param.Type == TypeID.C_SE_NC_1)
                    {
                        if (asdu.IsNegative)
                        {
                            _param_write_fail = asdu.IsNegative;
                        }
                        else
                        {
                            SetpointCommandFloat io = (SetpointCommandFloat) asdu.GetElement(0);
                            if (io.ObjectAddress == _last_param.ObjectAddress)
                            {
                                _param_writed = true;
                                _last_param = null;
                            }
                        }
                    }

                    break;
                }
                case TypeID.C_SE_NB_1: // setpoint value (16bit)
                {
                    if (_last_param != null && _last_param.Type == TypeID.C_SE_NB_1)
                    {
                        if (asdu.IsNegative)
                        {
                            _param_write_fail = asdu.IsNegative;
                        }
                        else
                        {
                            SetpointCommand io = (SetpointCommand) asdu.GetElement(0);
                            if (io.ObjectAddress == _last_param.ObjectAddress)
                            {
                                _param_writed = true;
                                _last_param = null;
                            }
                        }
                    }

                    break;
                }
                case TypeID.C_BO_NA_1: // bit sequence (32bit)
                {
                    if (_last_param != null && _last_param.Type == TypeID.C_BO_NA_1)
                    {
                        if (asdu.IsNegative)
                        {
                            _param_write_fail = asdu.IsNegative;
                        }
                        else
                        {
                            Bitstring32Command io = (Bitstring32Command) asdu.GetElement(0);
                            if (io.ObjectAddress == _last_param.ObjectAddress)
                            {
                                _param_writed = true;
                                _last_param = null;
                            }
                        }
                    }

                    break;
                }
                case TypeID.C_SC_NA_1: // single command
                {
                    if (_last_param != null && _last_param.Type == TypeID.C_SC_NA_1)
                    {
                        if (asdu.IsNegative)
                        {
                            _param_write_fail = asdu.IsNegative;
                        }
                        else
                        {
                            SingleCommand io = (SingleCommand) asdu.GetElement(0);
                            if (io.ObjectAddress == _last_param.ObjectAddress)
                            {
                                _param_writed = true;
                                _last_param = null;
                            }
                        }
                    }

                    break;
                }
                // End of initialization is accepted and changes no state.
                case TypeID.M_EI_NA_1: // (70) end of initialization
                    break;

                // Type IDs without a case are reported back to the library as not handled.
                default:
                    return false;
            }

            return true;
        }
        #endregion



        /// <summary>
        /// Appends each sent frame to _debug as a hex string after an arrow marker; received frames
        /// use the reverse arrow.
        /// </summary>
        private bool rawSentMessageHandler(object parameter, byte[] message, int messageSize)
        {
            string msgStr = BitConverter.ToString(message, 0, messageSize);
            _debug += "\r\n ->";
            _debug += msgStr;
            return true;
        }
        private bool rawMessageHandler(object parameter, byte[] message, int messageSize)
        {
            string msgStr = BitConverter.ToString(message, 0, messageSize);
            _debug += "\r\n <-";
            _debug += msgStr;
            return true;
        }

        /// <summary>
        /// Both transports pass their ASDUs to the same handler; the serial slave address is not
        /// used.
        /// </summary>
        private bool asduReceivedIec101Handler(object parameter, int slaveAddress, ASDU asdu)
        {
            return OnASDUHandler(parameter, asdu);
        }
        private bool asduReceivedIec104Handler(object parameter, ASDU asdu)
        {
            return OnASDUHandler(parameter, asdu);
        }
        #endregion

        private static void linkLayerStateChanged(object parameter, int address, LinkLayerState newState)
        {
        }

        /// <summary>
        /// Picks the master by _type without any connection check, unlike IsConnected, which also
        /// stores it in _currentMaster.
        /// </summary>
        private Master GetCurrentMaster()
        {
            switch (_type)
            {
                case ConnectionType.Iec101: return _conIec101;
                case ConnectionType.Iec104: return _conIec104;
                default: return null;
            }
        }

        /// <summary>
        /// Progress callback for WriteFile: num is the file number and progress is the count of
        /// bytes sent so far.
        /// </summary>
        public delegate void TFileSendProgressDelegate(int num, int progress);
    }
}
