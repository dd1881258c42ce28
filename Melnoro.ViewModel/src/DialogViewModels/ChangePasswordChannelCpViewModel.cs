/*
 * Changes or resets the password of one of eight communication channels through a command-line
 * session. The chosen channel index and access-level name become a command string, which is sent
 * via CommandLineService, and the reply is checked for a success marker. A message box then
 * reports the outcome. CanChangePassword is both the validator and the source of ErrorMessage, and
 * it runs again before a change is sent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using CommonServiceLocator;
using NLog;
using Melnoro.CfgFiles;
using Melnoro.CfgFiles.Common.Lorap;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.ViewModel.Utils;
using Melnoro.Strings.Properties;
using System.IO;
using CommonResources = Common.Strings.Properties.Resources;
using System.Windows.Forms;
using Melnoro.Model.Models;
using AccessLevel = Melnoro.CfgFiles.Common.Lorap.AccessLevel;

namespace Melnoro.ViewModel.DialogViewModels
{
	public class ChangePasswordChannelCpViewModel : ViewModelBase
	{
		ICommand _changePasswordCommand;
		ICommand _defaultPasswordCommand;
		string _errorMessage;
		int _selectedUserName;
		int _selectedLevel;

		readonly Dictionary<string, AccessLevel> _levels;

		/// <summary>
		/// Compared against the upper-cased reply, so the device's casing of this text does not
		/// matter.
		/// </summary>
		const string SuccessCommandResult = "CHANGE PASS: OK";
		private readonly HelpIndex _helpIndex;

		public void ShowHelp(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Only F1 opens help, and the topic id is the numeric value of the HelpIndex set in
			// the constructor.
			if (e.Key == Key.F1)
			{
				var indexInt = (int)_helpIndex;
				Help.ShowHelp(null, Path.Combine(Properties.Settings.Default.DocPath, Properties.Settings.Default.HelpFileName), HelpNavigator.TopicId, indexInt.ToString());
			}
		}

		#region Properties

		public string OldPassword { get; set; }

		public string NewPassword { get; set; }

		public string RepeatPassword { get; set; }

		public IEnumerable<string> UserNames { get; set; }

		public IEnumerable<string> Levels => _levels.Keys;

		public ChangePasswordChannelCpViewModel()
		{
			_selectedUserName = _selectedLevel = 0;
			// A channel's position in this list plus one is the number sent to the device, so
			// index 0 means channel 1 and index 7 means channel 8.
			UserNames = new[] { "Канал связи #K1", "Канал связи #K2", "Канал связи #K3", "Канал связи #K4", "Канал связи #K5", "Канал связи #K6", "Канал связи #K7", "Канал связи #K8" };

			_levels = new Dictionary<string, AccessLevel>
			{
				{"Низкий", AccessLevel.Low},
				{"Высокий", AccessLevel.Medium},
				{"Полный", AccessLevel.High},
			};

			// Defaults to the last entry, index 2, which maps to AccessLevel.High.
			_selectedLevel = _levels.Count - 1;

			_helpIndex = HelpIndex.ControllerAuthorizationParameters;
		}

		public string ErrorMessage
		{
			get { return _errorMessage; }
			set { 
				_errorMessage = value;
				RaisePropertyChanged("ErrorMessage");
			}
		}

		public ICommand ChangePasswordCommand
		{
			get { return _changePasswordCommand ?? (_changePasswordCommand = new MelnoroCommand(ChangePassword, CanChangePassword)); }
		}

		public ICommand DefaultPasswordCommand
		{
			// Reset is enabled only when the current access level allows the controller password
			// reset function, and it needs no typed passwords.
			get { return _defaultPasswordCommand ?? (_defaultPasswordCommand = new MelnoroCommand(DefaultPassword, () => ServiceLocator.Current.GetInstance<IAccessLevel>().AllowedFunction(FuncAccessUser.ControllerPasswordReset))); }
		}

		public int SelectedUserName
		{
			get { return _selectedUserName; }
			set
			{
				_selectedUserName = value;
				RaisePropertyChanged("UserNames");
			}
		}

		public int SelectedLevel
		{
			get { return _selectedLevel; }
			set
			{
				_selectedLevel = value;
				RaisePropertyChanged("Levels");
			}
		}

		#endregion Properties

		#region Methods

		/// <summary>
		/// Called by the command on every requery, so it also refreshes the error text.
		/// </summary>
		bool CanChangePassword()
		{
			// All three fields must be non-empty and the new password must equal its repeat. For
			// example, old "a", new "b" and repeat "b" passes, while a blank old password fails
			// even when the new ones match.
			if (string.Equals(NewPassword, RepeatPassword) && !string.IsNullOrEmpty(NewPassword) && !string.IsNullOrEmpty(RepeatPassword) && !string.IsNullOrEmpty(OldPassword))
			{
				ErrorMessage = string.Empty;
				return true;
			}

			ErrorMessage = CommonResources.PasswordsDoNotMatch;
			return false;
		}

		void DefaultPassword()
		{
			SendCommandChangePassword("");
		}

		void ChangePassword()
		{
			// The level is found by position: first the key at index _selectedLevel among the
			// dictionary keys, then its AccessLevel. With the default index 2 this gives the third
			// key, which is AccessLevel.High.
			var selectedLevelKey= global::System.Linq.Enumerable.ElementAt(Levels, _selectedLevel);
			var accessLevelValue = _levels[selectedLevelKey];
			SendCommandChangePassword(ModelConverterQnx.ChangePasswordChannels(_selectedUserName + 1, OldPassword, NewPassword, accessLevelValue));
		}

		void SendCommandChangePassword(string commandChangePassword = "")
		{
			// An empty or whitespace argument means reset, so the default-password command for the
			// selected channel is built and validation is skipped. Any other command is validated
			// again and abandoned with an error box if the fields no longer pass.
			if (string.IsNullOrWhiteSpace(commandChangePassword))
			{
				commandChangePassword = ModelConverterQnx.DefaultPasswordChannels(_selectedUserName + 1);
			}
			else if (!CanChangePassword())
			{
				DialogServiceExtentions.MessageBox(ErrorMessage, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			string resultCommandLine = string.Empty;
			try
			{
				// A thrown exception is logged and leaves the reply empty, which leads to the
				// failure message below.
				resultCommandLine = CommandLineService.ExecuteCommandLine(Strings.Properties.Resources.ChangePasswordCP, commandChangePassword);
			} catch (System.Exception ex){ LogManager.GetCurrentClassLogger().Error(ex); }

			if (resultCommandLine.ToUpper().Contains(SuccessCommandResult))
				DialogServiceExtentions.MessageBox(CommonResources.PasswordChanged, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK, MessageBoxImage.Asterisk);
			else
				DialogServiceExtentions.MessageBox(CommonResources.PasswordChangingFailed, Strings.Properties.Resources.ChangePasswordCP, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		#endregion Methods
	}
}
