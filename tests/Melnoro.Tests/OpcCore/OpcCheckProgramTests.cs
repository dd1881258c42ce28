using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>Melnoro.OPC.Client Melnoro.OPC.Client run as its user runs it.</summary>
    public class OpcCheckProgramTests
    {
        static int Run(string arguments)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Melnoro.OPC.Client.exe");
            using (var p = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                return p.ExitCode;
            }
        }

        [Fact]
        public void TheCheckEndsWithMinusOneWhenNoServerAnswers()
        {
            Assert.Equal(255, Run("opcid=VALNEVIA.OPCServerOm5 host=127.0.0.1 port=" + MonoChannels.FreePort()));
        }
    }
}
