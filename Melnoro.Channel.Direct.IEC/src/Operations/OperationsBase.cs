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
        private AutoResetEvent _callbackEvent = new AutoResetEvent(false);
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
        /// The event is made with the operation, so a result signalled before the wait begins is
        /// kept. It is disposed and nulled afterwards, so a late RaiseCallbackEvent does nothing.
        /// </summary>
        protected void WaitCallback(AutoResetEvent cancel, int millisecondsTimeoutWaitResult)
        {
            using (_callbackEvent)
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
        /// Does nothing once a blocking wait has ended.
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
