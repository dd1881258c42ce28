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
            return new ParameterChanged(address, newValue);
        }
    }
}
