using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Valnevia.Journal;
using Xunit;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>Valnevia.Journal's JournalWriter (the process-wide journal of a program) against the stand-in journal service.</summary>
    [Collection("Duplex WCF")]
    public class JournalWriterTests : IDisposable
    {
        readonly int _port = MonoChannels.FreePort();
        readonly ServiceHost _service;

        public JournalWriterTests()
        {
            JournalService.Journal.Data = new JournalService.Journal.Store();
            _service = JournalService.Program.Open("localhost", _port);
            // The writer's own client takes the reliable session, which Mono lacks: it gets the
            // same client with the binding Mono can make (see MonoChannels).
            typeof(JournalWriter).GetField("_journalClient", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, new TestJournalClient("localhost", _port));
        }

        public void Dispose()
        {
            // The writer ends its round first: a batch whose reply the ended connection cut off would go
            // back to its queue and on to the next test's service.
            SpinWait.SpinUntil(() => Sender.GetValue(null) == null, 20000);
            MonoChannels.EndAll();
            try { _service.Close(TimeSpan.FromSeconds(2)); } catch { _service.Abort(); }
        }

        static JournalService.Journal.Store Data => JournalService.Journal.Data;

        /// <summary>The writer's sending task, null while it has nothing to send.</summary>
        static readonly FieldInfo Sender = typeof(JournalWriter).GetField("_processingTask", BindingFlags.NonPublic | BindingFlags.Static);

        static bool WaitForRecords(int count)
        {
            return SpinWait.SpinUntil(() => { lock (Data.Sync) return Data.Records.Count >= count; }, 20000);
        }

        [Fact]
        public void RecordsPutByTheProgramReachTheServiceUnderItsProductAndModules()
        {
            JournalWriter.Init("Melnoro");
            JournalWriter.SetConfig(new Config { Activity = true, Host = "localhost", Port = _port, RecordQueueSize = 100 });

            JournalWriter.Put("Каналы", Code.ChangeProperty, "Канал_1.КП_2.Адрес", 5);
            JournalWriter.Put("Адресное пространство", "host2", "oper", Code.ChangePropertyFail, "Канал_1.КП_2", "ошибка");
            JournalWriter.Put("Каналы", Code.HardStart);

            Assert.True(WaitForRecords(3));
            lock (Data.Sync)
            {
                Assert.Equal(new[] { "Melnoro" }, Data.Products);
                Assert.Equal(new[] { "Каналы", "Адресное пространство" }, Data.Modules);
                var records = Data.Records.OrderBy(r => r.RecordId).ToArray();
                Assert.Equal(new[] { "Каналы", "Адресное пространство", "Каналы" }, records.Select(r => r.Module).ToArray());
                Assert.All(records, r => Assert.Equal("Melnoro", r.Product));
                Assert.Equal(new[] { Code.ChangeProperty, Code.ChangePropertyFail, Code.HardStart }, records.Select(r => r.Code).ToArray());
                Assert.Equal("Канал_1.КП_2.Адрес", records[0].Parameter);
                Assert.Equal(5, records[0].Value);
                // The caller's host and user are kept apart from the writing machine's name.
                Assert.Equal("host2", records[1].SourceHost);
                Assert.Equal("oper", records[1].User);
                Assert.Equal(records[0].Host, records[1].Host);
                Assert.NotEqual("host2", records[1].Host);
            }
        }

        [Fact]
        public void ASettingsFileWrittenByAnotherProgramIsReadAgain()
        {
            JournalWriter.Init("Melnoro");
            var changed = new ManualResetEventSlim();
            EventHandler handler = (o, e) => changed.Set();
            JournalWriter.ConfigChanged += handler;
            try
            {
                // Another program writes the settings file the programs share, and the writer's
                // watcher reports it (as its FileSystemWatcher does on Windows: under Mono the
                // common documents folder is empty and the watch finds nothing).
                new Config { Activity = true, Host = "localhost", Port = _port, RecordQueueSize = 100 }.Save();
                typeof(JournalWriter).GetMethod("OnChanged", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[]
                {
                    null, new System.IO.FileSystemEventArgs(System.IO.WatcherChangeTypes.Changed, Config.GetFolder(), System.IO.Path.GetFileName(Config.GetFilePath())),
                });
                Assert.True(changed.Wait(30000), "the settings file was not read again");
            }
            finally
            {
                JournalWriter.ConfigChanged -= handler;
            }
        }

        [Fact]
        public void RecordsPutWhileTheServiceIsDownWaitInTheQueueAndArriveOnceItAnswers()
        {
            // A plain Close right after Open can wait out Mono's whole default minute for the listener loop to stop.
            try { _service.Close(TimeSpan.FromSeconds(2)); } catch { _service.Abort(); }
            JournalWriter.Init("Melnoro.Import.OPC");
            JournalWriter.SetConfig(new Config { Activity = true, Host = "localhost", Port = _port, RecordQueueSize = 100 });

            JournalWriter.Put("Каналы", Code.ChangeProperty, "Канал_1.Адрес", 7);
            System.Threading.Thread.Sleep(3000);
            var service = JournalService.Program.Open("localhost", _port);
            try
            {
                Assert.True(WaitForRecords(1));
                lock (Data.Sync)
                    Assert.Equal("Melnoro.Import.OPC", Data.Records.Single().Product);
            }
            finally
            {
                service.Close(TimeSpan.FromSeconds(2));
            }
        }

        [Fact]
        public void ABatchSentWhileTheServiceIsDownStaysQueuedAndArrivesOnceItAnswers()
        {
            JournalWriter.Init("Melnoro");
            JournalWriter.SetConfig(new Config { Activity = true, Host = "localhost", Port = _port, RecordQueueSize = 100 });
            JournalWriter.Put("Каналы", Code.HardStart);
            Assert.True(WaitForRecords(1));
            // the writer has sent its batch and found its queue empty
            Assert.True(SpinWait.SpinUntil(() => Sender.GetValue(null) == null, 20000));

            // The product and module are registered: the service goes down as the next batch is sent
            // (its connection ended first, as a stopped service's is).
            MonoChannels.EndAll();
            try { _service.Close(TimeSpan.FromSeconds(2)); } catch { _service.Abort(); }
            JournalWriter.Put("Каналы", Code.ChangeProperty, "Канал_1.Адрес", 7);
            System.Threading.Thread.Sleep(3000);
            var service = JournalService.Program.Open("localhost", _port);
            try
            {
                Assert.True(SpinWait.SpinUntil(() => { lock (Data.Sync) return Data.Records.Any(r => r.Code == Code.ChangeProperty); }, 20000),
                    "the record put while the service was down was lost");
                lock (Data.Sync)
                    Assert.Equal("Канал_1.Адрес", Data.Records.Single(r => r.Code == Code.ChangeProperty).Parameter);
            }
            finally
            {
                service.Close(TimeSpan.FromSeconds(2));
            }
        }
    }
}
