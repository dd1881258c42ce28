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
