using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Thread.Utils;
using Xunit;

namespace Melnoro.Tests.Base
{
    public class ThreadUtilsTests
    {
        [Fact]
        public void CollectionPassesChangesOnAndMergesAddedRange()
        {
            var list = new ObservableCollectionEx<string>();
            var events = new List<NotifyCollectionChangedEventArgs>();
            list.CollectionChanged += (s, e) => events.Add(e);

            // The ring dialog's use: Clear, then Add one by one, each seen at once.
            list.Clear();
            list.Add("a");
            Assert.Equal(2, events.Count);
            Assert.Equal(NotifyCollectionChangedAction.Reset, events[0].Action);
            Assert.Equal(NotifyCollectionChangedAction.Add, events[1].Action);

            // A range comes as one Add with all its items at its starting index.
            events.Clear();
            list.AddRange(new[] { "b", "c", "d" });
            var e1 = Assert.Single(events);
            Assert.Equal(NotifyCollectionChangedAction.Add, e1.Action);
            Assert.Equal(1, e1.NewStartingIndex);
            Assert.Equal(new[] { "b", "c", "d" }, e1.NewItems.Cast<string>());
            Assert.Equal(new[] { "a", "b", "c", "d" }, list);
        }
    }
}
