using GalaSoft.MvvmLight;
using Melnoro.Function.KP;
using Melnoro.Model.KP;
using Melnoro.Strings.Properties;
using Melnoro.ViewModel.Commands;
using Melnoro.ViewModel.PageViewModels;
using Melnoro.ViewModel.PageViewModels.Service;
using Melnoro.ViewModel.Properties;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Melnoro.ViewModel.Main.Ribbon.Groups
{
	/// <summary>
	/// Controller service buttons. On a Linux controller only the restart button remains.
	/// </summary>
	public class ControllerServiceGroupViewModel : GroupViewModelBase
	{

		#region Members

		private readonly IEnumerable<ButtonViewModel> _allItems;

        #endregion

		public ControllerServiceGroupViewModel()
		{
			Title = Strings.Properties.Resources.ControlGroup;
			Items = new ObservableCollection<ViewModelBase>();
			// The design-time path leaves _allItems null and Items empty.
			if (!IsInDesignMode)
			{
				_allItems = new List<ButtonViewModel>
				{
					ButtonViewModel.Create("Обновить системные настройки", UpdateSystemSettingsCommand,
						"/Melnoro.View;component/Images/Small/Save.png"),
					ButtonViewModel.CreateWithHelp(
						Resources.RestartController, RestartCommand, Help_RestartCommand,
						"/Melnoro.View;component/Images/Small/Restart.png", size: ButtonSize.Medium),
					ButtonViewModel.CreateWithHelp(
						Resources.Terminal, ShowTerminalCommand, Help_ShowTerminalCommand,
						"/Melnoro.View;component/Images/Small/Terminal.png", size: ButtonSize.Medium),
					ButtonViewModel.CreateWithHelp(
						Melnoro.Strings.Properties.Resources.SetTime, SetTimeCommand, Help_SetTimeCommand,
						"/Melnoro.View;component/Images/Small/clock_x16.png", size: ButtonSize.Medium),
					ButtonViewModel.CreateWithHelp(
						Melnoro.Strings.Properties.Resources.ChangePasswordChannel, ChangePasswordChannelCommand,
						Help_ChangePasswordChannelCommand, "/Melnoro.View;component/Images/Small/Refresh.png", size: ButtonSize.Medium),
					ButtonViewModel.CreateWithHelp(
						Melnoro.Strings.Properties.Resources.ChangePasswordCP, ChangePasswordCpCommand,
						Help_ChangePasswordCpCommand, "/Melnoro.View;component/Images/Small/Refresh.png", size: ButtonSize.Medium),
					ButtonViewModel.Create(global::Common.Strings.Properties.Resources.CEETimeSettings, SetCEETimeCommand,
						"/Melnoro.View;component/Images/Small/clock_x16.png"),
				};
				// The list is built once, so later selection changes do not refilter it.
				Init();
			}
		}

		#region Команды сервисного меню

		/// <summary>
		/// Команда "Обновить системные настройки"
		/// </summary>
		public ICommand UpdateSystemSettingsCommand
		{
			get { return Service.GetInstance<ConfigViewModel>().UpdateSystemSettingsCommand; }
		}

        /// <summary>
        /// Команда "Перезагрузка контроллера"
        /// </summary>
        public ICommand RestartCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().RestartCommand; }
        }

        /// <summary>
        /// Команда "Терминал"
        /// </summary>
        public ICommand ShowTerminalCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().ShowTerminalCommand; }
        }

		/// <summary>
		/// Команда "Установка времени"
		/// </summary>
		public ICommand SetTimeCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().SetTimeCommand; }
		}

        /// <summary>
        /// Команда "Изменение пароля каналов ПР200"
        /// </summary>
        public ICommand ChangePasswordChannelCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().ChangePasswordChannelCommand; }
        }

		/// <summary>
		/// Команда "Изменение пароля доступа к настройкам"
		/// </summary>
		public ICommand ChangePasswordCpCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().ChangePasswordCpCommand; }
		}

		/// <summary>
		/// Установка времени для коммутатора ML
		/// </summary>
		public ICommand SetCEETimeCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().CEETimeSettingsCommand; }
		}

		/// <summary>
		/// Команда "Сбросить в заводские настройки"
		/// </summary>
		public ICommand FactoryConfigCommand
		{
			// Not placed in _allItems, so it has no button in this group.
			get { return Service.GetInstance<ServiceViewModel>().FactoryConfigCommand; }
		}

        /// <summary>
        /// Команда вывода справки для "Перезагрузка контроллера"
        /// </summary>
        public ICommand Help_RestartCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().Help_RestartCommand; }
        }

        /// <summary>
        /// Команда вывода справки для "Терминал"
        /// </summary>
        public ICommand Help_ShowTerminalCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().Help_ShowTerminalCommand;  }
        }

		/// <summary>
		/// Команда вывода справки для "Сбросить в заводские настройки"
		/// </summary>
		public ICommand Help_FactoryConfigCommand
		{
			// It is not attached to any button here.
			get { return Service.GetInstance<ServiceViewModel>().Help_FactoryConfigCommand; }
		}

        /// <summary>
        /// Команда вывода справки для "Установка времени"
        /// </summary>
        public ICommand Help_SetTimeCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().Help_SetTimeCommand; }
        }

		/// <summary>
		/// Команда вывода справки для "Изменение пароля доступа к настройкам"
		/// </summary>
		public ICommand Help_ChangePasswordCpCommand
		{
			get { return Service.GetInstance<ServiceViewModel>().Help_ChangePasswordCpCommand; }
		}

        /// <summary>
        /// Команда вывода справки для "Изменение пароля каналов ПР200"
        /// </summary>
        public ICommand Help_ChangePasswordChannelCommand
        {
            get { return Service.GetInstance<ServiceViewModel>().Help_ChangePasswordChannelCommand; }
        }

		#endregion

		/// <summary>
		/// Unlike the other groups, this one reads SelectedController from the base class instead
		/// of working out the controller here.
		/// </summary>
		private void Init()
		{
			var nonLinuxItems = new List<ButtonViewModel>();
            // A null controller keeps all seven buttons.
            if (SelectedController != null && SelectedController.OnLinux())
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
			Items.Clear();
			// All kept buttons go into a single button group.
			Items.Add(ButtonGroupViewModel.Create(nonLinuxItems.ToArray()));
		}
		
		private bool NotInLinuxCommand(ICommand command)
		{
			// Six of the seven commands are hidden on Linux, leaving only restart. Any new command
			// added to _allItems shows on Linux unless it is listed here.
			return !command.Equals(UpdateSystemSettingsCommand)
			    && !command.Equals(SetCEETimeCommand)
			    && !command.Equals(SetTimeCommand)
			    && !command.Equals(ChangePasswordChannelCommand)
			    && !command.Equals(ChangePasswordCpCommand)
			    && !command.Equals(ShowTerminalCommand);
		}
	}
}
