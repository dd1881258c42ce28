/*
 * Builds the modules ribbon group as one button group with two small buttons, Add and Remove. They
 * are bound to CommandViewModel's module commands, and in the designer the group is left empty.
 */
namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	using Grid;
	using Melnoro.ImportExport;
	using Melnoro.Model.KP;
	using Strings = global::Common.Strings.Properties.Resources;

	public class ModulesGroupViewModel : GroupViewModelBase
	{
		#region Constructors

		public ModulesGroupViewModel()
		{
			Title = Melnoro.Strings.Properties.Resources.ModulesGroup;

			if (IsInDesignMode)
			{
				Items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
				return;
			}

			var items = new System.Collections.ObjectModel.ObservableCollection<GalaSoft.MvvmLight.ViewModelBase>();
			// Both commands are read once here, so the buttons keep the command objects
			// CommandViewModel exposed when the group was constructed.
			items.Add(ButtonGroupViewModel.Create(new ButtonViewModel[]{
				 ButtonViewModel.Create(Strings.Add, AddCommand, "/Melnoro.View;component/Images/Small/Add.png"),
				 ButtonViewModel.Create(Strings.Remove,RemoveCommand,"/Melnoro.View;component/Images/Small/Remove.png")
			 }));

			Items = items;
		}

		#endregion

		#region Commands

		/// <summary>
		/// Each command property resolves CommandViewModel from the service locator on every read.
		/// </summary>
		public System.Windows.Input.ICommand AddCommand => Service.GetInstance<CommandViewModel>().AddModuleCommand;

		public System.Windows.Input.ICommand RemoveCommand => Service.GetInstance<CommandViewModel>().RemoveModuleCommand;

		#endregion
	}
}
