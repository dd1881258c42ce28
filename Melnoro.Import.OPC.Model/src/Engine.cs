/*
 * Decides on a background task whether each changed controller configuration affects this server.
 * The monitor's ConfigChanged handler queues descriptors under _guard and signals an auto-reset
 * event. The worker started by Run wakes on that signal and takes the descriptors one by one,
 * building a MergePlan for each. It either raises the engine's own ConfigChanged with a change
 * level or marks the configuration processed. Stop stops the monitor, sets the shutdown flag and
 * signals the event so a waiting worker exits.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Grid;
using NLog;
using Melnoro.Import.OPC.Model.Client;
using Melnoro.Import.OPC.Model.Merging;
using Thread.Utils;

namespace Melnoro.Import.OPC.Model
{
	public class Engine
	{
		private readonly object _guard;
		/// <summary>
		/// Auto-reset, so several enqueues before the worker wakes collapse into one signal; this
		/// is why the worker drains the whole queue on each wake-up.
		/// </summary>
		private readonly AutoResetEvent _haveNewConfigCandidate;
		private bool _needShutdown;
		private readonly OpcMonitor _monitor;
		private readonly IDictionary _dictionary;
		private readonly IAddressSpace _addressSpace;
		private readonly Queue<NewConfigDescriptor> _newConfigsCandidates;

		public Engine(IDictionary dictionary, IAddressSpace addressSpace)
		{
			_guard = new object();

			_monitor = new OpcMonitor();
			_monitor.ConfigChanged += OnNewConfigRecieved;

			_dictionary = dictionary;
			_addressSpace = addressSpace;

			_newConfigsCandidates = new Queue<NewConfigDescriptor>();
			_haveNewConfigCandidate = new AutoResetEvent(false);
		}

		/// <summary>
		/// Reads configOpc.Crc, so configOpc must not be null.
		/// </summary>
		public void MarkAsProcessed(NewConfigDescriptor config, MergePlan configOpc)
		{
			ControllerMonitor.MarkAsProcessed(config, configOpc.Crc);
		}

		public OpcMonitor Monitor
		{
			get { return _monitor; }
		}

		public IDictionary Dictionary
		{
			get { return _dictionary; }
		}

		public IAddressSpace AddressSpace
		{
			get { return _addressSpace; }
		}

		public NewConfigDescriptor LastViewedConfig { get; private set; }

		public event EventHandler<NewConfigEventArgs> ConfigChanged;

		public void Run()
		{
			_monitor.Start();
			Task.Factory.StartNew(NewConfigChecker);
		}

		public void Stop()
		{
			_monitor.Stop();

			lock (_guard)
				_needShutdown = true;
			// Signalled after the flag is set so that a worker blocked in WaitOne wakes, sees the
			// flag and returns.
			_haveNewConfigCandidate.Set();
		}

		private void OnNewConfigRecieved(object sender, NewConfigEventArgs e)
		{
			LogManager.GetCurrentClassLogger().Info(string.Format("Получена информация об измененной конфигурации для '{0}'", e.ConfigDescriptor.ControllerItemId));

			lock (_guard)
			{
				_newConfigsCandidates.Enqueue(e.ConfigDescriptor);
			}

			_haveNewConfigCandidate.Set();
		}

		private void NewConfigChecker()
		{
			while (!_needShutdown)
			{
				_haveNewConfigCandidate.WaitOne();
				if (_needShutdown)
					return;

				while (true)
				{
					MergePlan configOpc;

					NLog.Logger loggerDefault;

					lock (_guard)
					{
						if (_newConfigsCandidates.Count == 0)
							break;

						LastViewedConfig = _newConfigsCandidates.Dequeue();
					}

					loggerDefault = LogManager.GetCurrentClassLogger();
					loggerDefault.Info(string.Format("Предварительный анализ конфигурации для '{0}'", LastViewedConfig.ControllerItemId));

					// The state is switched for the analysis and restored in finally, even when
					// plan building or an event handler throws.
					var oldMonitorState = Monitor.State;
					Monitor.State = OpcMonitor.MonitorState.ComputeChangesFor;
					try
					{
						if (IsNewConfigForOurServer(LastViewedConfig, out configOpc))
						{
							loggerDefault = LogManager.GetCurrentClassLogger();
							loggerDefault.Info(string.Format("В конфигурации для '{0}' найдены изменения для нашего центра", LastViewedConfig.ControllerItemId));

							// When the plan could not be built, the configuration is reported as
							// UnsafeChanges instead of a computed level.
							if (configOpc != null && configOpc.Plan != null)
								LastViewedConfig.Level = configOpc.Level;
							else
								LastViewedConfig.Level = ChangesLevel.UnsafeChanges;
							EventArgExtensions.Raise(new NewConfigEventArgs(LastViewedConfig), this, ref ConfigChanged);
						}
						else
						{
							loggerDefault = LogManager.GetCurrentClassLogger();
							loggerDefault.Info(string.Format("В конфигурации для '{0}' нет изменений для нашего центра", LastViewedConfig.ControllerItemId));

							// configOpc is non-null here, because IsNewConfigForOurServer returns
							// false only after building a plan whose Level is NoChanges.
							MarkAsProcessed(LastViewedConfig, configOpc);
						}
					}
					catch (Exception ex)
					{
						// Logged and swallowed so that one bad configuration does not end the
						// worker loop.
						LogManager.GetCurrentClassLogger().Error(ex);
					}
					finally
					{
						Monitor.State = oldMonitorState;
					}

					lock (_guard)
					{
						if (_newConfigsCandidates.Count == 0)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Failure counts as a change: if BuildMergePlan returns false or anything throws, the
		/// result is true. The plan is null only when an exception was thrown, so the caller
		/// reports the configuration rather than marking it processed.
		/// </summary>
		private bool IsNewConfigForOurServer(NewConfigDescriptor newConfig, out MergePlan plan)
		{
			try
			{
				plan = new MergePlan(newConfig, Dictionary, AddressSpace);

				if (!plan.BuildMergePlan())
					return true;

				return plan.Level != ChangesLevel.NoChanges;
			}
			catch (Exception ex)
			{
				var loggerDefault = LogManager.GetCurrentClassLogger();
				loggerDefault.Error(ex);

				plan = null;

				return true;
			}
		}
	}
}
