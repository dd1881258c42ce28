using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class FileOperations : OperationsBase
    {
        private bool _isOperationSendFile;
        private IProperty _confDataProperty;
        private OperationStateChangedArgs _callbackContext;
        private const int FileNumberBytesLength = 2;
        private readonly int _fileNumberBytesWithResCodeLength = FileNumberBytesLength + 1;
        private int _fileNumber;


        /// <summary>
        /// Wraps one file transfer on a device. The file number is fixed for the life of the
        /// object, so each transfer to a different file needs a new instance.
        /// </summary>
        public FileOperations(BaseValneviaDrvChannel channel, int operationId, IObject device, int fileNumber, Action<OperationStateChangedArgs> callback) : 
            base (channel, operationId, device, callback)
        {
            _fileNumber = fileNumber;
            // Both subscriptions are on device properties and live as long as this object is
            // attached. The handler decides per property ID what to do.
            _device.PropertyByID((int)OpcPropertyId.FilePointerPropertyId).Changed += FileOperations_Changed;
            _device.PropertyByID((int)OpcPropertyId.ConfigDataPropertyId).Changed += FileOperations_Changed;
        }

        /// <summary>
        /// Blocking form of SendFileAsync. It returns true only if a reply arrives before the
        /// timeout or cancel and OnResultSendFile marks it Completed. A timeout or cancel leaves
        /// _callbackContext null or InWork, so the result is false.
        /// </summary>
        public bool SendFile(byte[] fileContent, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            SendFileAsync(fileContent);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return _callbackContext != null && _callbackContext.State == OperationState.Completed;
        }

        public void SendFileAsync(byte[] fileContent)
        {
            _isOperationSendFile = true;
            byte[] bytes = new byte[fileContent.Length + FileNumberBytesLength];
            // The first two bytes carry the file number, low byte first. For example, file 250
            // becomes 0xFA, 0x00 and file 300 becomes 0x2C, 0x01. Only the low 16 bits of the
            // number are kept.
            bytes[0] = (byte)(_fileNumber & 0xff);
            bytes[1] = (byte)((_fileNumber >> 8) & 0xff);
            // The file body starts at offset 2, right after the number bytes. An empty body sends
            // just the two-byte header.
            fileContent.CopyTo(bytes, 2);
            _confDataProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.ConfigDataPropertyId, bytes);
            _channel.SetProperties(_confDataProperty);
        }

        /// <summary>
        /// Blocking form of ReceiveFileAsync. It returns null when no reply arrives in time or the
        /// reply is too short to hold data.
        /// </summary>
        public byte[] ReceiveFile(AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            ReceiveFileAsync();
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return (byte[])_callbackContext?.ResultData;
        }

        public void ReceiveFileAsync()
        {
            _isOperationSendFile = false;
            // A receive request is the two-byte file number alone, with no body. The reply then
            // comes back on the same config data property.
            byte[] bytes = new byte[2];
            bytes[0] = (byte)(_fileNumber & 0xff);
            bytes[1] = (byte)((_fileNumber >> 8) & 0xff);
            _confDataProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.ConfigDataPropertyId, bytes);
            _channel.SetProperties(_confDataProperty);
        }

        /// <summary>
        /// One handler serves two properties. File pointer changes report progress, and a config
        /// data change ends the operation. _isOperationSendFile decides whether the reply is read
        /// as a send status or as received content.
        /// </summary>
        private void FileOperations_Changed(object sender, PropertyChangedArg e)
        {
            if (e.Property.Definition.ID == (int)OpcPropertyId.FilePointerPropertyId)
            {
                uint fileLength = (uint)_device.PropertyByID((int)OpcPropertyId.FileLengthPropertyId).Value;
                uint filePointer = (uint)e.NewValue;

                // Progress is (length - pointer) / length. For example, length 1000 and pointer
                // 250 gives 0.75. A zero length gives a non-finite value, since the division is
                // done in double.
                _callbackContext = new OperationStateChangedArgs(_operationId, OperationState.InWork, (double)(fileLength - filePointer) / fileLength);
                Callback?.Invoke(_callbackContext);
            }

            if (e.Property.Definition.ID == (int)OpcPropertyId.ConfigDataPropertyId)
            {
                _callbackContext = new OperationStateChangedArgs(_operationId, OperationState.InWork);
                if (_isOperationSendFile)
                {
                    OnResultSendFile((byte[])e.NewValue, _callbackContext);
                }
                else
                {
                    OnResultReceiveFile((byte[])e.NewValue, _callbackContext);
                }
                // The waiting thread is released before the user callback runs. The callback is
                // copied first so it can still be invoked after Cleanup.
                RaiseCallbackEvent();
                var callback = Callback;
                Cleanup();
                callback?.Invoke(_callbackContext);
            }
        }

        /// <summary>
        /// Reply layout is two file number bytes, then the payload. Exactly three bytes means only
        /// a result code came back, and that counts as an error with that code as ResultData.
        /// Anything longer is file content. Anything shorter is an error with no data.
        /// </summary>
        private void OnResultReceiveFile(byte[] receivedData, OperationStateChangedArgs operationStateChangedArgs)
        {
            if (receivedData.Length == _fileNumberBytesWithResCodeLength) // помимо 2 байт номера файла получили байт результата
            {
                operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                operationStateChangedArgs.State = OperationState.Error;
            }
            else if (receivedData.Length > _fileNumberBytesWithResCodeLength)
            {
                operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                operationStateChangedArgs.State = OperationState.Completed;
            }
            else
            {
                operationStateChangedArgs.State = OperationState.Error;
            }
        }

        /// <summary>
        /// A send reply must be exactly three bytes: the file number plus one status byte. Status 0
        /// means Completed and any other status means Error. In both cases ResultData is the
        /// one-byte status. A reply of any other length is an error with no data.
        /// </summary>
        private void OnResultSendFile(byte[] receivedData, OperationStateChangedArgs operationStateChangedArgs)
        {
            const int receivedDataLengthIfOnlyStatus = 3;
            if (receivedData.Length == receivedDataLengthIfOnlyStatus)
            {
                if (receivedData[FileNumberBytesLength] == 0)
                {
                    operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                    operationStateChangedArgs.State = OperationState.Completed;
                }
                else
                {
                    operationStateChangedArgs.ResultData = receivedData.Skip(FileNumberBytesLength).ToArray();
                    operationStateChangedArgs.State = OperationState.Error;
                }
            }
            else
            {
                operationStateChangedArgs.State = OperationState.Error;
            }
        }

        /// <summary>
        /// Cancel writes a config data value of two zero bytes, with no file number and no body.
        /// </summary>
        public override void Cancel()
        {
            byte[] bytes = new byte[FileNumberBytesLength];
            IProperty confDataProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.ConfigDataPropertyId, bytes);
            _channel.SetProperties(confDataProperty);
            Cleanup();
        }

        private void Cleanup()
        {
            _confDataProperty.Changed -= FileOperations_Changed;
        }
    }
}
using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class GeneralRequestOperations : OperationsBase
    {
        Dictionary<uint, IObject> _parameters;
        private Action<ParameterChanged> generalRequestCallback;

        public GeneralRequestOperations(BaseValneviaDrvChannel channel, int operationId, IObject device, Dictionary <uint, IObject> parameters, Action<OperationStateChangedArgs> callback) : 
            base(channel, operationId, device, callback)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Parameter subscriptions are made before the group and interval are written, so the first
        /// polled values are not lost. Completed is reported right after the request is sent, not
        /// after any data arrives.
        /// </summary>
        public void InitGeneralRequest(int groupNumber, int reqestInterval, Action<ParameterChanged> callback)
        {
            SubscribeAllParameters(callback);
            IProperty propertyGroup = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.GroupRequestPropertyId, groupNumber);
            IProperty propertyInterval = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.RequestIntervalPropertyId, reqestInterval);
            _channel.SetProperties(propertyGroup, propertyInterval);
            Callback?.Invoke(new OperationStateChangedArgs(_operationId, OperationState.Completed));
        }

        /// <summary>
        /// Polling is stopped by writing an interval of 0, after the value handlers are detached.
        /// </summary>
        public void StopGeneralRequest()
        {
            UnsubscribeAllParameters();
            int requestInterval = 0;
            IProperty propertyInterval = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.RequestIntervalPropertyId, requestInterval);
            _channel.SetProperties(propertyInterval);
            Callback?.Invoke(new OperationStateChangedArgs(_operationId, OperationState.Completed));
        }

        public override void Cancel()
        {

        }

        private void SubscribeAllParameters(Action<ParameterChanged> callback)
        {
            generalRequestCallback = callback;
            foreach (IObject parameter in _parameters.Values)
            {
                IProperty parameterCurrentValue = _channel.GetPropertyByName(parameter, OpcPropertyName.CurrentValuePropertyName);
                if (parameterCurrentValue != null)
                    parameterCurrentValue.Changed += GeneralRequest_ParameterChanged;

            }
        }

        private void UnsubscribeAllParameters()
        {
            foreach (IObject parameter in _parameters.Values)
            {
                IProperty parameterCurrentValue = _channel.GetPropertyByName(parameter, OpcPropertyName.CurrentValuePropertyName);
                if (parameterCurrentValue != null)
                    parameterCurrentValue.Changed -= GeneralRequest_ParameterChanged;
            }
            generalRequestCallback = null;
        }

        private void GeneralRequest_ParameterChanged(object sender, PropertyChangedArg e)
        {
            generalRequestCallback?.Invoke(PropertyChangedArgToParameterChanged(e));
        }

        /// <summary>
        /// A parameter is identified by the address property of the object that owns the changed
        /// value. Values are passed on unchanged.
        /// </summary>
        private ParameterChanged PropertyChangedArgToParameterChanged(PropertyChangedArg e)
        {
            uint address = Convert.ToUInt32(e.Property.Owner.PropertyByID((int)OpcPropertyId.AddressPropertyId).Value);
            object newValue = e.NewValue;
            ParameterChanged parameterChanged = new ParameterChanged(address, newValue);
            return parameterChanged;
        }
    }
}
using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class OpenIecConnectionOperation : OperationsBase
    {
        /// <summary>
        /// The quality property is first set to 255 as a marker. Change events still carrying 255
        /// are ignored, so only the value the driver writes back afterwards is read as the
        /// connection result.
        /// </summary>
        private const int qualityConnectionValueForTest = 255;
        private IProperty _qualityConnectionProperty;
        private IProperty _connectionFaultProperty;

        private string _host;

        private IEnumerator<int> _enumeratorPorts;
        private int _currentPort;
        private int _totalCountPorts;
        private int _currentPositionPorts;

        public bool IsConnected
        {
            get { return !Convert.ToBoolean(_connectionFaultProperty.Value); }
        }

        /// <summary>
        /// The first port is taken at once. The list is enumerated twice, once here and once by
        /// Count(). An empty list leaves Current at its default, so port 0 is tried.
        /// </summary>
        public OpenIecConnectionOperation(BaseValneviaDrvChannel channel, int operationId, IObject device, string host, IEnumerable<int> ports, Action<OperationStateChangedArgs> callback) : 
            base (channel, operationId, device, callback)
        {
            _host = host;
            _enumeratorPorts = ports.GetEnumerator();
            _enumeratorPorts.MoveNext();
            _currentPort = _enumeratorPorts.Current;
            _connectionFaultProperty = _device.PropertyByID((int)OpcPropertyId.ConnectionFaultPropertyId);
            _currentPositionPorts = 0;
            _totalCountPorts = ports.Count();
        }

        /// <summary>
        /// Blocking open. It returns the port that connected, or -1 when every port failed or
        /// Cancel ran. After a timeout it returns whatever port was being tried at that moment.
        /// </summary>
        public int TryOpen(AutoResetEvent cancel, int timeout)
        {
            TryOpen();
            WaitCallback(cancel, timeout);
            return _currentPort;
        }

        /// <summary>
        /// Host, port, channel activity on the parent object and the quality marker are sent
        /// together in one SetProperties call. The handler is attached before sending, so a fast
        /// reply is not missed.
        /// </summary>
        public void TryOpen()
        {
            IProperty hostProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.HostPropertyId, _host);
            IProperty activateProperty = _channel.SetPropertyToObject(_device.Parent, (int)OpcPropertyId.ActivityPropertyId, 1);
            IProperty portProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.PortPropertyId, _currentPort);

            _qualityConnectionProperty = _channel.SetPropertyToObject(_device, (int)OpcPropertyId.QualityConnectionPropertyId, qualityConnectionValueForTest);
            _qualityConnectionProperty.Changed += QualityConnectionProperty_Changed;
            _channel.SetProperties(hostProperty, portProperty, activateProperty, _qualityConnectionProperty);
        }

        public void CloseChannel()
        {
            IProperty activateProperty = _channel.SetPropertyToObject(_device.Parent, (int)OpcPropertyId.ActivityPropertyId, 0);
            _channel.SetProperties(activateProperty);
        }

        /// <summary>
        /// Each real quality change either completes the operation or moves on to the next port.
        /// The user callback is still invoked for every attempt, with progress and the current
        /// port.
        /// </summary>
        private void QualityConnectionProperty_Changed(object sender, PropertyChangedArg e)
        {
            // The callback is captured before Cleanup clears it, so the final Completed or Error
            // notice still reaches the caller.
            var callback = Callback;
            OperationStateChangedArgs callbackContext = new OperationStateChangedArgs(_operationId, OperationState.InWork);
            if (Convert.ToInt32(e.NewValue) == qualityConnectionValueForTest)
            {
                return;
            }
            // The handler is detached before TryOpen attaches it again for the next port. This
            // keeps exactly one subscription per attempt.
            _qualityConnectionProperty.Changed -= QualityConnectionProperty_Changed;
            if (IsConnected)
            {
                callbackContext.State = OperationState.Completed;
                Cleanup();
                RaiseCallbackEvent();
            }
            else
            {
                // On failure the next port is tried. Only when the list is exhausted does the
                // result become -1 with Error.
                if (_enumeratorPorts.MoveNext())
                {
                    _currentPositionPorts++;
                    _currentPort = _enumeratorPorts.Current;
                    TryOpen();
                }
                else
                {
                    _currentPort = -1;
                    callbackContext.State = OperationState.Error;
                    Cleanup();
                    RaiseCallbackEvent();
                }     
            }
            // Progress is the number of ports passed over the total. For example, the second of
            // four ports gives 1/4 = 0.25.
            callbackContext.Progress = (double)_currentPositionPorts / _totalCountPorts;
            callbackContext.ResultData = _currentPort;
            callback?.Invoke(callbackContext);
        }

        public override void Cancel()
        {
            _currentPort = -1;
            Cleanup();
            CloseChannel();
        }

        private void Cleanup()
        {
            Callback = null;
            if (_qualityConnectionProperty != null)
            {
                _qualityConnectionProperty.Changed -= QualityConnectionProperty_Changed;
            }
        }
    }
}
using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    /// <summary>
    /// Shared base for device operations. It keeps a callback guarded by a lock and one wait event
    /// that lets blocking methods sleep until a handler signals the result.
    /// </summary>
    internal abstract class OperationsBase
    {
        protected BaseValneviaDrvChannel _channel;
        protected IObject _device;
        protected int _operationId;
        private AutoResetEvent _callbackEvent;
        private readonly object _guard = new object();

        public OperationsBase(BaseValneviaDrvChannel channel, int operationId, IObject device, Action<OperationStateChangedArgs> callback)
        {
            _callback = callback;
            _channel = channel;
            _device = device;
            _operationId = operationId;
        }

        /// <summary>
        /// The wait ends on a result signal, on cancel if one is given, or on timeout, and the
        /// outcome is not reported. Callers judge success from the state the handlers left behind.
        /// The event is disposed and nulled afterwards, so a late RaiseCallbackEvent does nothing.
        /// </summary>
        protected void WaitCallback(AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            using (_callbackEvent = new AutoResetEvent(false))
            {
                var waitEvents = new List<AutoResetEvent>();
                waitEvents.Add(_callbackEvent);
                if (cancel != null)
                {
                    waitEvents.Add(cancel);
                }
                WaitHandle.WaitAny(waitEvents.ToArray(), millisecondsTimeoutWaitResult);
            }
            _callbackEvent = null;
        }

        /// <summary>
        /// Does nothing when no blocking wait is active, as in the async-only calls.
        /// </summary>
        protected void RaiseCallbackEvent()
        {
            if (_callbackEvent != null)
            {
                _callbackEvent.Set();
            }
        }

        protected Action<OperationStateChangedArgs> Callback
        {
            get
            {
                lock (_guard)
                {
                    return _callback;
                }
            }
            set
            {
                lock (_guard)
                {
                    if (_callback != value)
                    {
                        _callback = value;
                    }
                }
            }
        }
        /// <summary>
        /// Always read and written through Callback, so the lock covers each access.
        /// </summary>
        private Action<OperationStateChangedArgs> _callback;

        public abstract void Cancel();
    }
}
using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class ParametersOperations : OperationsBase
    {
        private IProperty _statusProperty;
        private IProperty _readValueProperty;
        private OperationStateChangedArgs operationState;

        public ParametersOperations(BaseValneviaDrvChannel channel, int operationId, IObject device, Action<OperationStateChangedArgs> callback) : 
            base (channel, operationId, device, callback)
        {
            operationState = new OperationStateChangedArgs(operationId, OperationState.InWork);
        }

        public override void Cancel()
        {
            Cleanup();
        }

        /// <summary>
        /// Blocking read. A timeout or cancel leaves ResultData unset, so the result is null.
        /// </summary>
        public object ReadParameter(IObject parameter, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            ReadParameterAsync(parameter);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);

            return operationState.ResultData;
        }

        public void ReadParameterAsync(IObject parameter)
        {
            // The value handler is attached before the read request is sent, so the answer cannot
            // arrive unseen.
            _readValueProperty = _channel.GetPropertyByName(parameter, OpcPropertyName.CurrentValuePropertyName);
            _readValueProperty.Changed += ReadValueProperty_Changed;
            IProperty requestProperty = _channel.SetPropertyToObject(parameter, (int)OpcPropertyId.ReqestParameterPropertyId, 1);
            _channel.SetProperties(requestProperty);
        }

        public bool WriteParameter(IObject parameter, object value, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            WriteParameterAsync(parameter, value);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);

            return operationState.State == OperationState.Completed;
        }

        public void WriteParameterAsync(IObject parameter, object value)
        {
            IProperty valueProperty = _channel.GetPropertyByName(parameter, OpcPropertyName.ValuePropertyName);
            _channel.SetPropertyToObject(parameter, valueProperty.Definition.ID, value);
            IProperty sendRequestProperty = _channel.SetPropertyToObject(parameter, 85, 1);
            _statusProperty = parameter.PropertyByID((int)OpcPropertyId.ParameterWriteStatusPropertyId);
            _statusProperty.Changed += StatusProperty_Changed;
            _channel.SetProperties(valueProperty, sendRequestProperty);
        }

        /// <summary>
        /// Only a status change from 6 to 7 counts as success. A new value of 6 is an intermediate
        /// step that leaves the operation waiting. Any other change ends it with Error.
        /// </summary>
        private void StatusProperty_Changed(object sender, PropertyChangedArg e)
        {
            var callback = Callback;
            if (Convert.ToInt32(e.OldValue) == 6 && Convert.ToInt32(e.NewValue) == 7)
            {
                operationState.State = OperationState.Completed;
                RaiseCallbackEvent();
                Cleanup();
            }
            else if (Convert.ToInt32(e.NewValue) == 6)
            {
                operationState.State = OperationState.InWork;
                return;
            }
            else
            {
                operationState.State = OperationState.Error;
                RaiseCallbackEvent();
                Cleanup();
            }
            if (callback != null)
            {
                callback(operationState);
            }
        }

        /// <summary>
        /// The first value change completes the read, and the handler detaches itself at once so
        /// later updates are ignored.
        /// </summary>
        private void ReadValueProperty_Changed(object sender, PropertyChangedArg e)
        {
            e.Property.Changed -= ReadValueProperty_Changed;
            operationState.State = OperationState.Completed;
            operationState.ResultData = e.NewValue;
            Callback?.Invoke(operationState);

            Cleanup();
            RaiseCallbackEvent();
        }

        private void Cleanup()
        {
            Callback = null;
            if (_statusProperty != null)
            {
                _statusProperty.Changed -= StatusProperty_Changed;
            }
            if (_readValueProperty != null)
            {
                _readValueProperty.Changed -= ReadValueProperty_Changed;
            }
        }
    }
}
using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class SystemCommandsOperations : OperationsBase
    {
        
        public SystemCommandsOperations(BaseValneviaDrvChannel channel, int operationId, IObject device, Action<OperationStateChangedArgs> callback) : 
            base (channel, operationId, device, callback)
        {
            
        }

        public override void Cancel()
        {

        }

        /// <summary>
        /// Sends the command text through file 250, then polls file 251 about once a second until
        /// it holds more than one byte or the time budget runs out. Time spent on each step is
        /// taken off the budget. For example, 10000 ms with 1200 ms spent sending leaves 8800 ms
        /// for polling.
        /// </summary>
        public string ExecuteSystemCommand(string command, int waitResultTimeout)
        {
            long longWaitResultTimeout = waitResultTimeout;
            string sc = command;
            byte[] systemCommand = Encoding.ASCII.GetBytes(sc);
            // Расчет времени выполнения команды
            Stopwatch sw = new Stopwatch();
            sw.Start();
            // A one-off FileOperations object with no callback is used, so only the blocking
            // return value matters.
            bool res = new FileOperations(_channel, _operationId, _device, (int)FileNumbers.SystemCommandFileNumber, null)
                .SendFile(systemCommand, null, (int)longWaitResultTimeout);

            if (!res)
            {
                sw.Stop();
                throw new IOException("Ошибка при передаче команды на устройство");
            }
                
            longWaitResultTimeout -= sw.ElapsedMilliseconds;

            byte[] fileContent = null;
            // A result of one byte or less is treated as not ready yet, and polling goes on.
            while ((fileContent == null || fileContent.Length <= 1) && longWaitResultTimeout > 0)
            {
                sw.Restart();
                Thread.Sleep(1000);

                fileContent = new FileOperations(_channel, _operationId, _device, (int)FileNumbers.SystemCommandResultFileNumber, null)
                    .ReceiveFile(null, (int)longWaitResultTimeout);

                longWaitResultTimeout -= sw.ElapsedMilliseconds;
            }
            sw.Stop();

            // Анализ результата
            if (longWaitResultTimeout < 0)
            {
                throw new TimeoutException("Время ожидания результата истекло");
            }

            if (fileContent == null || fileContent.Length <= 1)
            {
                throw new IOException("Ошибка при получении результата команды");
            }

            // The result is ASCII text. Any literal backslash-n sequences in the text are replaced
            // by the backslash-r-backslash-n sequence.
            return Encoding.ASCII.GetString(fileContent).Replace(@"\n", @"\r\n");
        }

        /// <summary>
        /// Sends the command only. The result is whether the device accepted the command file, not
        /// the output of the command.
        /// </summary>
        public bool ExecuteSystemCommandSilent(string command, int waitResultTimeout)
        {
            string sc = command;
            byte[] systemCommand = Encoding.ASCII.GetBytes(sc);
            bool res = new FileOperations(_channel, _operationId, _device, (int)FileNumbers.SystemCommandFileNumber, null)
                    .SendFile(systemCommand, null, waitResultTimeout);

            return res;

        }

    }
}
using OPCBase;
using Melnoro.Channel.Direct.IEC.Consts;
using System;
using System.Linq;
using System.Threading;
using NLog;

namespace Melnoro.Channel.Direct.IEC.Operations
{
    internal class TUCommandsOperations : OperationsBase
    {
        private uint _addressTU;
        private IObject _tuObject;
        private IObject _tuParamsGroup;
        private IProperty _statusTuProperty;
        private OperationStateChangedArgs _opState;
        private readonly Logger _logger;
        private const int tuParamsGroupObjectUserID = (int)OpcPropertyId.TuParamsGroupObjectUserID;

        public TUCommandsOperations(BaseValneviaDrvChannel channel, IObject device, IObject tuObject, uint addressTU, int operationId, Action<OperationStateChangedArgs> tuCallback) : 
            base(channel, operationId, device, tuCallback)
        {
            _logger = LogManager.GetCurrentClassLogger();
            // The group is looked up once by its user ID. It is null if the device has no such
            // child.
            _tuParamsGroup = _device.Children.FirstOrDefault(o => o.Definition.UserID == tuParamsGroupObjectUserID);

            _addressTU = addressTU;
            _tuObject = tuObject;
            _opState = new OperationStateChangedArgs(_operationId, OperationState.InWork);
        }

        public bool SendTUCommand(int state, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            SendTUCommandAsync(state);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return _opState.State == OperationState.Completed;
        }

        public bool SendSelectTUCommand(int state, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            SendSelectTUCommandAsync(state);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return _opState.State == OperationState.Completed;
        }

        public bool SendAcceptTUCommand(int state, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            SendAcceptTUCommandAsync(state);
            WaitCallback(cancel, millisecondsTimeoutWaitResult);
            return _opState.State == OperationState.Completed;
        }

        /// <summary>
        /// Select and execute mode is switched off before a direct command. Here the status handler
        /// is attached after the send, unlike select and execute.
        /// </summary>
        public void SendTUCommandAsync(int state)
        {
            _logger.Trace($"Отправка команды ТУ. Адрес:{_addressTU}, состояние:{state}");
            SetSendCommandProc(false, _tuObject);
            IProperty valueProperty = _channel.SetPropertyToObject(_tuObject, 1679, state);
            _statusTuProperty = _tuObject.PropertyByID((int)OpcPropertyId.ParameterWriteStatusPropertyId);
            _channel.SetProperties(valueProperty);
            _statusTuProperty.Changed += OnTuCommandSended;
        }

        public void SendSelectTUCommandAsync(int state)
        {
            SetSendCommandProc(true, _tuObject);
            IProperty valueProperty = _channel.SetPropertyToObject(_tuObject, 1679, state);
            _statusTuProperty = _tuObject.PropertyByID((int)OpcPropertyId.ParameterWriteStatusPropertyId);
            _statusTuProperty.Changed += OnSelectTuCommandSended;
            _channel.SetProperties(valueProperty);
        }

        public void SendAcceptTUCommandAsync(int state)
        {
            IProperty valueProperty = _channel.SetPropertyToObject(_tuObject, (int)OpcPropertyId.AcceptCommandTUPropertyID, state);
            _statusTuProperty = _tuObject.PropertyByID((int)OpcPropertyId.ParameterWriteStatusPropertyId);
            _statusTuProperty.Changed += OnAcceptTuCommandSended;
            _channel.SetProperties(valueProperty);
        }

        /// <summary>
        /// For a direct command, a new value of 10 ends it with Completed. A change from 6 to 7, or
        /// a new value of 6, keeps it in work. Any other value ends it with Error. The user
        /// callback sees every step.
        /// </summary>
        private void OnTuCommandSended(object sender, PropertyChangedArg e)
        {
            var callback = Callback;
            if (Convert.ToInt32(e.NewValue) == 10)
            {
                _logger.Trace($"Положительное завершение активации {_addressTU}");
                _opState.State = OperationState.Completed;
                Callback = null;
                e.Property.Changed -= OnTuCommandSended;
                RaiseCallbackEvent();
            }
            else if (Convert.ToInt32(e.OldValue) == 6 && Convert.ToInt32(e.NewValue) == 7)
            {
                _logger.Trace($"Положительное подтверждение активации {_addressTU}");
                _opState.State = OperationState.InWork;
            }
            else if (Convert.ToInt32(e.NewValue) == 6)
            {
                _logger.Trace($"Активация {_addressTU}");
                _opState.State = OperationState.InWork;
            }
            else
            {
                _logger.Trace($"Ошибка команды ТУ: {_addressTU}");
                _opState.State = OperationState.Error;
                Callback = null;
                e.Property.Changed -= OnTuCommandSended;
                RaiseCallbackEvent();
            }
            if (callback != null)
            {
                callback(_opState);
            }
        }

        /// <summary>
        /// For select, a change from 6 to 7 already means success, with no wait for 10.
        /// </summary>
        private void OnSelectTuCommandSended(object sender, PropertyChangedArg e)
        {
            var callback = Callback;
            if (Convert.ToInt32(e.OldValue) == 6 && Convert.ToInt32(e.NewValue) == 7)
            {
                _logger.Trace($"Положительное подтверждение активации выбора {_addressTU}");
                _opState.State = OperationState.Completed;
                Callback = null;
                e.Property.Changed -= OnSelectTuCommandSended;
                RaiseCallbackEvent();
            }
            else if (Convert.ToInt32(e.NewValue) == 6)
            {
                _logger.Trace($"Активация {_addressTU}");
                _opState.State = OperationState.InWork;
            }
            else
            {
                _logger.Trace($"Ошибка команды ТУ: {_addressTU}");
                _opState.State = OperationState.Error;
                Callback = null;
                e.Property.Changed -= OnSelectTuCommandSended;
                RaiseCallbackEvent();
            }
            if (callback != null)
            {
                callback(_opState);
            }
        }

        /// <summary>
        /// For execute, success on 10 returns early, so the user callback is not invoked for
        /// completion. It is invoked for intermediate steps and for errors.
        /// </summary>
        private void OnAcceptTuCommandSended(object sender, PropertyChangedArg e)
        {
            var callback = Callback;
            if (Convert.ToInt32(e.NewValue) == 10)
            {
                _logger.Trace($"Положительное завершение активации исполнения{_addressTU}");
                _opState.State = OperationState.Completed;
                Callback = null;
                e.Property.Changed -= OnAcceptTuCommandSended;
                RaiseCallbackEvent();
                return;
            }
            else if (Convert.ToInt32(e.OldValue) == 6 && Convert.ToInt32(e.NewValue) == 7)
            {
                _logger.Trace($"Положительное подтверждение активации исполнения {_addressTU}");
                _opState.State = OperationState.InWork;
            }
            else if (Convert.ToInt32(e.NewValue) == 6)
            {
                _logger.Trace($"Активация исполнения {_addressTU}");
                _opState.State = OperationState.InWork;
            }
            else
            {
                _logger.Trace($"Ошибка команды ТУ: {_addressTU}");
                _opState.State = OperationState.Error;
                Callback = null;
                e.Property.Changed -= OnAcceptTuCommandSended;
                RaiseCallbackEvent();
            }
            if (callback != null)
            {
                callback(_opState);
            }
        }

        /// <summary>
        /// The same flag is written both to the control parameters group and to the control object,
        /// in one call.
        /// </summary>
        private void SetSendCommandProc(bool selectAcceptEn, IObject tuObj)
        {
            IProperty selAcceptPropSet = _channel.SetPropertyToObject(_tuParamsGroup, 1860, selectAcceptEn);
            IProperty selAcceptPropTU = _channel.SetPropertyToObject(tuObj, 1681, selectAcceptEn);
            _channel.SetProperties(selAcceptPropSet, selAcceptPropTU);
        }

        /// <summary>
        /// Detaches all three status handlers, since the property may carry whichever one the last
        /// call used.
        /// </summary>
        public override void Cancel()
        {
            if (_statusTuProperty != null)
            {
                _statusTuProperty.Changed -= OnTuCommandSended;
                _statusTuProperty.Changed -= OnSelectTuCommandSended;
                _statusTuProperty.Changed -= OnAcceptTuCommandSended;
            }
        }
    }
}
namespace Melnoro.Channel.Direct.IEC.Consts
{
    internal class AddressOffsets
    {
        public const int TuAddressOffset = 10_000;

        public const int Offset = 400;
    }
}
namespace Melnoro.Channel.Direct.IEC.Consts
{
    internal class OpcPropertyName
    {
        public const string CurrentValuePropertyName = "Значение_текущее";

        public const string ValuePropertyName = "Значение";
    }
}
namespace Melnoro.Channel.Direct.IEC.Consts
{
    /// <summary>
    /// Файлы используемые в системных целях
    /// </summary>
    internal enum FileNumbers
    {
        /// <summary>
        /// Файл системной команды
        /// </summary>
        SystemCommandFileNumber = 250,

        /// <summary>
        /// Файл результата системной команды
        /// </summary>
        SystemCommandResultFileNumber = 251
    }
}

namespace Melnoro.Channel.Direct.IEC.Consts
{
    internal enum OpcPropertyId
    {
        QualityConnectionPropertyId = 0x19a,
        ConnectionFaultPropertyId = 0x193,
        ReqestParameterPropertyId = 0x5e,
        AcceptCommandTUPropertyID = 0x745,
        ParameterWriteStatusPropertyId = 0x693,
        HostPropertyId = 0x2e6,
        PortPropertyId = 0x2e7,
        AddressPropertyId = 0x680,
        AddressValuePropertyId = 0x78e,
        TuParamsGroupObjectUserID = 610,
        ConfigDataPropertyId = 740,
        FileLengthPropertyId = 0x2ff,
        FilePointerPropertyId = 0x300,
        GroupRequestPropertyId = 0x6a3,
        RequestIntervalPropertyId = 0x6f9,
        ActivityPropertyId = 0x41,
        ValueTypePropertyId = 0x67f
    }
}
using System.Linq;
using System.Text;
using Melnoro.Channel.Direct.IEC.Consts;
using OPCBase;
using System;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;

namespace Melnoro.Channel.Direct.IEC
{
    /// <summary>
    /// состояние операции.
    /// </summary>
    public enum OperationState
    {
        /// <summary>
        /// The operation in work
        /// </summary>
        InWork = 0,
        /// <summary>
        /// The operation canceled
        /// </summary>
        Canceled = 1,
        /// <summary>
        /// The operation completes successfully
        /// </summary>
        Completed = 2,
        /// <summary>
        /// The operation caused an error to occur.
        /// </summary>
        Error = 3
    }

    public interface IIEC
    {
        /// <summary>
        /// Открытие 104 соединения с устройствами из списка, вернёт порт подключения, если ни к одному из устройств не смогли подключиться вернет -1.
        /// </summary>
        /// <param name="host">хост</param>
        /// <param name="ports">список портов</param>
        /// <param name="addressIEC">сетевой адрес</param>
        /// <param name="cancel">событие на отмену</param>
        /// <returns>порт подключения</returns>
        int TryOpen(string host, IEnumerable<int> ports, short addressIEC, AutoResetEvent cancel, int millisecondsTimeout);

        /// <summary>
        /// Асинхронное открытие 104 соединения с устройствами из списка.
        /// При удачном подключении вернет порт подключения, при неудачном вернет -1.
        /// </summary>
        /// <param name="host">хост</param>
        /// <param name="ports">список портов</param>
        /// <param name="addressIEC">сетевой адрес</param>
        /// <param name="callback">метод, который будет вызван в случае удачного или неудачного открытия порта</param>
        void TryOpenAsync(string host, IEnumerable<int> ports, short addressIEC, Action<OperationStateChangedArgs> callback);



        /// <summary>
        /// Отключение 104 соединения.
        /// </summary>
        void CloseChannel();

        /// <summary>
        /// Дискконект канала
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Выполняет отправку файла на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи.
        /// </summary>
        /// <param name="fileNumber">номер файла для записи на устройство</param>
        /// <param name="fileContent">содержимое файла</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendFile(int fileNumber, byte[] fileContent, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки файла на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="fileNumber">номер файла для записи на устройство</param>
        /// <param name="fileContent">содержимое файла</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendFileAsync(int operationId, int fileNumber, byte[] fileContent, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет получение файла с устройства.
        /// Возвращает содержимое файла, или пустой массив в случае неудачи.
        /// </summary>
        /// <param name="fileNumber">номер файла, который необходимо получить с устройства</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>содержимое файла</returns>
        byte[] ReceiveFile(int fileNumber, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение получения файла с устройства.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="fileNumber">номер файла, который необходимо получить с устройства</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void ReceiveFileAsync(int operationId, int fileNumber, Action<OperationStateChangedArgs> callback);



        /// <summary>
        /// Выполняет отправку системной комадны и получения результата ее выполнения - блокирующая операция.
        /// </summary>
        /// <param name="command">системная комадна</param>
        /// <param name="waitResultTimeout">время ожидания результата выполнения операции</param>
        /// <returns>результат выполнения системной комадны</returns>
        string ExecuteSystemCommand(string command, int waitResultTimeout);

        /// <summary>
        /// Выполняет отправку системной комадны и не ожидает результат ее выполнения - блокирующая операция
        /// </summary>
        /// <param name="command">системная комадна</param>
        /// <param name="waitResultTimeout">время ожидания результата выполнения операции</param>
        bool ExecuteSystemCommandSilent(string command, int waitResultTimeout);



        /// <summary>
        /// Чтение параметра из драйвера.
        /// </summary>
        void InitGeneralRequest(int groupNumber, int reqestInterval, Action<ParameterChanged> callback);

        /// <summary>
        /// Остановка получения параметров в общем опросе.
        /// </summary>
        void StopGeneralRequest();

        /// <summary>
        /// Выполняет синхронный запрос значения параметра по его адресу.
        /// Возвращает значение параметра.
        /// </summary>
        /// <param name="parameterAddress">адрес параметра</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>значение параметра</returns>
        object ReadParameter(uint parameterAddress, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Выполняет асинхронный запрос значения параметра по его адресу.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="parameterAddress">адрес параметра</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void ReadParameterAsync(int operationId, uint parameterAddress, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет синхронную запись значения параметра по его адресу.
        /// </summary>
        /// <param name="address">адрес параметра</param>
        /// <param name="value">значение параметра</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>true в случае успеха, false в слуае неудачи</returns>
        bool WriteParameter(uint address, object value, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Выполняет асинхронную запись значения параметра по его адресу.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="address">адрес параметра</param>
        /// <param name="value">значение параметра</param>
        void WriteParameterAsync(int operationId, uint address, object value, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет отправку команды ТУ на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи
        /// </summary>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки команды ТУ на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет отправку команды "Выбор" ТУ на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи
        /// </summary>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адресс</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendSelectTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки команды "Выбор" ТУ на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendSelectTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback);

        /// <summary>
        /// Выполняет отправку команды "Исполнение" ТУ на устройство.
        /// Возвращает true при удачной отправке, false в случае неудачи
        /// </summary>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="cancel">событие на отмену</param>
        /// <param name="millisecondsTimeoutWaitResult">время ожидания результата выполнения операции</param>
        /// <returns>успех операции</returns>
        bool SendAcceptTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult);

        /// <summary>
        /// Асинхронное выполнение отправки команды "Исполнение" ТУ на устройство.
        /// </summary>
        /// <param name="operationId">идентификатор операции, нужен для отмены операции</param>
        /// <param name="state">состояние</param>
        /// <param name="addressTU">адрес</param>
        /// <param name="callback">метод, который будет вызван по завершению операции</param>
        void SendAcceptTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback);



        /// <summary>
        /// Выполняет отмену текущей операции
        /// </summary>
        /// <param name="operationId">идентификатор операции, задается при асинхронном вызове</param>
        void Cancel(int operationId);
    }
}
