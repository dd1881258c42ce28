/*
 * An observable collection that can buffer Add and Remove notifications and replay them as fewer,
 * merged events. Outside subscribers attach to the overriding CollectionChanged, which is fed only
 * by a handler on the base event. That handler forwards each change, or, between Start and Stop,
 * merges it into the last pending entry when the indices touch. Stop raises one event per pending
 * entry, in order. Any other change kind while aggregating throws.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Thread.Utils
{
	public class ObservableCollectionEx<T> : ObservableCollection<T>
	{
		public ObservableCollectionEx() : base()
		{
			_aggregations = new List<CollectionChangeInfo<T>>();
			SubscribeEvents() ;
		}

		public ObservableCollectionEx(IEnumerable<T> range) : base(range)
		{
			_aggregations = new List<CollectionChangeInfo<T>>();
			SubscribeEvents();
		}

		/// <summary>
		/// Inside an existing Start/Stop pair the items simply join that aggregation and are raised
		/// at its Stop.
		/// </summary>
		public void AddRange(IEnumerable<T> items)
		{
			bool stopAggregation = false;

			if (!_aggregateNotifications)
			{
				StartAggregateNotifications();
				stopAggregation = true;
			}

			foreach (var item in items)
				base.Add(item);

			if(stopAggregation)
				StopAggregateNotifications();
		}

		/// <summary>
		/// Aggregation does not nest: a second Start throws, and so does Stop without a Start.
		/// </summary>
		public void StartAggregateNotifications()
		{
			if(_aggregateNotifications)
				throw new InvalidOperationException();

			_aggregateNotifications = true;
		}

		public void StopAggregateNotifications()
		{
			if (!_aggregateNotifications)
				throw new InvalidOperationException();

			// The flag is cleared before replaying, so changes made by handlers are forwarded
			// directly instead of being added to the list being iterated.
			_aggregateNotifications = false;

			foreach (var info in _aggregations)
			{
				RaiseEvent(info);
			}

			_aggregations.Clear();
		}

		/// <summary>
		/// Occurs when an item is added, removed, changed, moved, or the entire list is refreshed.
		/// </summary>
		[field: NonSerialized()]
		public override event NotifyCollectionChangedEventHandler CollectionChanged;

		#region PrivateMethods
		private void SubscribeEvents()
		{
			base.CollectionChanged +=OnOriginalCollectionChanged ;
		}

		private void RaiseEvent(CollectionChangeInfo<T> info)
		{
			var handlers = CollectionChanged;

			if (handlers != null)
				handlers(this, CreateEventArgs(info));
		}

		/// <summary>
		/// Only Add and Remove entries exist, because Aggregate rejects every other action.
		/// </summary>
		private NotifyCollectionChangedEventArgs CreateEventArgs(CollectionChangeInfo<T> info)
		{
			switch (info.Action)
			{
				case NotifyCollectionChangedAction.Add:
					return new NotifyCollectionChangedEventArgs(info.Action, info.NewItems, info.NewStartingIndex);
				
				case NotifyCollectionChangedAction.Remove:
					return new NotifyCollectionChangedEventArgs(info.Action, info.OldItems, info.OldStartingIndex);

				default:
					throw new NotImplementedException();
			}
		}

		#region AggregationLogic
		private void OnOriginalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (_aggregateNotifications)
			{
				Aggregate(e);
				return;
			}

			var handlers = CollectionChanged;
			if (handlers != null)
				handlers(this, e);

		}

		/// <summary>
		/// While aggregating, a Replace, Move or Reset change (for example an indexer set or Clear)
		/// throws here, after the base has already applied it.
		/// </summary>
		private void Aggregate(NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AggregateAdd(e);
					break;
				case NotifyCollectionChangedAction.Remove:
					AggregateRemove(e);
					break;
				default:
					throw new NotImplementedException();
			}
		}

		private void AggregateRemove(NotifyCollectionChangedEventArgs e)
		{
			if(e.Action != NotifyCollectionChangedAction.Remove)
				throw new InvalidOperationException();

			if (NeedCreateNewInfoItem(e))
			{
				var item = CollectionChangeInfo<T>.CreateRemove(e.OldStartingIndex);
				item.OldItems.AddRange(e.OldItems.Cast<T>());
				_aggregations.Add(item);
				return;
			}

			var info = _aggregations.Last();

			// Repeated removals at one index take out consecutive items. For example, removing at
			// 4 twice removes the original items 4 and 5, so they are appended in order.
			if (info.OldStartingIndex == e.OldStartingIndex)
			{
				info.OldItems.AddRange(e.OldItems.Cast<T>());
				return;
			}

			// The removed range ends where the block starts. For example, with a block at 5 and a
			// removal at 4, the item goes in front and the start becomes 4.
			info.OldItems.InsertRange(0, e.OldItems.Cast<T>());
			info.OldStartingIndex -= e.OldItems.Count;
		}

		private void AggregateAdd(NotifyCollectionChangedEventArgs e)
		{
			if (e.Action != NotifyCollectionChangedAction.Add)
				throw new InvalidOperationException();

			if (NeedCreateNewInfoItem(e))
			{
				var item = CollectionChangeInfo<T>.CreateAdd(e.NewStartingIndex);
				item.NewItems.AddRange(e.NewItems.Cast<T>());
				_aggregations.Add(item);
				return;
			}

			var info = _aggregations.Last();

			// An insert at the block's start lands before the earlier items; for example, with [a]
			// at 3, inserting b at 3 gives [b, a]. Otherwise the insert is at start + count and is
			// appended.
			if (info.NewStartingIndex == e.NewStartingIndex)
			{
				info.NewItems.InsertRange(0, e.NewItems.Cast<T>());
			}
			else
			{
				info.NewItems.AddRange(e.NewItems.Cast<T>());
			}
		}
		/// <summary>
		/// Merging needs the same action and a touching index. For example, an Add block at 3
		/// holding 2 items merges adds at 5 or at 3, but an add at 7 starts a new entry.
		/// </summary>
		private bool NeedCreateNewInfoItem(NotifyCollectionChangedEventArgs e)
		{
			if (_aggregations.Count == 0)
				return true;

			var info = _aggregations.Last();

			if (info.Action != e.Action)
				return true;

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					return (info.NewItems.Count + info.NewStartingIndex != e.NewStartingIndex) 
						&& (info.NewStartingIndex != e.NewStartingIndex);

				case NotifyCollectionChangedAction.Remove:
					return (info.OldStartingIndex != e.OldStartingIndex)
						&& (e.OldStartingIndex + e.OldItems.Count != info.OldStartingIndex);

				default:
					throw new NotImplementedException();
			}
		}
		#endregion

		#endregion
		#region PrivateMembers
		private volatile bool _aggregateNotifications;
		/// <summary>
		/// Pending merged changes in the order they happened, replayed and cleared by
		/// StopAggregateNotifications.
		/// </summary>
		private List<CollectionChangeInfo<T>> _aggregations;
		#endregion
	}
}
