/*
 * Runs as a per-session WCF service in front of a Host. It passes client calls such as SetSpace,
 * Prepare, Run, SetProperties and Stop to the host. In the other direction it relays host property
 * events, diagnostic events and object data reads and writes to the client through the callback
 * channel captured in Subscribe. Two timers watch the process: one checks memory growth and
 * visible windows each minute, and the other kills the process once no keep-alive has arrived for
 * 180 seconds. Successful calls to the client also count as keep-alives. Dispose signals the event
 * that Main waits on.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using Valnevia.OPC.Core;
using Valnevia.OPC.Plugin.Om.ObroTia.Interfaces;
using Valnevia.Win32;
using NLog;
using ObjectDescriptor = Valnevia.OPC.Plugin.Om.ObroTia.Interfaces.ObjectDescriptor;
using PropertyDescriptor = Valnevia.OPC.Plugin.Om.ObroTia.Interfaces.PropertyDescriptor;

namespace Valnevia.OPC.Plugin.Om.ObroTia
{
	/// <summary>
	/// Calls on one instance may run in parallel with each other and with the timer threads, which
	/// all read the volatile flags below.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple,
		MaxItemsInObjectGraph = 1000000, IncludeExceptionDetailInFaults = true)]
	public sealed class ValneviaDrvService : IValneviaDrvService, IDisposable, IHostUtils
	{
		private const int KeepAliveFrequencyLimitInSec = 180;

		private readonly Host _host;
		private readonly Logger _logger;
		private IValneviaDrvCallbacks _callbacks;
		private volatile bool _inCallback;
		private volatile bool _stopping;
		private Timer _checkWindowsTimer;
		private volatile bool _inCheckWindowsTimer;

		/// <summary>
		/// Starts at DateTime.MinValue, so the first KillFunc tick, 90 s after construction, ends
		/// the process unless KeepAlive or a successful client call has set it by then.
		/// </summary>
		private DateTime _laskKeepAlive;

		private readonly Timer _killSwitch;
		/// <summary>
		/// Baseline private memory in KB, set in Prepare; while it is zero, CheckMemory does
		/// nothing.
		/// </summary>
		private long _startMemorySize;

		public ValneviaDrvService()
		{
			_host = new Host(this);
			_inCallback = false;
			_stopping = false;
			_host.PropertyCallbackRecieved += OnPropertyCallback;
			_host.ObjectCallbackRecieved += OnObjectCallback;
			_host.DiagnosticEventRecieved += OnDiagnosticCallback;
			_logger = MyLogger.Get();
			_checkWindowsTimer = new Timer(CheckWindowsProc, null, 60 * 1000, 60 * 1000);
			// With ticks every 90 s against a 180 s limit, the process ends somewhere between 180
			// and 270 s after the last keep-alive.
			_killSwitch = new Timer(KillFunc, null, 1000*90, 1000*90);

			_logger.Info("Подключен клиент");
			Console.WriteLine("Подключен клиент");
		}

		private void KillFunc(object state)
		{
			if ((DateTime.UtcNow - _laskKeepAlive).TotalSeconds > KeepAliveFrequencyLimitInSec)
			{
				_logger.Error("Сработал Timer KillFunc - KeepAlive от клиента нет более {0} с, приложение будет завершено",
					KeepAliveFrequencyLimitInSec);
				// The log is flushed first because Kill ends the process at once, and buffered
				// entries would otherwise be lost.
				LogManager.Flush();
				Process.GetCurrentProcess().Kill();
			}
		}

		private void CheckWindowsProc(object state)
		{
			// Skips a tick while the previous one is still running, so slow window enumeration
			// cannot pile up overlapping runs.
			if (_inCheckWindowsTimer)
				return;
			_inCheckWindowsTimer = true;
			try
			{
				var sw = Stopwatch.StartNew();
				CheckMemory();

				sw.Restart();
				foreach (var handle in User32.EnumerateProcessWindowHandles(Process.GetCurrentProcess().Id))
				{
					var rect = new User32.RECT();
					User32.GetWindowRect(handle, ref rect);
					// Windows with zero width or height are ignored.
					if (rect.Left == rect.Right || rect.Top == rect.Bottom) // исключим невидимые окна
						continue;

					var title = User32.GetWindowText(handle);
					var text = User32.GetWindowText(User32.GetDlgItem(handle, 0xFFFF));

					// Any sized window with a non-blank title is treated as fatal: it is logged,
					// reported to the client as sdcWindowDetected, and the process is killed.
					// Untitled windows pass.
					if (!string.IsNullOrWhiteSpace(title))
					{
						var message ="Обнаружено окно с заголовком '" + title + "' и текстом '" + text + "'";
						_logger.Error(message + ". Требуется завершение работы");
						LogManager.Flush();
						var data = new SelfDiagnosticData(TSelfDiagnosticCode.sdcWindowDetected,
										Path.GetFileName(Assembly.GetExecutingAssembly().Location), _host.HostId, message);
						// OnDiagnosticCallback does nothing further for sdcWindowDetected, so the
						// Kill below is what ends the process.
						RaiseDiagnosticEvent(data);
						Process.GetCurrentProcess().Kill();
					}
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Сбой при поиске диалоговых окон");
			}
			finally
			{
				_inCheckWindowsTimer = false;
			}
		}

		public int[] SetSpace(ObjectDescriptor[] objects, PropertyDescriptor[] properties, DateTime startTime, int idHost, bool formulasInHost)
		{
			return _host.SetSpace(objects, properties, startTime, idHost, formulasInHost);
		}

		/// <summary>
		/// The baseline is taken after the host's Prepare, so memory allocated during preparation
		/// counts toward the starting size.
		/// </summary>
		public void Prepare(int[] properties)
		{
			_host.Prepare(properties);
			var proc = Process.GetCurrentProcess();
			_startMemorySize = proc.PrivateMemorySize64 / 1024; // в КБ
		}

		public void Run()
		{
			_host.Run();
			Console.WriteLine("Run - OK");
		}

		public void SetDicProperties(DicProperty[] properties)
		{
			_host.SetDicProperties(properties);
		}

		/// <summary>
		/// A host exception is logged and answered with an empty array instead of reaching the
		/// client.
		/// </summary>
		public int[] SetProperties(SetPropertyData[] properties)
		{
			_logger.Info("Запись в свойства ({0} шт.)", properties.Length);
			try
			{
				return _host.SetProperties(properties);
			}
			catch (Exception e)
			{
				_logger.Error(e, "Ошибка при записи в свойства");
			}
			return new int[0];
		}

		public void Stop()
		{
			// ждем выхода из коллбэка, что определится по выполнению BeforeStop
			Console.WriteLine("Клиент вызвал Stop...");
			_logger.Info("Клиент вызвал Stop...");
			// Stop only logs that a callback is in progress; the waiting itself happens inside
			// _host.Stop.
			if (_inCallback)
				_logger.Info("Требуется ожидание завершения callback...");
			_host.Stop();
			_logger.Info("Stop - OK");
			Console.WriteLine("Stop - OK");
		}

		public void Disconnect()
		{
			Console.WriteLine("Disconnect()");
			_logger.Info("Disconnect()");
			// After this, client events are dropped and the object data reads and writes return 1,
			// until Subscribe runs again.
			_callbacks = null;
		}

		public void KeepAlive()
		{
			_laskKeepAlive = DateTime.UtcNow;
		}

		public void Subscribe()
		{
			// Must run inside a client call; until it does, _callbacks is null and every relay to
			// the client is skipped.
			_callbacks = OperationContext.Current.GetCallbackChannel<IValneviaDrvCallbacks>();
			_logger.Info("Клиент подписался на события");
		}

		public void Dispose()
		{
			_callbacks = null;
			_logger.Info("Клиент отключился");
			Console.WriteLine("Клиент отключился (Dispose)");
			// WCF disposes a per-session instance when its session ends, so the end of a session
			// releases Main.
			WcfService.ShutdownEvent.Set();
		}

		private void OnObjectCallback(object sender, ObjectCallbackEventArgs e)
		{
		}

		private void OnPropertyCallback(object sender, PropertyCallbackEventArgs e)
		{
			// Once BeforeStop has set _stopping, property events are dropped without reaching the
			// client.
			if (_stopping)
				return;
			_inCallback = true;
			try
			{
				_callbacks?.OnPropertiesChanged(e.Data);
				// The keep-alive time moves only when the client call completes without throwing.
				_laskKeepAlive = DateTime.UtcNow;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "OnPropertyCallback");
				LogManager.Flush();
			}
			finally
			{
				_inCallback = false;
			}
		}

		private void CheckMemory()
		{
			if (_startMemorySize == 0)
				return;
			var proc = Process.GetCurrentProcess();
			var workingSet = proc.WorkingSet64 / 1024; // в КБ
			var privateSize = proc.PrivateMemorySize64 / 1024; // в КБ
			// Fires at more than three times the baseline: a 100000 KB start raises the event once
			// private memory passes 300000 KB, and again on every tick while it stays above.
			if (privateSize > _startMemorySize * 3) // по сравение со стартовой памятью?
			{
				var message = string.Format("Размер на старте - {0} КБ, текущий - {1} КБ", _startMemorySize, privateSize);
				var data = new SelfDiagnosticData(TSelfDiagnosticCode.sdcMemoryLeak,
									Path.GetFileName(Assembly.GetExecutingAssembly().Location), _host.HostId, message);
				RaiseDiagnosticEvent(data);
			}
		}

		private void RaiseDiagnosticEvent(SelfDiagnosticData data)
		{
			OnDiagnosticCallback(this, new DiagnosticEventArgs(data));
		}

		private void OnDiagnosticCallback(object sender, DiagnosticEventArgs e)
		{
			// When stopping, the code returns before the switch, so even fatal codes do not kill
			// the process.
			if (_stopping)
				return;

			try
			{
				_callbacks?.OnDiagnosticEvent(e.Data);
				_laskKeepAlive = DateTime.UtcNow;
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "OnDiagnosticCallback");
				LogManager.Flush();
			}

			// The client is notified before this switch runs. The kill cases proceed even if that
			// notification failed.
			switch (e.Data.Code)
			{
				case TSelfDiagnosticCode.sdcTimerProcHangs:
					_logger.Trace("Получено событие зависания плагина " + e.Data.PluginModule +
																			 " - процесс убил себя сам");
					LogManager.Flush();
					Process.GetCurrentProcess().Kill();
					break;
				case TSelfDiagnosticCode.sdcException:
					_logger.Trace("Получено событие исключения в " + e.Data.PluginModule + " " + Convert.ToString(e.Data.Data) +
																			 " - процесс убил себя сам");
					LogManager.Flush();
					Process.GetCurrentProcess().Kill();
					break;
				case TSelfDiagnosticCode.sdcStdException: // ошибка модуля - решили не отрабатывать в принципе
					_logger.Trace("Получено событие std исключения в " + e.Data.PluginModule + " " +
																			 Convert.ToString(e.Data.Data));
					break;
				case TSelfDiagnosticCode.sdcMemoryLeak:
					_logger.Trace("Получено событие роста памяти в " + e.Data.PluginModule + " " + Convert.ToString(e.Data.Data));
					break;
				case TSelfDiagnosticCode.sdcWindowDetected:
					break; // уже логгировали
			}
		}

		#region IHostUtils Members

		/// <summary>
		/// Returns 1 with data left null when there is no callback channel or the client call
		/// throws; otherwise it returns the client's own result.
		/// </summary>
		int IHostUtils.ReadObjectData(int id, out byte[] data)
		{
			data = null;
			if (_callbacks == null)
				return 1;
			try
			{
				var ret = _callbacks.OnReadObjectData(id, out data);
				_laskKeepAlive = DateTime.UtcNow;
				return ret;
			}
			catch (Exception e)
			{
				_logger.Error(e, "ReadObjectData");
				LogManager.Flush();
				return 1;
			}
		}

		int IHostUtils.WriteObjectData(int id, byte[] data)
		{
			if (_callbacks == null)
				return 1;
			try
			{
				var ret = _callbacks.OnWriteObjectData(id, data);
				_laskKeepAlive = DateTime.UtcNow;
				return ret;
			}
			catch (Exception e)
			{
				_logger.Error(e, "WriteObjectData");
				LogManager.Flush();
				return 1;
			}
		}

		#endregion

		public int GetProcessId()
		{
			return Process.GetCurrentProcess().Id;
		}

		public void BeforeStop()
		{
			// _stopping is set before StopCallback, so events arriving while the host stops its
			// callbacks are already dropped.
			_stopping = true;
			_host.StopCallback();
		}

		public int GetHostId()
		{
			// Returns -1 only if _host is null.
			return _host?.HostId ?? -1;
		}
	}
}
