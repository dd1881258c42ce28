using System;
using System.IO;
using System.Threading;
using Melnoro.Model.Services;
using Xunit;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// Tests that each have a controller stand-in of their own, its file system in a temporary folder: the stand-in is
    /// stopped and the folder removed after the test.
    /// </summary>
    public abstract class StandInTests : IDisposable
    {
        protected readonly string _dir;
        protected readonly Controller.StandIn _controller;

        protected StandInTests(string prefix)
        {
            _dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
            ThreadPool.SetMinThreads(32, 32);
            _controller = new Controller.StandIn(new Controller.ControllerState(_dir));
        }

        public virtual void Dispose()
        {
            _controller.Stop();
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        /// <summary> Runs a service to its end, as its progress window does: whether it succeeded. </summary>
        protected static bool Run(ServiceBase service)
        {
            var done = new ManualResetEventSlim();
            service.Completed += (s, e) => done.Set();
            service.Run();
            Assert.True(done.Wait(60000), service.GetType().Name + " did not complete");
            return service.Succeded;
        }
    }
}
