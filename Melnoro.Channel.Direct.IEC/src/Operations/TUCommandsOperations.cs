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
            _statusTuProperty.Changed += OnTuCommandSended;
            _channel.SetProperties(valueProperty);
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
