using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Melnoro.Channel.Direct.IEC.Consts;
using Melnoro.Channel.Direct.IEC.Operations;
using OPCBase;

namespace Melnoro.Channel.Direct.IEC
{
    /// <summary>
    /// Операции с устройством МЭК 60870-5-104 через канал драйвера. Объект устройства несёт хост, порт, сетевой
    /// адрес, файлы и общий опрос; параметры - дочерние объекты со свойством адреса и текущим значением;
    /// объекты ТУ - в группе параметров ТУ устройства. Асинхронные операции запоминаются по идентификатору
    /// до завершения, чтобы их можно было отменить.
    /// </summary>
    public class DirectIEC : IIEC
    {
        private readonly BaseValneviaDrvChannel _channel;
        private readonly IObject _device;
        private readonly Dictionary<int, OperationsBase> _operations = new Dictionary<int, OperationsBase>();
        private readonly object _guard = new object();
        private OpenIecConnectionOperation _openOperation;
        private GeneralRequestOperations _generalRequest;

        public DirectIEC(BaseValneviaDrvChannel channel, IObject device)
        {
            _channel = channel;
            _device = device;
        }

        public int TryOpen(string host, IEnumerable<int> ports, short addressIEC, AutoResetEvent cancel, int millisecondsTimeout)
        {
            return Open(host, ports, addressIEC, null).TryOpen(cancel, millisecondsTimeout);
        }

        public void TryOpenAsync(string host, IEnumerable<int> ports, short addressIEC, Action<OperationStateChangedArgs> callback)
        {
            Open(host, ports, addressIEC, callback).TryOpen();
        }

        private OpenIecConnectionOperation Open(string host, IEnumerable<int> ports, short addressIEC, Action<OperationStateChangedArgs> callback)
        {
            _channel.SetProperties(_channel.SetPropertyToObject(_device, (int)OpcPropertyId.AddressPropertyId, addressIEC));
            _openOperation = new OpenIecConnectionOperation(_channel, 0, _device, host, ports, callback);
            return _openOperation;
        }

        public void CloseChannel()
        {
            _openOperation?.CloseChannel();
        }

        public void Disconnect()
        {
            StopGeneralRequest();
            lock (_guard)
            {
                foreach (OperationsBase operation in _operations.Values)
                {
                    operation.Cancel();
                }
                _operations.Clear();
            }
            CloseChannel();
        }

        public bool SendFile(int fileNumber, byte[] fileContent, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return new FileOperations(_channel, 0, _device, fileNumber, null).SendFile(fileContent, cancel, millisecondsTimeoutWaitResult);
        }

        public void SendFileAsync(int operationId, int fileNumber, byte[] fileContent, Action<OperationStateChangedArgs> callback)
        {
            var operation = new FileOperations(_channel, operationId, _device, fileNumber, Track(operationId, callback));
            Register(operationId, operation);
            operation.SendFileAsync(fileContent);
        }

        public byte[] ReceiveFile(int fileNumber, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return new FileOperations(_channel, 0, _device, fileNumber, null).ReceiveFile(cancel, millisecondsTimeoutWaitResult);
        }

        public void ReceiveFileAsync(int operationId, int fileNumber, Action<OperationStateChangedArgs> callback)
        {
            var operation = new FileOperations(_channel, operationId, _device, fileNumber, Track(operationId, callback));
            Register(operationId, operation);
            operation.ReceiveFileAsync();
        }

        public string ExecuteSystemCommand(string command, int waitResultTimeout)
        {
            return new SystemCommandsOperations(_channel, 0, _device, null).ExecuteSystemCommand(command, waitResultTimeout);
        }

        public bool ExecuteSystemCommandSilent(string command, int waitResultTimeout)
        {
            return new SystemCommandsOperations(_channel, 0, _device, null).ExecuteSystemCommandSilent(command, waitResultTimeout);
        }

        public void InitGeneralRequest(int groupNumber, int reqestInterval, Action<ParameterChanged> callback)
        {
            StopGeneralRequest();
            _generalRequest = new GeneralRequestOperations(_channel, 0, _device, Parameters(), null);
            _generalRequest.InitGeneralRequest(groupNumber, reqestInterval, callback);
        }

        public void StopGeneralRequest()
        {
            _generalRequest?.StopGeneralRequest();
            _generalRequest = null;
        }

        public object ReadParameter(uint parameterAddress, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return new ParametersOperations(_channel, 0, _device, null).ReadParameter(Parameters()[parameterAddress], cancel, millisecondsTimeoutWaitResult);
        }

        public void ReadParameterAsync(int operationId, uint parameterAddress, Action<OperationStateChangedArgs> callback)
        {
            var operation = new ParametersOperations(_channel, operationId, _device, Track(operationId, callback));
            Register(operationId, operation);
            operation.ReadParameterAsync(Parameters()[parameterAddress]);
        }

        public bool WriteParameter(uint address, object value, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return new ParametersOperations(_channel, 0, _device, null).WriteParameter(Parameters()[address], value, cancel, millisecondsTimeoutWaitResult);
        }

        public void WriteParameterAsync(int operationId, uint address, object value, Action<OperationStateChangedArgs> callback)
        {
            var operation = new ParametersOperations(_channel, operationId, _device, Track(operationId, callback));
            Register(operationId, operation);
            operation.WriteParameterAsync(Parameters()[address], value);
        }

        public bool SendTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return TuOperation(0, addressTU, null).SendTUCommand(state, cancel, millisecondsTimeoutWaitResult);
        }

        public void SendTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback)
        {
            TuOperation(operationId, addressTU, callback).SendTUCommandAsync(state);
        }

        public bool SendSelectTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return TuOperation(0, addressTU, null).SendSelectTUCommand(state, cancel, millisecondsTimeoutWaitResult);
        }

        public void SendSelectTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback)
        {
            TuOperation(operationId, addressTU, callback).SendSelectTUCommandAsync(state);
        }

        public bool SendAcceptTUCommand(int state, uint addressTU, AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            return TuOperation(0, addressTU, null).SendAcceptTUCommand(state, cancel, millisecondsTimeoutWaitResult);
        }

        public void SendAcceptTUCommandAsync(int operationId, int state, uint addressTU, Action<OperationStateChangedArgs> callback)
        {
            TuOperation(operationId, addressTU, callback).SendAcceptTUCommandAsync(state);
        }

        public void Cancel(int operationId)
        {
            OperationsBase operation;
            lock (_guard)
            {
                if (!_operations.TryGetValue(operationId, out operation)) return;
                _operations.Remove(operationId);
            }
            operation.Cancel();
        }

        /// <summary>
        /// Операция ТУ над объектом ТУ с адресом addressTU из группы параметров ТУ устройства.
        /// </summary>
        private TUCommandsOperations TuOperation(int operationId, uint addressTU, Action<OperationStateChangedArgs> callback)
        {
            IObject tuGroup = _device.Children.First(o => o.Definition.UserID == (int)OpcPropertyId.TuParamsGroupObjectUserID);
            IObject tuObject = tuGroup.Children.First(o => Address(o) == addressTU);
            var operation = new TUCommandsOperations(_channel, _device, tuObject, addressTU, operationId, callback == null ? null : Track(operationId, callback));
            if (callback != null) Register(operationId, operation);
            return operation;
        }

        /// <summary>
        /// Параметры устройства по адресу: объекты со свойством адреса и текущим значением, кроме объектов ТУ.
        /// </summary>
        private Dictionary<uint, IObject> Parameters()
        {
            var parameters = new Dictionary<uint, IObject>();
            var objects = new Stack<IObject>(_device.Children.Where(o => o.Definition.UserID != (int)OpcPropertyId.TuParamsGroupObjectUserID));
            while (objects.Count > 0)
            {
                IObject obj = objects.Pop();
                if (obj.PropertyByID((int)OpcPropertyId.AddressPropertyId) != null && _channel.GetPropertyByName(obj, OpcPropertyName.CurrentValuePropertyName) != null)
                    parameters[Address(obj)] = obj;
                foreach (IObject child in obj.Children)
                    objects.Push(child);
            }
            return parameters;
        }

        private static uint Address(IObject obj)
        {
            return Convert.ToUInt32(obj.PropertyByID((int)OpcPropertyId.AddressPropertyId)?.Value ?? uint.MaxValue);
        }

        private void Register(int operationId, OperationsBase operation)
        {
            lock (_guard)
            {
                _operations[operationId] = operation;
            }
        }

        /// <summary>
        /// Завершённая (успешно или нет) операция забывается до вызова callback.
        /// </summary>
        private Action<OperationStateChangedArgs> Track(int operationId, Action<OperationStateChangedArgs> callback)
        {
            return args =>
            {
                if (args.State != OperationState.InWork)
                {
                    lock (_guard)
                    {
                        _operations.Remove(operationId);
                    }
                }
                callback?.Invoke(args);
            };
        }
    }
}
