using System.Threading;

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's module initializer mark (.NET Framework 4.8 does not ship it).</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Melnoro.Tests
{
    /// <summary>
    /// Room in the thread pool for the whole test run, set as the test assembly loads. Under Mono a socket's async read
    /// (FluentFTP waits on each one, Ping, WCF) completes on a pool worker, and Mono's WCF keeps one worker looping
    /// for every duplex client channel left open once its service is gone (the WCF tests end theirs: MonoChannels),
    /// and a busy suite keeps many workers busy at once. Once every worker is busy, Mono adds one only after about a
    /// second per worker when the machine is loaded: reads then wait past their timeouts (FluentFTP's greeting on connect). A minimum set only when those
    /// workers are already busy comes too late (the pool raises its limit to it as work items complete), so it is set
    /// here, before any test runs, whatever order the collections run in.
    /// </summary>
    internal static class ThreadPoolRoom
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Set()
        {
            ThreadPool.SetMinThreads(64, 64);
        }
    }
}
