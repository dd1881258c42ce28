using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using Valnevia.Journal;
using Xunit;
using Record = Valnevia.Journal.Record;

namespace Melnoro.Tests.OpcCore
{
    /// <summary>Valnevia.Journal's JournalClient against the stand-in journal service on loopback.</summary>
    // One at a time: Mono's duplex channels of one process get in each other's way.
    [Collection("Duplex WCF")]
    public class JournalClientTests : IDisposable
    {
        readonly int _port = MonoChannels.FreePort();
        readonly ServiceHost _service;

        public JournalClientTests()
        {
            JournalService.Journal.Data = new JournalService.Journal.Store();
            _service = JournalService.Program.Open("localhost", _port);
        }

        public void Dispose()
        {
            MonoChannels.EndAll();
            try { _service.Close(TimeSpan.FromSeconds(2)); } catch { _service.Abort(); }
        }

        [Fact]
        public void RecordsPutByAProductAndModuleAreKeptAndSentToSubscribers()
        {
            // One client: under Mono two duplex clients of one contract in a process get each
            // other's callback replies. The writer subscribed on connecting, so it hears of its own records.
            var writer = new TestJournalClient("localhost", _port);
            var added = new List<JournalReadRecord>();
            var got = new ManualResetEventSlim();
            writer.RecordsAdded += (s, e) => { lock (added) added.AddRange(e.LastRecords); got.Set(); };

            var product = writer.RegisterProducts("Melnoro").Single();
            var module = writer.RegisterModules("Адресное пространство", "Каналы");
            var record = new Record(product, module[0], "host1", Code.ChangeProperty, "КП_2", DateTimeOffset.Now, "user", "Канал_1.КП_2.Нет_связи", true);
            var results = writer.PutRecords(record, new Record(product + 5, module[1], "host1", Code.ChangeProperty, DateTimeOffset.Now));

            Assert.Equal(new[] { 1, 2 }, module);
            Assert.Equal(new[] { OperationResult.Success, OperationResult.UnknownProductId }, results);
            Assert.True(got.Wait(10000));
            var read = added.Single();
            Assert.Equal("Melnoro", read.Product);
            Assert.Equal("Адресное пространство", read.Module);
            Assert.Equal(Code.ChangeProperty, read.Code);
            // The extended data travels serialized and comes back as its text.
            Assert.Equal("КП_2", read.ExtendedData);
            Assert.Equal(1, writer.GetCountRecords());
            Assert.Equal("Канал_1.КП_2.Нет_связи", writer.GetRecords(DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1)).Single().Parameter);
            writer.DisconnectAsync();
        }
    }
}
