/*
 * Runs configuration merges one at a time on a single long-running background task. Push adds a
 * NewConfigDescriptor to a queue under a lock and signals an auto-reset event. The worker loop
 * wakes, empties the queue and merges each descriptor in arrival order. Each merge builds a
 * MergePlan against the shared dictionary and address space and, if that succeeds, applies it with
 * a MergePlanProcessor; every processor gets the token of the one cancellation source.
 * MergeStarted and MergeCompleted are raised around every dequeued descriptor, failed ones
 * included. Stop sets the stop flag, cancels, wakes the worker and blocks until the task ends;
 * descriptors still queued are then not merged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grid;
using NLog;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Properties;
using Thread.Utils;
using Object = System.Object;

namespace Melnoro.Import.OPC.Model.Merging
{
	public class BackgroundMerge
	{
		/// <summary>
		/// Set only by Stop and read by Push and the worker loop; nothing resets it, so a stopped
		/// instance cannot be restarted.
		/// </summary>
		private bool _needStop = false;
		/// <summary>
		/// Auto-reset, so one Set wakes the worker once and several Pushes before it wakes collapse
		/// into one signal; this is why each wake-up drains the whole queue.
		/// </summary>
		private readonly AutoResetEvent _newConfigEvent;
		private readonly Task _mergeTask;
		/// <summary>
		/// Guards _mergeQueue only; merges and event handlers run outside the lock.
		/// </summary>
		private readonly Object _guard;
		private readonly Queue<NewConfigDescriptor> _mergeQueue;
		private readonly IDictionary _dictionary;
		private readonly IAddressSpace _addressSpace;
		/// <summary>
		/// Cancelled only by Stop; its token lets an apply in progress end early.
		/// </summary>
		private readonly CancellationTokenSource _cancellation;

		public BackgroundMerge(IDictionary dictionary, IAddressSpace addressSpace)
		{
		    if(dictionary == null)
		        throw new ArgumentNullException("dictionary");

		    _guard = new Object();
			_mergeQueue = new Queue<NewConfigDescriptor>();
		    _cancellation = new CancellationTokenSource();
			_newConfigEvent = new AutoResetEvent(false);
            // The worker starts here and blocks on the event for the instance's whole lifetime,
            // hence LongRunning.
            _mergeTask = Task.Factory.StartNew(MergeQueueProcessor, TaskCreationOptions.LongRunning);
		    _dictionary = dictionary;
		    _addressSpace = addressSpace;
		}

		public event EventHandler<MergeStartedEventArgs> MergeStarted;

		public event EventHandler<MergeCompletedEventArgs> MergeCompleted;

		/// <summary>
		/// Handlers of MergeStarted and MergeCompleted run on the worker task, so calling Stop from
		/// one of them would make the task wait on itself.
		/// </summary>
		public void Stop()
		{
			_needStop = true;

		    _cancellation.Cancel();
			_newConfigEvent.Set();
			_mergeTask.Wait();
		}

		/// <summary>
		/// Pushes after Stop are dropped without notice; a descriptor pushed twice is merged twice,
		/// in turn.
		/// </summary>
		public void Push(NewConfigDescriptor config)
		{
			if (_needStop)
				return;

			lock (_guard)
			{
				_mergeQueue.Enqueue(config);
			}
			// If the worker is already draining, the item is taken in that drain or on the next
			// wake-up, because the event stays signalled until the worker waits again.
			_newConfigEvent.Set();
		}

		private void MergeQueueProcessor()
		{
			System.Threading.Thread.CurrentThread.Name = "Background OPC import";

            LogManager.GetCurrentClassLogger().Info("Запущен поток фонового импорта конфигураций в OPC");

			while (!_needStop)
			{
				// Stop also sets this event to wake the loop, so the flag is checked again right
				// after waking.
				_newConfigEvent.WaitOne();
				if (_needStop)
				{
					return;
				}

				while (!_needStop)
				{
					NewConfigDescriptor currentConfig = null;
					// The lock covers only the dequeue, so Push can keep adding while a merge
					// runs; an empty queue ends the drain and returns to waiting.
					lock (_guard)
					{
						if (_mergeQueue.Count == 0)
							break;
						currentConfig = _mergeQueue.Dequeue();
					}

					Merge(currentConfig);
				}
			}

            LogManager.GetCurrentClassLogger().Info("Остановлен поток фонового импорта конфигураций в OPC");
		}

		/// <summary>
		/// Failures are collected as messages instead of propagating, so MergeCompleted is raised
		/// for every descriptor; mergePlan stays null if an exception occurs before the plan is
		/// created.
		/// </summary>
		private void Merge(NewConfigDescriptor config)
		{
			NotifyMergeStarted(config);

			var errorMessages = new List<String>();
		    MergePlan mergePlan = null;
		    try
		    {
                LogManager.GetCurrentClassLogger().Info("Построение плана слияния для '{0}' ({1}.{2})", config.ControllerItemId, config.ChannelName, config.ControllerName);
                mergePlan = new MergePlan(config, _dictionary, _addressSpace);
				// Plan errors come from the plan, apply errors from the listener; an apply that
				// fails without a message (a cancelled one) is reported as stopped.
				if (!mergePlan.BuildMergePlan())
				    errorMessages.AddRange(mergePlan.Errors);
				else
				{
				    var progressListener = new MergeProcessListener();
				    var merger = new MergePlanProcessor(_cancellation.Token, progressListener);
                    LogManager.GetCurrentClassLogger().Info("Запуск слияния для '{0}' ({1}.{2})", config.ControllerItemId, config.ChannelName, config.ControllerName);
                    if (!merger.ApplyPlan(mergePlan, config.ChannelItemId))
                        errorMessages.AddRange(progressListener.ErrorMessages.DefaultIfEmpty(Resources.ImportStopped));
                }

		    }
		    catch(Exception e)
		    {
		        // Anything thrown here becomes a single error message, so the completion event
		        // still reports the failure.
		        errorMessages.Add(e.Message);
                LogManager.GetCurrentClassLogger().Error(e);
            }

            NotifyMergeCompleted(config, mergePlan, errorMessages);
		}

		/// <summary>
		/// A handler exception is logged and swallowed so it cannot end the worker loop.
		/// </summary>
		private void NotifyMergeStarted(NewConfigDescriptor config)
		{
            if (MergeStarted != null)
            {
                try
                {
                    new MergeStartedEventArgs(config).Raise(this, ref MergeStarted);
                }
                catch (Exception xcpt)
                {
                    LogManager.GetCurrentClassLogger().Error(xcpt);
                }
            }
		}

		/// <summary>
		/// errorMessages is enumerated for logging and again for the success flag; the caller
		/// passes a List, so both see the same items.
		/// </summary>
		private void NotifyMergeCompleted(NewConfigDescriptor config, MergePlan mergePlan, IEnumerable<string> errorMessages)
		{
            LogManager.GetCurrentClassLogger().Info("Обработка конфигурации завершена для '{0}' ({1}.{2})", config.ControllerItemId, config.ChannelName, config.ControllerName);
		    foreach (string errorMessage in errorMessages)
		        LogManager.GetCurrentClassLogger().Error(errorMessage);

            if (MergeCompleted != null)
            {
                try
                {
                    // Success means no error message was collected.
                    new MergeCompletedEventArgs(config, mergePlan, !errorMessages.Any(), errorMessages).Raise(this, ref MergeCompleted);
                }
                catch (Exception xcpt)
                {
                    LogManager.GetCurrentClassLogger().Error(xcpt);
                }
            }
		}
	}
}
