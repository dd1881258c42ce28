/*
 * Builds the firmware ribbon group with upgrade, backup and default-settings buttons, each paired
 * with a help command, all taken from ServiceViewModel. After the full list is built, Init
 * resolves the controller behind the current selection. When that controller runs on Linux, Init
 * drops the backup and default-settings buttons, so only the upgrade button remains. Filtering
 * happens once, in the constructor, so the shown buttons follow the selection at the time the
 * group is created.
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
	public class FirmwareServiceGroupViewModel : GroupViewModelBase
	{

		#region Members

		/// <summary>
		/// Full button list before platform filtering; it stays null in design mode, where Init is
		/// not called.
		/// </summary>
		private readonly IEnumerable<ButtonViewModel> _allItems;

		#endregion

		public FirmwareServiceGroupViewModel()
		{
			Title = Strings.Properties.Resources.FirmwareRibbonGroup;
			Items = new ObservableCollection<ViewModelBase>();
			if (!IsInDesignMode)
			{
				_allItems = new List<ButtonViewModel>
				{
					ButtonViewModel.CreateWithHelp(
						Resources.UpgradeFirmware, UpgradeFirmwareCommand, Help_UpgradeFirmwareCommand,
						"/Melnoro.View;component/Images/Small/UpgradeFirmware.png", size: ButtonSize.Medium),
					ButtonViewModel.CreateWithHelp(
						Resources.Backup, BackupControllersFirmwareCommand, Help_BackupControllersFirmwareCommand,
						"/Melnoro.View;component/Images/Small/Export.png", size: ButtonSize.Medium),
					ButtonViewModel.CreateWithHelp(
						Resources.DefaultSettings, DefaultConfigCommand, Help_DefaultConfigCommand,
						"/Melnoro.View;component/Images/Small/Trash.png", size:ButtonSize.Medium),
				};
				Init();
			}
        }

		#region Команды сервисного меню
        
		/// <summary>
		/// Команда "Обновить встроенное программное обеспечение"
		/// </summary>
		public ICommand UpgradeFirmwareCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().UpgradeFirmwareCommand; }
		}

		/// <summary>
		/// Команда "Сохранить прошивки на диск"
		/// </summary>
		public ICommand BackupControllersFirmwareCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().BackupControllersFirmwareCommand; }
		}

		/// <summary>
		/// Команда "Установка настроек по умолчанию"
		/// </summary>
		public ICommand DefaultConfigCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().DefaultConfigCommand; }
		}

		/// <summary>
		/// Команда вывода справки для "Запись прошивки на контроллер"
		/// </summary>
		public ICommand Help_UpgradeFirmwareCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().Help_UpgradeFirmwareCommand; }
		}

		/// <summary>
		/// Команда вывода справки для "Сохранить прошивки на диск"
		/// </summary>
		public ICommand Help_BackupControllersFirmwareCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().Help_BackupControllersFirmwareCommand; }
		}

		/// <summary>
		/// Команда вывода справки для "Установка настроек по умолчанию"
		/// </summary>
		public ICommand Help_DefaultConfigCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().Help_DefaultConfigCommand; }
		}

		#endregion

		private void Init()
		{
			var nonLinuxItems = new List<ButtonViewModel>();
			var selectedController = GetSelectedController();

			// When no controller is found, the full list is kept.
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
			// The previous contents are cleared and replaced by one button group, so Items holds
			// exactly one entry after Init.
			Items.Clear();
			Items.Add(ButtonGroupViewModel.Create(nonLinuxItems.ToArray()));
		}

		/// <summary>
		/// Returns false for the backup and default-settings commands. It compares against the
		/// command each property yields now, so a button is recognised only if ServiceViewModel
		/// returns an object equal to the one captured when the list was built.
		/// </summary>
		private bool NotInLinuxCommand(ICommand command)
		{
			return !command.Equals(BackupControllersFirmwareCommand)
				&& !command.Equals(DefaultConfigCommand);
		}

		/// <summary>
		/// Uses the first selected object or, with no selection, the server object under the
		/// address space root for ObjectConsts.G200000, then asks Workspace for the controller that
		/// owns it.
		/// </summary>
		private Controller GetSelectedController()
		{
			var selectedObject = Service.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault()
				?? Service.GetInstance<IAddressSpace>().Root(ObjectConsts.G200000, false).ServerObject();
			return Service.GetInstance<Workspace>().ControllerByObject(selectedObject);
		}
	}
}
