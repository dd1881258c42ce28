/*
 * Lets the user choose a time range and any of five power-quality journal kinds, then ask the
 * selected controller to prepare them and read them back. Both commands resolve the first selected
 * agent controller through the service locator, and choose the main or reserve path from its
 * selection state. Upload writes the range and a journal mask as parameters 1550–1552, then polls
 * status parameter 1553. View reads each ticked journal as a device file and parses it into
 * Records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using lib60870;
using CommonServiceLocator;
using Melnoro.IKPBasis.IEC60870;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP.Objects;
using Melnoro.Model.Services;
using Melnoro.Model.Services.IEC60870;
using Melnoro.Model.Services.Journals;
using Melnoro.ViewModel.Main;
using Melnoro.ViewModel.Utils;
using Kaitai;
using Valnevia.Melnoro.Journals;

namespace Melnoro.ViewModel.PageViewModels.Journals
{
	/// <summary>
	/// Requests a device power-quality journal over the telecontrol link and polls for its status.
	/// View reads the ticked journals from the device into Records.
	/// </summary>
	public class PkeJournalViewModel : ViewModelBase
	{
		/// <summary>
		/// Both default to the moment of construction. Their setters raise no change notification,
		/// so changes made from code are not seen by bindings.
		/// </summary>
		private DateTime _start = DateTime.Now;
		private DateTime _end = DateTime.Now;

		public DateTime Start
		{
			get { return _start; }
			set { _start = value; }
		}

		public DateTime End
		{
			get { return _end; }
			set { _end = value; }
		}

		/// <summary>
		/// These flags drive both SelectedJournals (for View) and the mask that Upload writes.
		/// </summary>
		public bool IsDiff { get; set; }
		public bool IsFreq { get; set; }
		public bool IsSin { get; set; }
		public bool IsSymm { get; set; }
		public bool IsRms { get; set; }

		private ICommand _viewCommand;
		public ICommand ViewCommand
		{
			// Created lazily on first access and then reused.
			get { return _viewCommand ?? (_viewCommand = new MelnoroCommand(View)); }
		}

		private ICommand _uploadCommand;
		public ICommand UploadCommand
		{
			get { return _uploadCommand ?? (_uploadCommand = new MelnoroCommand(Upload)); }
		}

		private ICollection _records;

		/// <summary>
		/// Записи прочитанных журналов ПКЭ (View).
		/// </summary>
		public ICollection Records
		{
			get { return _records; }
			private set
			{
				_records = value;
				RaisePropertyChanged("Records");
			}
		}

		/// <summary>
		/// Отмеченные журналы ПКЭ (номера файлов устройства).
		/// </summary>
		public IEnumerable<JournalType> SelectedJournals
		{
			get
			{
				if (IsDiff) yield return JournalType.PkeDiff;
				if (IsFreq) yield return JournalType.PkeFreq;
				if (IsSin) yield return JournalType.PkeSin;
				if (IsSymm) yield return JournalType.PkeSymm;
				if (IsRms) yield return JournalType.PkeRms;
			}
		}

		/// <summary>
		/// Читает отмеченные журналы ПКЭ, подготовленные устройством по Upload, и собирает их
		/// записи в Records; журнал, который не прочитался, прерывает просмотр с сообщением.
		/// </summary>
		private void View()
		{
			var controller = Locator().GetInstance<ViewModelState>().GetFirstSelectedAgentController();
			// Reads go to the reserve channel when the selected controller is the reserve one,
			// otherwise to the main controller; Upload makes the same choice.
			var hot = Locator().GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;
			var records = new List<object>();
			// Journals are read in the order Diff, Freq, Sin, Symm, Rms, and their items are
			// appended into one list. The first failed read returns before Records is assigned, so
			// items already read are discarded and Records keeps its previous value.
			foreach (var type in SelectedJournals)
			{
				byte[] data;
				if (!IECConnectionService.ReadFile(controller as AgentControllerIEC, (int)type, hot, out data))
				{
					DialogServiceExtentions.ShowError("Неудача");
					return;
				}
				// The raw file bytes are parsed through a KaitaiStream into a PkeJournal, and its
				// Items are appended.
				records.AddRange(new PkeJournal(new KaitaiStream(data)).Items);
			}
			// A new list replaces the old one, and the setter raises the change notification.
			Records = records;
		}

		private void Upload()
		{
			var controller = Locator().GetInstance<ViewModelState>().GetFirstSelectedAgentController();
			var parStart = new ParamVariant();
			var parEnd = new ParamVariant();
			var parLog = new ParamVariant();

			// Seconds since 1970-01-01, truncated to int; for example 1970-01-02 00:00 gives
			// 86400. The DateTime is not converted between time zones first.
			parStart.SetValue((int)_start.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
			parEnd.SetValue((int)_end.Subtract(new DateTime(1970, 1, 1)).TotalSeconds);
			// GetMask takes the flags in the order Freq, Diff, Sin, Symm, Rms, which differs from
			// the order in SelectedJournals.
			parLog.SetValue((uint)JournalsReader.GetMask(IsFreq, IsDiff, IsSin, IsSymm, IsRms));

			var par = new Dictionary<int, ParamVariant> {{1550, parStart}, {1551, parEnd}, {1552, parLog}};

			var hot = Locator().GetInstance<ControllersListViewModel>().IsSelectedReserveController(controller) ? KP_HotReserveType.Reserve : KP_HotReserveType.MainController;

			if(IECConnectionService.WriteParameters(controller as AgentControllerIEC, hot, par))
			{
				// Status parameter 1553 is polled with survey type Pev.
				var thisRequest = new Dictionary<int, TypeSurvey> {{1553, TypeSurvey.Pev}};
				// Up to 10 polls, 300 ms apart, run on the calling thread and block it for up to
				// about 3 seconds. Status 2 shows "ok" and stops. Status 0 shows an error, but
				// polling continues. Any other status just waits. If status 2 never arrives, the
				// method ends without a message.
				for(var i = 0; i < 10; i++)
				{
					IDictionary<int, ParamVariant> requestedParams;
					string erorr;
					IECConnectionService.ReadParameters(controller as AgentControllerIEC, hot, thisRequest, out requestedParams, out erorr);
					if(!string.IsNullOrEmpty(erorr))
					{
						DialogServiceExtentions.ShowError(erorr);
						return;
					}
					
					ParamVariant temp;
					requestedParams.TryGetValue(1553, out temp);
					if(temp.ToInt() == 2)
					{
						DialogServiceExtentions.MessageBox("ok", "", MessageBoxButton.OK, MessageBoxImage.None, MessageBoxResult.OK);
						return;
					}
					if(temp.ToInt() == 0)
					{
						DialogServiceExtentions.ShowError("Операция не началась");
					}
					System.Threading.Thread.Sleep(300);
				}
			}
			else
			{
				DialogServiceExtentions.ShowError("Неудача");
			}
		}
		
		/// <summary>
		/// Shorthand for the global service locator used by both commands.
		/// </summary>
		private IServiceLocator Locator()
		{
			return ServiceLocator.Current;
		}
	}
}
