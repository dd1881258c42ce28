/*
 * An observable collection that runs its own mutations under a private lock and delivers change
 * notifications on the dispatcher of the WPF application that was current at construction. Each
 * base insert, remove, move, replace and clear runs under the lock. The notifications they raise
 * run inline on the dispatcher thread, or when there is no application, and are queued to the
 * dispatcher from other threads. A suspension counter silences notifications until it drops back
 * to zero, and then one Reset event is raised, which is how batch adds avoid per-item events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Diagnostics.CodeAnalysis;

namespace Thread.Utils
{
  public class DispatchedObservableCollection<T> : ObservableCollection<T>, IObservableCollection<T>
	{
		private readonly Object _guard = new Object();
		/// <summary>
		/// Suspension depth: each Suspend adds one and each Resume subtracts one, and notifications
		/// are dropped while it is non-zero.
		/// </summary>
		private int _lockCount;

		/// <summary> Dispatcher for this DispatcherObservableCollection. </summary>
		private readonly Dispatcher _currentDispatcher;

		/// <summary>
		/// The dispatcher stays null without an application, so notifications then run on whichever
		/// thread made the change.
		/// </summary>
		public DispatchedObservableCollection()
			: base()
		{
			if (Application.Current != null)
			{
				_currentDispatcher = Application.Current.Dispatcher;
			}
		}

		public DispatchedObservableCollection(List<T> list)
			: base(list)
		{
			if (Application.Current != null)
			{
				_currentDispatcher = Application.Current.Dispatcher;
			}
		}

		public DispatchedObservableCollection(IEnumerable<T> collection)
			: base(collection)
		{
			if (Application.Current != null)
			{
				_currentDispatcher = Application.Current.Dispatcher;
			}
		}

		/// <summary>
		/// Off the dispatcher thread the action is queued asynchronously at DataBind priority and
		/// this returns at once, so the handler runs later and outside the guard.
		/// </summary>
		private void DoDispatchedAction(Action action)
		{
			if (_currentDispatcher == null || _currentDispatcher.CheckAccess())
			{
				lock (_guard)
				{
					action();
				}
			}
			else
			{
				_currentDispatcher.BeginInvoke(DispatcherPriority.DataBind, action);
			}
		}

		/// <summary>
		/// Monitor locks are reentrant, so a notification raised inside the base call can take the
		/// guard again on the same thread without blocking.
		/// </summary>
		private void DoAction(Action action)
		{
			lock (_guard)
			{
				action();
			}
		}

		protected override void ClearItems()
		{
			DoAction(BaseClearItems);
		}

		private void BaseClearItems()
		{
			base.ClearItems();
		}


		protected override void InsertItem(int index, T item)
		{
			DoAction(() => BaseInsertItem(index, item));
		}
		private void BaseInsertItem(int index, T item)
		{
			base.InsertItem(index, item);
		}


		protected override void MoveItem(int oldIndex, int newIndex)
		{
			DoAction(() => BaseMoveItem(oldIndex, newIndex));
		}

		private void BaseMoveItem(int oldIndex, int newIndex)
		{
			base.MoveItem(oldIndex, newIndex);
		}


		protected override void RemoveItem(int index)
		{
			DoAction(() => BaseRemoveItem(index));
		}

		private void BaseRemoveItem(int index)
		{
			base.RemoveItem(index);
		}


		protected override void SetItem(int index, T item)
		{
			DoAction(() => BaseSetItem(index, item));
		}

		private void BaseSetItem(int index, T item)
		{
			base.SetItem(index, item);
		}


		protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// CompareExchange with equal values serves as an atomic read of the counter.
			if (Interlocked.CompareExchange(ref _lockCount, 0, 0) != 0)
				return;

			DoDispatchedAction(() => BaseOnCollectionChanged(e));
		}

		private void BaseOnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// An exception thrown by a CollectionChanged handler is swallowed here and does not
			// reach the code that changed the collection.
			try
			{
				base.OnCollectionChanged(e);
			}
			catch { }
		}


		protected override void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (Interlocked.CompareExchange(ref _lockCount, 0, 0) != 0)
				return;

			DoDispatchedAction(() => BaseOnPropertyChanged(e));
		}

		private void BaseOnPropertyChanged(PropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);
		}


		/// <summary>
		/// Per-item Add events are dropped while suspended. The resume in the finally block then
		/// raises one Reset, even if enumerating the items throws partway.
		/// </summary>
		public void AddItems(IEnumerable<T> items)
		{
			this.SuspendCollectionChangeNotification();
			try
			{
				DoAction(() => { foreach (var item in items) base.Add(item); });
			}
			finally
			{
				this.ResumeCollectionChangeNotification();
			}
		}
		public void SuspendCollectionChangeNotification()
		{
			Interlocked.Increment(ref _lockCount);
		}

		public void ResumeCollectionChangeNotification()
		{
			// Only the call that brings the count to zero raises Reset, Count and Items. An extra
			// Resume makes the count negative, and notifications stay off until it is back at
			// zero.
			var newValue = Interlocked.Decrement(ref _lockCount);

			lock (_guard)
			{
				if (newValue == 0)
				{
					OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
					OnPropertyChanged(new PropertyChangedEventArgs("Count"));
					OnPropertyChanged(new PropertyChangedEventArgs("Items"));
				}
			}
		}

		/// <summary>
		/// These aliases implement IObservableCollection using the same suspend counter.
		/// </summary>
		public void SuspendNotifications()
		{
			SuspendCollectionChangeNotification();
		}

		public void ResumeNotifications()
		{
			ResumeCollectionChangeNotification();
		}
		public void AddRange(IEnumerable<T> items)
		{
			AddItems(items);
		}
	}
}
