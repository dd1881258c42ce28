/*
 * Builds the developer-mode ribbon group from five large buttons. They read the configuration from
 * the cache, write the configuration and the accounting configuration to the cache, open the tune
 * dialog and request a journal over DLMS. Their commands come from CommandViewModel and
 * ConfigViewModel through the service locator, and in the designer the group is left empty.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using Melnoro.ViewModel.PageViewModels;

	public class DeveloperGroupViewModel : GroupViewModelBase
	{
		#region Constructors

		public DeveloperGroupViewModel()
		{
			Title = "Режим разработчика";

			if (IsInDesignMode)
			{
				Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
				return;
			}

			// Each command property is read once while the list is built, so every button keeps
			// the command object resolved at construction.
			Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>
			{
				ButtonViewModel.Create("Прочитать из кэша", ReadConfigFromCacheCommand,
					null, "/Melnoro.View;component/Images/Large/Read.png", ButtonSize.Large),
				ButtonViewModel.Create("Записать в кэш", WriteConfigToCacheCommand,
					null, "/Melnoro.View;component/Images/Large/Save.png", ButtonSize.Large),
				ButtonViewModel.Create("Записать в кэш Учет", WriteAccountingConfigToCacheCommand,
					null, "/Melnoro.View;component/Images/Large/Save.png", ButtonSize.Large),
				ButtonViewModel.Create("Tune", TuneDialogCommand,
					null, "/Melnoro.View;component/Images/Large/connect.png", ButtonSize.Large),
				ButtonViewModel.Create("Запрос журнала по DLMS", TestReadDLMSJournalCommand,
					null, "/Melnoro.View;component/Images/Large/Read.png", ButtonSize.Large),
			};
		}

		#endregion

		#region Commands

		/// <summary>
		/// Every command property below resolves its view model from the service locator on each
		/// read. Some properties expose a member under a different name, for example
		/// ShowDevelopCommand as ShowAddressSpaceCommand.
		/// </summary>
		public System.Windows.Input.ICommand TuneDialogCommand => Service.GetInstance<CommandViewModel>().TuneDialogCommand;

		public System.Windows.Input.ICommand ShowAddressSpaceCommand => Service.GetInstance<CommandViewModel>().ShowDevelopCommand;

		public System.Windows.Input.ICommand RemoteWebCommand => Service.GetInstance<CommandViewModel>().RemoteWebCommand;

		public System.Windows.Input.ICommand ReadConfigFromCacheCommand => Service.GetInstance<ConfigViewModel>().ReadConfigFromCacheCommand;

		/// <summary>
		/// Returns ConfigViewModel.WriteCommandToCache, which is the command behind the
		/// write-to-cache button.
		/// </summary>
		public System.Windows.Input.ICommand WriteConfigToCacheCommand => Service.GetInstance<ConfigViewModel>().WriteCommandToCache;

		public System.Windows.Input.ICommand WriteAccountingConfigToCacheCommand => Service.GetInstance<ConfigViewModel>().WriteAccountingConfigCommandToCache;

		public System.Windows.Input.ICommand TestReadDLMSJournalCommand => Service.GetInstance<ConfigViewModel>().TestReadDLMSJournalCommand;

		#endregion
	}
}
