/*
 * Builds the reports ribbon group with five export buttons whose commands all come from
 * ServiceViewModel. Init then looks up the controller behind the current selection. If that
 * controller runs on Linux, Init leaves out the diagnostics collection button, so four buttons
 * remain. The check happens only in the constructor, so the button set follows the selection at
 * creation time.
 */
using GalaSoft.MvvmLight;
using Grid;
using Melnoro.Function.KP;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	public class ReportServiceViewModel : GroupViewModelBase
	{
		#region private fields

		/// <summary>
		/// Unfiltered button list; it is null in design mode, where Init is skipped.
		/// </summary>
		private readonly IEnumerable<ButtonViewModel> _allItems;

		#endregion

		public ReportServiceViewModel()
		{
			Title = Strings.Properties.Resources.Reports;
			Items = new ObservableCollection<ViewModelBase>();
			if (!IsInDesignMode)
			{
				// The list order is the display order, and filtering keeps it.
				_allItems = new List<ButtonViewModel>
				{
					ButtonViewModel.Create(Resources.ReportSystemCompCommand, ReportSystemCompCommand, "/Melnoro.View;component/Images/Small/Export.png"),
					ButtonViewModel.Create(Resources.ReportAddrCompCommand, ReportAddressCommand, "/Melnoro.View;component/Images/Small/Export.png"),
					ButtonViewModel.Create(Resources.ReportMeasuresCommand, ReportMeasuresCommand, "/Melnoro.View;component/Images/Small/Export.png"),
                    ButtonViewModel.Create(Resources.AddressingComparison, AddressingComparisonCommand, "/Melnoro.View;component/Images/Small/Export.png"),
                    ButtonViewModel.Create(Resources.SaveDiagnosticsInfo, CollectDiagnosticsInfoCommand, "/Melnoro.View;component/Images/Small/Export.png"),
                };
				Init();
			}
		}

		#region Команды сервисного меню

		/// <summary>
		/// Команда "Отчет о конфигурации контроллера"
		/// </summary>
		public ICommand ReportSystemCompCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().ReportSystemCompCommand; }
		}

		/// <summary>
		/// Команда "Отчет о конфигурации измерений об-та"
		/// </summary>
		public ICommand ReportMeasuresCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().ReportMeasuresCommand; }
		}

		/// <summary>
		/// Команда "Адресная привязка"
		/// </summary>
		public ICommand ReportAddressCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().ReportAddressCommand; }
		}

        /// <summary>
        /// Команда "Сравнение измерений"
        /// </summary>
        public ICommand AddressingComparisonCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().AddressingComparisonCommand; }
        }

        /// <summary>
        /// Команда "Сохранить информацию о диагностике"
        /// </summary>
        public ICommand CollectDiagnosticsInfoCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().CollectDiagnosticsInfoCommand; }
        }

	    #endregion

		private void Init()
		{
			var nonLinuxItems = new List<ButtonViewModel>();
			var selectedController = GetSelectedController();
            
            // A null controller, or one not on Linux, keeps all five buttons.
            if (selectedController != null && selectedController.OnLinux())
			{
				foreach (var itemViewModel in _allItems)
				{
					if (NotInLinuxCommand(itemViewModel.Command))
						nonLinuxItems.Add(itemViewModel);
				}
			}
			else
			{
				nonLinuxItems.AddRange(_allItems);
			}
			// Items is cleared first and then receives a single button group, so repeated calls do
			// not stack groups.
			Items.Clear();
			Items.Add(ButtonGroupViewModel.Create(nonLinuxItems.ToArray()));
		}

        /// <summary>
        /// Only CollectDiagnosticsInfoCommand is rejected. The match uses Equals against the
        /// command the property returns at this moment, so it depends on ServiceViewModel handing
        /// out an equal object each time.
        /// </summary>
        private bool NotInLinuxCommand(ICommand command)
        {
            return !command.Equals(CollectDiagnosticsInfoCommand);
        }

		/// <summary>
		/// Falls back to the server object under the address space root for ObjectConsts.G200000
		/// when nothing is selected, then maps that object to its controller through Workspace.
		/// </summary>
		private Controller GetSelectedController()
		{
			var selectedObject = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault() 
				?? Service.GetInstance<IAddressSpace>().Root(ObjectConsts.G200000, false).ServerObject();
			return Service.GetInstance<Workspace>().ControllerByObject(selectedObject);
		}
	}
}
