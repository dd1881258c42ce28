/*
 * Holds an event handler's target only through a weak reference, so subscribing does not keep the
 * target alive. On each call, Handler rebuilds a delegate from the stored method and the target,
 * and does nothing once the target has been collected.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace Thread.Utils
{
    [DebuggerNonUserCode]
    public sealed class WeakEventHandler<TEventArgs>
        where TEventArgs : EventArgs
    {
        private readonly WeakReference _targetReference;
        private readonly MethodInfo _method;

        public WeakEventHandler(EventHandler<TEventArgs> callback)
        {
            _method = callback.Method;
            // With trackResurrection set to true, Target can still return the object after its
            // finalizer has run, until its memory is reclaimed.
            _targetReference = new WeakReference(callback.Target, true);
        }

        [DebuggerNonUserCode]
        public void Handler(object sender, TEventArgs e)
        {
            var target = _targetReference.Target;
            if (target != null)
            {
                var callback =
                    (Action<object, TEventArgs>)Delegate.CreateDelegate(typeof(Action<object, TEventArgs>), target, _method,
                                                                        true);
                if (callback != null)
                    callback(sender, e);
            }
        }
    }
}
