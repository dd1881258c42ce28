/*
 * Creates and starts a task that runs the action with the given arguments and token. It attaches
 * continuations that call the success, cancel or optional fault callback, with the same arguments,
 * according to how the task ended.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Thread.Utils
{
    public static class TaskUtils
    {
        public static Task StartWithCallbacks<TTaskArgs>(
                Action<TTaskArgs, CancellationToken> taskAction, CancellationToken cancellation, TTaskArgs taskArgs,
                Action<Task, TTaskArgs> successCallback,
                Action<Task, TTaskArgs> cancelCallback,
                Action<Task, TTaskArgs> faultCallback = null)
        {
            // Because the token is passed to the Task, a token cancelled before the task starts
            // marks it Canceled without running the action.
            Task task = new Task(() => taskAction(taskArgs, cancellation), cancellation);

            task.ContinueWith(t => successCallback(t, taskArgs), TaskContinuationOptions.OnlyOnRanToCompletion);
            task.ContinueWith(t => cancelCallback(t, taskArgs), TaskContinuationOptions.OnlyOnCanceled);
            if (faultCallback != null)
            {
                task.ContinueWith(t => faultCallback(t, taskArgs), TaskContinuationOptions.OnlyOnFaulted);
            }

            task.Start();

            return task;
        }
    }
}
