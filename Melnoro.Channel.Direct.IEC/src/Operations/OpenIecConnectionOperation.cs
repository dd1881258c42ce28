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
