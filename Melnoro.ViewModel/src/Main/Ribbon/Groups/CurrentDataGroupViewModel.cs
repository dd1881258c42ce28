/*
 * Builds the data-request ribbon group in the constructor from the tags of the selected
 * controller, and Items is set nowhere else in this class. A controller without mbR_Job_CP gets an
 * empty group. With mboAdapter_CP_XIP it gets start, stop, charts and phasor buttons bound to
 * CurrentMeteringsMainViewModel. With mboAdapter_CP_EnergyProfile it gets a power-profile split
 * button bound to PowerProfilesMainViewModel.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using Grid;
	using Melnoro.CfgFiles.Common;
	using Melnoro.CfgFiles.RAY;
	using Melnoro.Common.Maths;
	using Melnoro.ImportExport;
	using Melnoro.Model.KP;
	using Melnoro.ViewModel.Main.DataTracker;
	using Melnoro.ViewModel.PageViewModels;
	using Melnoro.ViewModel.PageViewModels.CurrentData.PowerProfiles;
	using Melnoro.ViewModel.PageViewModels.CurrentMeterings;
	using System.Windows;
	using System.Windows.Input;
	using Strings = global::Common.Strings.Properties.Resources;

	public class CurrentDataGroupViewModel : GroupViewModelBase
	{
		#region CurrProps

		/// <summary>
		/// Resolved through the service locator on each access. The command properties below use
		/// ?., so a null instance yields a null command.
		/// </summary>
		private CurrentMeteringsMainViewModel CurrentMeteringsVM
			=> Service.GetInstance<CurrentMeteringsMainViewModel>();

		private PowerProfilesMainViewModel PowerProfilesVM
			=> Service.GetInstance<PowerProfilesMainViewModel>();

		public CurrentDataGroupViewModel()
		{
			Title = Strings.DataRequest;
			if (IsInDesignMode)
			{
				Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
				return;
			}

			// SelectedController runs its locator lookup afresh on every access. Each tag check in
			// this constructor therefore resolves the controller again.
			if (SelectedController == null || !SelectedController.Object.CheckTag(TagID.mbR_Job_CP))
			{
				Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
				return;
			}

			var items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();

			// The two tag checks are independent. A controller with both tags gets five items: the
			// four buttons and then the split button.
			if (SelectedController.Object.CheckTag(TagID.mboAdapter_CP_XIP))
			{
				items.Add(
					 ButtonViewModel.Create(Strings.Start, StartCommand, null,
						 "/Melnoro.View;component/Images/Large/Start.png", ButtonSize.Large));
				items.Add(
					 ButtonViewModel.Create(Strings.Stop, StopCommand, null,
						 "/Melnoro.View;component/Images/Large/Stop.png", ButtonSize.Large));
				items.Add(
					 ButtonViewModel.Create(Strings.Charts, ShowChartCommand, null,
						 "/Melnoro.View;component/Images/Large/chart.png", ButtonSize.Large));
				items.Add(
					 ButtonViewModel.Create(Strings.Phasors, ShowPhasorCommand, null,
						 "/Melnoro.View;component/Images/Large/chart.png", ButtonSize.Large));
			}

			if (SelectedController.Object.CheckTag(TagID.mboAdapter_CP_EnergyProfile))
			{
				// The main action reads profiles by day, and the month and interval reads are drop
				// items. The value returned by the last chained AddDropItem is what goes into
				// items.
				items.Add(SplitButtonViewModel.Create("Профили мощности", CollectPowerProfilesByDay,
					"/Melnoro.View;component/Images/Small/Read.png", "/Melnoro.View;component/Images/Large/Read.png", ButtonSize.Large)
					.AddDropItem(ButtonViewModel.Create("За месяц", CollectPowerProfilesByMonth,
					"/Melnoro.View;component/Images/Small/Read.png"))
					.AddDropItem(ButtonViewModel.Create("За интервал", CollectPowerProfilesByInterval,
					"/Melnoro.View;component/Images/Small/Read.png")));
			}

			Items = items;
		}

		#endregion

		#region Коллекция с текущими данными

		/// <summary>
		/// Команда "Старт"
		/// </summary>
		public ICommand StartCommand => CurrentMeteringsVM?.StartCollectingCommand;

		/// <summary>
		/// Команда "Стоп"
		/// </summary>
		public ICommand StopCommand => CurrentMeteringsVM?.StopCollectingCommand;

		/// <summary>
		/// Команда "Графики"
		/// </summary>
		public ICommand ShowChartCommand => CurrentMeteringsVM?.ShowChartCommand;

		/// <summary>
		/// Команда "Векторная диаграмма"
		/// </summary>
		public ICommand ShowPhasorCommand => CurrentMeteringsVM?.ShowPhasorCommand;


		#endregion

		#region профили мощности

		/// <summary>
		/// Команда "Прочитать профили мощности"
		/// </summary>
		public ICommand CollectPowerProfilesByDay => PowerProfilesVM?.QueryPowerProfilesByDay;

		/// <summary>
		/// Drop-item command for reading profiles for a month, taken from
		/// PowerProfilesMainViewModel like the day command.
		/// </summary>
		public ICommand CollectPowerProfilesByMonth => PowerProfilesVM?.QueryPowerProfilesByMonth;

		/// <summary>
		/// Drop-item command for reading profiles over an interval, resolved the same way.
		/// </summary>
		public ICommand CollectPowerProfilesByInterval => PowerProfilesVM?.QueryPowerProfilesByInterval;
		#endregion
	}
}
