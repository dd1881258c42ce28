/*
 * Changes the system password of the controller currently selected in the workspace, for either
 * its main or its reserve unit. The constructor finds the controller from the first selected
 * controller object. CanChangePassword validates the two fields and keeps ErrorMessage in step
 * with them. ChangePassword sends the change, stores the new password on the agent and shuts down
 * the existing command-line session.
 */
using System.Linq;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using Grid;
using CommonServiceLocator;
using Melnoro.CfgFiles;
using Melnoro.IKPBasis;
using Melnoro.IKPBasis.KP;
using Melnoro.Model.KP;
using Melnoro.Model.Services;
using Melnoro.ViewModel.Utils;
using CommonResources = Common.Strings.Properties.Resources;

namespace Melnoro.ViewModel.DialogViewModels
{
	public class ChangePasswordCpViewModel : ViewModelBase
	{
		ICommand _changeSystemPasswordCommand;

		readonly AgentController _agent;
		readonly KitNumber _kit;

		#region Properties

		public string NewPassword { get; set; }

		public string ConfirmNewPassword { get; set; }

		public string ErrorMessage { get; private set; }

		public ICommand ChangeSystemPasswordCommand
		{
			get { return _changeSystemPasswordCommand ?? (_changeSystemPasswordCommand = new MelnoroCommand(ChangePassword, CanChangePassword)); }
		}

		#endregion Properties

		#region Ctors

		public ChangePasswordCpViewModel(KitNumber kit)
		{
			// Takes the first selected object that is a controller, then the workspace controller
			// that owns it.
			var item = ServiceLocator.Current.GetInstance<ViewModelState>().SelectedObjects.FirstOrDefault(o => o.IsController());
			var workspace = ServiceLocator.Current.GetInstance<Workspace>();
			var controller = workspace.ControllerByObject(item);

			_agent = controller.Agent;
			_kit = kit;
		}

		#endregion Ctors

		#region Methods

		bool CanChangePassword()
		{
			// Empty fields disable the command without any error text, so the dialog stays quiet
			// until both fields are filled in.
			if (string.IsNullOrEmpty(NewPassword) || string.IsNullOrEmpty(ConfirmNewPassword))
			{
				ErrorMessage = string.Empty;
				RaisePropertyChanged("ErrorMessage");
				return false;
			}

			if (!NewPassword.Equals(ConfirmNewPassword))
			{
				ErrorMessage = CommonResources.PasswordsDoNotMatch;
				RaisePropertyChanged("ErrorMessage");
				return false;
			}
			else if (NewPassword.Length < 3)
			{
				// The minimum length is 3: "ab" is rejected as too simple, and "abc" is accepted
				// once it matches its confirmation.
				ErrorMessage = CommonResources.PasswordIsSimple;
				RaisePropertyChanged("ErrorMessage");
				return false;
			}

			ErrorMessage = string.Empty;
			RaisePropertyChanged("ErrorMessage");
			return true;
		}

		void ChangePassword()
		{
			bool result = false;
			switch (_kit)
			{
				case KitNumber.FirstDevice:
					result = ControllerUtilsViewModels.ChangePassword(_agent, NewPassword, KP_HotReserveType.MainController);
					if (result)
					{
						// The stored password is updated only after the controller accepts the
						// change, so later connections use the new one.
						_agent.PasswordProp.Set(NewPassword);

						//нужно переподключиться к контроллеру
						CommandLineService.Shutdown(_agent.Object);
						DialogServiceExtentions.MessageBox(CommonResources.PasswordChanged, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
					break;

				// The reserve unit keeps its password in a separate agent property.
				case KitNumber.SecondDevice:
					result = ControllerUtilsViewModels.ChangePassword(_agent, NewPassword, KP_HotReserveType.Reserve);
					if (result)
					{
						_agent.PasswordReserveProp.Set(NewPassword);
						//нужно переподключиться к контроллеру
						CommandLineService.Shutdown(_agent.Object);
						DialogServiceExtentions.MessageBox(CommonResources.PasswordChanged, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK, MessageBoxImage.Asterisk);
					}
					break;
			}
			// Covers a rejected change and any kit value other than the two handled ones, because
			// result then stays false.
			if (result == false)
			{
				DialogServiceExtentions.MessageBox(CommonResources.PasswordChangingFailed, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		#endregion Methods
	}
}
