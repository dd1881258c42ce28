using System;
using HarmonyLib;

namespace Melnoro.Tests
{
    /// <summary>
    /// Under Mono (6.8) a socket's async read ends with IOAsyncResult.IsCompleted = true, whose setter stores the flag
    /// and only then, under its lock, signals the wait handle if one was made. FluentFTP (33) waits on each read's
    /// AsyncWaitHandle and closes it at once: when its first call of AsyncWaitHandle falls between those two steps,
    /// the handle is made already signalled and is closed before the setter signals it, the setter throws
    /// ObjectDisposedException, and SocketAsyncResult.Complete stops before it releases the socket's read semaphore.
    /// Every later read on that connection then waits until the FTP client's read timeout, although its answer has
    /// arrived (seen: the control connection's receive queue held the 227 reply), and the job on it fails. About one
    /// read in a thousand with a few clients at once; the program's own platform (.NET Framework) has no such setter.
    /// A handle closed by the reader needs no signal, so that exception is dropped here, as the test assembly loads.
    /// </summary>
    internal static class MonoSocketReads
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Mend()
        {
            var setter = Type.GetType("System.IOAsyncResult, System")?.GetProperty("IsCompleted")?.GetSetMethod(true);
            if (setter != null)
                new Harmony("Melnoro.Tests.MonoSocketReads").Patch(setter, finalizer: new HarmonyMethod(typeof(MonoSocketReads), nameof(HandleClosedByTheReader)));
        }

        private static Exception HandleClosedByTheReader(Exception __exception) =>
            __exception is ObjectDisposedException ? null : __exception;
    }
}
