/*
 * Builds the devices ribbon group as one button group with four buttons: Add, Remove, Search and
 * device templates. Their commands come from CommandViewModel through the service locator, and in
 * the designer the group is left empty.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using Grid;
	using Melnoro.ImportExport;
	using Melnoro.Model.KP;
	using Melnoro.ViewModel.PageViewModels;
	using Melnoro.ViewModel.PageViewModels.Service;
	using Strings = global::Common.Strings.Properties.Resources;

	public class DevicesGroupViewModel : GroupViewModelBase
	{
		#region Constructors

		public DevicesGroupViewModel()
		{
			Title = Strings.DevicesGroup;

			if (IsInDesignMode)
			{
				Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
				return;
			}

			var items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
			// Add and Remove are built with CreateWithHelp and share ShowHelp as their help
			// command, while Search and templates have none. The templates button passes null for
			// the small image and uses the large one at ButtonSize.Large.
			items.Add(ButtonGroupViewModel.Create(new ButtonViewModel[]{
				 ButtonViewModel.CreateWithHelp(Strings.Add, AddCommand,ShowHelp,"/Melnoro.View;component/Images/Small/Add.png"),
				 ButtonViewModel.CreateWithHelp(Strings.Remove,RemoveCommand,ShowHelp,"/Melnoro.View;component/Images/Small/Remove.png"),
				 ButtonViewModel.Create(Strings.Search,  SearchCommand,"/Melnoro.View;component/Images/Small/FindController.png"),			 
				 ButtonViewModel.Create(Melnoro.Strings.Properties.Resources.TemplatesIU, TemplatesIUCommand,null, "/Melnoro.View;component/Images/Large/Device.png",ButtonSize.Large)
			 }));

			Items = items;
		}

		#endregion

		#region Commands

		public System.Windows.Input.ICommand AddCommand => Service.GetInstance<CommandViewModel>().AddDeviceCommand;

		public System.Windows.Input.ICommand RemoveCommand => Service.GetInstance<CommandViewModel>().DeleteCommand;

		public System.Windows.Input.ICommand SearchCommand => Service.GetInstance<CommandViewModel>().SearchControllerCommand;

		public System.Windows.Input.ICommand TemplatesIUCommand => Service.GetInstance<CommandViewModel>().TemplatesIUCommand;
		#endregion

		/// <summary>
		/// Help command shared by Add and Remove, resolved from CommandViewModel's
		/// Help_DirectConnection on each read.
		/// </summary>
		public System.Windows.Input.ICommand ShowHelp => Service.GetInstance<CommandViewModel>().Help_DirectConnection;
	}
}
