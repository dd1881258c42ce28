/*
 * Offers a single button that saves the address space. The command is created on first access and
 * cached. It can run only while the access level allows the Service function, and its action runs
 * through CommandViewModel.RunSlowOperation, which calls TrySaveAddressSpace.
 */
using GalaSoft.MvvmLight;
using Grid;
using CommonServiceLocator;
using NLog;
using Melnoro.Model.Services;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.Utils;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Common.Strings.Properties;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Models;


namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	internal class ServiceGroupViewModel : GroupViewModelBase
	{
		/// <summary>
		/// Группа, включающая в себя команды "сохранение БВ"
		/// </summary>
		public ServiceGroupViewModel()
		{
			// No design-mode check is made here, so the button and its command are built in the
			// designer as well.
			Title = Resources.Service;
			var items = new ObservableCollection<ViewModelBase>();

			items.Add(ButtonGroupViewModel.Create(
						  ButtonViewModel.Create(Resources.SaveAddressSpace, SaveAddressSpaceCommand, null, "/Melnoro.View;component/Images/Large/Save.png")
				));
			Items = items;
		}

		#region Save address space

		private ICommand _saveAddressSpaceCommand;

		public ICommand SaveAddressSpaceCommand
		{
			get { return _saveAddressSpaceCommand ?? (_saveAddressSpaceCommand = new MelnoroCommand(SaveAddressSpace, () => ServiceLocator.Current.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.Service))); }
		}

		private void SaveAddressSpace()
		{
			CommandViewModel.RunSlowOperation("Идет сохранение адресного пространства", TrySaveAddressSpace);
		}

		/// <summary>
		/// Сохранить адресное пространство
		/// </summary>
		private void TrySaveAddressSpace()
		{
			// Access is checked again at run time, so the save is skipped if the level no longer
			// permits it.
			if (!ServiceLocator.Current.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.Service))
				return;

			try
			{
				// The audit record is written only if closing the storage does not throw. Any
				// exception is shown to the user and logged, not rethrown.
				ViewModelLocator.Instance.IoC.GetInstance<IAddressSpaceStorage>().Close();
				ServiceLocator.Current.GetInstance<IAudit>().AddRecord("Сохранено адресное пространство", null);
			}
			catch (Exception ex)
			{
				DialogServiceExtentions.ShowError("Сбой при попытке сохранить пространство: " + ex.Message, null);
                LogManager.GetCurrentClassLogger().Error(ex, "Сбой при попытке сохранить пространство");
			}
		}

		#endregion
	}
}
