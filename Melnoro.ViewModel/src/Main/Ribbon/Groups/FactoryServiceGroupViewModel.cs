/*
 * Builds a factory ribbon group whose buttons create a boot flash disk, upgrade firmware by the
 * factory route and reset to factory settings. Each button is given the command that
 * ServiceViewModel exposes at construction time, and the group holds no other state.
 */
using GalaSoft.MvvmLight;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Properties;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	public class FactoryServiceGroupViewModel : GroupViewModelBase
	{
		public FactoryServiceGroupViewModel()
		{
			Title = Resources.FactoryGroup;
			// In the designer only an empty list is set, and ServiceViewModel is never resolved.
			if (IsInDesignMode)
			{
				Items = new ObservableCollection<ViewModelBase>();
				return;
			}

			var items = new ObservableCollection<ViewModelBase>();
			// All three buttons go into one button group. The first two pass ButtonSize.Medium
			// explicitly, while the reset button uses the factory method's default size.
			items.Add(ButtonGroupViewModel.Create(
				ButtonViewModel.Create(Resources.CreateFlashDisk, CreateFlashDiskCommand, "/Melnoro.View;component/Images/Small/UpgradeFirmware.png", null, ButtonSize.Medium),
				ButtonViewModel.Create(Resources.UpgradeFirmware, UpgradeFirmwareCommand, "/Melnoro.View;component/Images/Small/UpgradeFirmware.png", null, ButtonSize.Medium),
				ButtonViewModel.Create(Resources.FactorySettings, FactoryConfigCommand, "/Melnoro.View;component/Images/Small/Trash.png")));
			Items = items;
		}

		#region Команды сервисного меню

		/// <summary>
		/// Команда "Сбросить в заводские настройки"
		/// </summary>
		public ICommand FactoryConfigCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().FactoryConfigCommand; }
		}

		/// <summary>
		/// Команда "Прошить взаимодействующий контроллер по диску"
		/// </summary>
		public ICommand UpgradeFirmwareCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().UpgradeFirmwareByFactoryCommand; }
		}

		/// <summary>
		/// Команда "Создать загрузочный диск"
		/// </summary>
		public ICommand CreateFlashDiskCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().CreateFlashDiskCommand; }
		}

		#endregion
	}
}
