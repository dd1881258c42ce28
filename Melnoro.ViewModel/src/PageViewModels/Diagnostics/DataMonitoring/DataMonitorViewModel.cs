/*
 * Polls a controller's RDU log file for one channel and shows its records as a growing list. Show
 * or Refresh starts a scan loop. A receive-file command is pushed to the command manager; its
 * completion parses the downloaded bytes, appends only new records, and pushes the next command.
 * Hide, Cleanup or a shutdown message stops the loop and cancels the pending command. _guard
 * protects the scan flag, the pending command and the last parsed log, and record additions are
 * marshalled to the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Grid;
using Grid.Logic;
using Grid.Commands;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Melnoro.ViewModel.Messages;
using Melnoro.Model.KP;
using Melnoro.Model.KP.Channels;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.Services.Commands;
using Melnoro.Model.Services;
using Melnoro.CfgFiles.Rdulog;
using NLog;

namespace Melnoro.ViewModel.PageViewModels.Diagnostics.DataMonitoring
{
	public class DataMonitorViewModel : PageViewModel
	{
		private readonly object _guard;
		private bool _scanning;

		private readonly Controller _controller;
		private readonly ChannelPU _channel;
		private readonly ICommandManager _commandManager;
		private readonly IAddressSpace _addressSpace;

		private IObjectCommand _scanCommand;

		private bool _error;

		/// <summary>
		/// Last non-empty parsed log; null until the first one arrives, which is what
		/// ReadingFirstData reports.
		/// </summary>
		private List<RduLog.Record> _rduLog;
		private readonly ObservableCollection<DataViewModel> _records;
		/// <summary>
		/// Numbering keeps increasing across polls and is never reset, so rows stay numbered in
		/// arrival order.
		/// </summary>
		private int _recordNumber;
		private readonly Workspace _workspace;
		private readonly KP_HotReserveType _hotReserveType;

		public DataMonitorViewModel(IMessenger messenger, Controller controller, ChannelPU channel,
			ICommandManager commandManager, IAddressSpace addressSpace, Workspace workspace,
			KP_HotReserveType hotReserveType)
			: base(messenger)
		{
			if (controller == null)
				throw new ArgumentNullException("controller");

			_controller = controller;

			if (channel == null)
				throw new ArgumentNullException("channel");

			_channel = channel;

			if (commandManager == null)
				throw new ArgumentNullException("commandManager");

			_commandManager = commandManager;

			if (addressSpace == null)
				throw new ArgumentNullException("addressSpace");

			_addressSpace = addressSpace;

			if (workspace == null)
				throw new ArgumentNullException("workspace");

			_workspace = workspace;

			_guard = new object();
			_records = new ObservableCollection<DataViewModel>();
			_hotReserveType = hotReserveType;

			MessengerInstance.Register<ShutdownNotifyMessage>(this, OnShutdown);
		}

		internal override PageID ID
		{
			get { return PageID.DataMonitor; }
		}

		public override bool FunctionSupported(TagID tagID = TagID.None)
		{
			return tagID == Function;
		}

		public override TagID Function
		{
			get { return TagID.DataExchange; }
		}

		public override void NavigateTo(IObjectBase @object, PropertyType? propertyType = null)
		{
		}

		public override void Show()
		{
			base.Show();
			Refresh();
		}

		/// <summary>
		/// Scanning starts before base.Refresh; StartScan does nothing when a scan is already
		/// running.
		/// </summary>
		public override void Refresh()
		{
			StartScan();
			base.Refresh();
		}

		public override void Hide()
		{
			StopScan();
			base.Hide();
		}

		public override void Cleanup()
		{
			StopScan();
			base.Cleanup();
		}

		public bool Error
		{
			get { return _error; }
			set
			{
				if (_error == value)
					return;

				_error = value;
				RaisePropertyChanged(() => Error);
			}
		}

		public IEnumerable<DataViewModel> Records
		{
			get { return _records; }
		}

		public bool ReadingFirstData
		{
			get { return _rduLog == null; }
		}

		void OnShutdown(ShutdownNotifyMessage msg)
		{
			StopScan();
		}

		/// <summary>
		/// A second call while scanning returns at once, so there is at most one receive command in
		/// flight.
		/// </summary>
		void StartScan()
		{
			lock (_guard)
			{
				if (_scanning)
					return;

				_scanning = true;
				PushScanCommand();
			}
		}

		/// <summary>
		/// _scanning is checked again under the lock because StopScan may have run since the last
		/// completion. The command is created and its handler attached inside the lock, but it is
		/// pushed outside it.
		/// </summary>
		private void PushScanCommand()
		{
			IObjectCommand command = null;
			lock (_guard)
			{
				if (!_scanning)
					return;

				command = CommandFactory.CreateRecieveFileCommand(_addressSpace,
					_controller.Agent.Object, LogName);

				command.Completed += OnScanComplete;
				_scanCommand = command;
			}

			//We need to inform the controller that it's a service 
			//stream for the dual server.

			var commandManager = _commandManager as CommandManager;
			// Only the concrete CommandManager takes the hot-reserve type; other ICommandManager
			// implementations get the command without it.
			if (commandManager != null)
				commandManager.SetHotReserveType(_hotReserveType);
			
			_commandManager.PushCommand(command);
		}

		/// <summary>
		/// The pending command is taken under the lock and cancelled outside it. Because _scanning
		/// is already false, a completion arriving late is ignored by OnScanComplete.
		/// </summary>
		void StopScan()
		{
			IObjectCommand command = null;
			lock (_guard)
			{
				if (!_scanning)
					return;

				_scanning = false;

				if (_scanCommand != null)
				{
					command = _scanCommand;
					_scanCommand = null;
				}
			}

			if (command != null)
			{
				_commandManager.CancelCommand(command);
			}
		}

		void OnScanComplete(object sender, ObjectCommandCompleteEventArgs e)
		{
			IObjectCommand command;
			lock (_guard)
			{
				if (!_scanning)
					return;

				// Completions of commands that are no longer pending are dropped.
				if (e.Command != _scanCommand)
					return;

				// Error reflects only the most recent completed command.
				Error = _scanCommand.Result != CommandResult.Successed;

				command = _scanCommand;
				_scanCommand = null;
			}

			// Missing result data falls back to an empty array. The next command is pushed whether
			// or not this one succeeded, so polling continues after errors.
			var logData = command.ResultData.Get(PropertyType.C_PropType_Configuration_Data, new byte[0]);
			ParseLogData(logData);

			PushScanCommand();
		}

		void ParseLogData(byte[] logData)
		{
			try
			{
				FileCache.SaveFile(_controller, LogName, logData);

				// The bytes are decoded with code page 1251 and split on '\n' before being parsed
				// into records.
				var rduLog = RduLog.Parse(System.Text.Encoding.GetEncoding(1251).GetString(logData).Split('\n'))
					.ToList();

				// New records are found by comparing against the previous log, so this happens
				// before _rduLog is replaced.
				ProccessRecords(rduLog, _rduLog);

				// An empty parse keeps the previous log, so the next comparison still has a last
				// known record.
				if (rduLog.Count > 0)
				{
					lock (_guard)
					{
						_rduLog = rduLog;
					}

					RaisePropertyChanged(
						() => ReadingFirstData);
				}
			}
			catch (Exception ex)
			{
				LogManager.GetCurrentClassLogger().Error(ex,
					string.Format("Сбой при обработке файла отладки '{0}'", LogName));
			}
		}

		/// <summary>
		/// Appends the records of newLog that come after the last record of the previous log. For
		/// example, if the previous log ends with R and the new log is [A, R, B, C], the backward
		/// search finds R at j=1, sets i=2, and appends B and C. If R is absent, i stays 0 and the
		/// whole new log is appended. If R is the last element, i equals Count and nothing is
		/// added.
		/// </summary>
		void ProccessRecords(List<RduLog.Record> newLog, List<RduLog.Record> rduLog)
		{
			if (rduLog == null || !rduLog.Any())
			{
				// With no previous records every parsed record is appended, on the UI thread.
				DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
				{
					foreach (RduLog.Record record in newLog)
					{
						_records.Add(new DataViewModel(_recordNumber++, record, _controller));
					}
				}));
				return;
			}

			RduLog.Record lastExist = rduLog.Last();

			int i = 0;
			for (int j = newLog.Count - 1; j >= 0; j--)
			{
				if (lastExist.Equals(newLog[j]))
				{
					i = j + 1;
					break;
				}
			}
			if (i >= newLog.Count)
				return;

			DispatcherHelper.UIDispatcher.Invoke(new Action(() =>
			{
				while (i < newLog.Count)
				{
					_records.Add(new DataViewModel(_recordNumber++, newLog[i], _controller));
					++i;
				}
				;
			}));
		}

		/// <summary>
		/// Built from the channel's section number: section 2 gives "/ram/rdu2.log.txt". The same
		/// name is used for the download and for the local cache save.
		/// </summary>
		string LogName
		{
			get { return string.Format("{0}/rdu{1}.log.txt", "/ram", _channel.NumberSection); }
		}
	}
}
