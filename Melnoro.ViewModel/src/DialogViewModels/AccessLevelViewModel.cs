/*
 * Lets the user view and edit the user list held by the IAccessLevel service: renaming users,
 * adding and removing users, changing or resetting passwords, and switching individual
 * FuncAccessUser permission bits. The constructor copies the service's users into observable
 * objects and selects the "Администратор" account. Every edit works on those copies. Changes reach
 * the service only when a command assigns the whole list back to _accessLevel.Users. Renames,
 * additions and removals are also written to the audit log under the Users resource group.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.Models;
using Melnoro.Model.Observables;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommonServiceLocator;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.Properties;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class AccessLevelViewModel : ViewModelBase
    {
        /// <summary>
        /// Each command is built lazily on its first get and then cached in these fields.
        /// </summary>
        private ICommand _updateCommand, _resetPasswordCommand, _addUserCommand, _removeUserCommand;
        /// <summary>
        /// Holds observable copies of the service's users, and the UI binds to this list. Adding to
        /// or removing from it does not change the service until the list is assigned to
        /// _accessLevel.Users.
        /// </summary>
        private readonly IList<UserObservable> _users;
        private UserObservable _selectedUser;
        private readonly IAccessLevel _accessLevel;
        private readonly HelpIndex _helpIndex;
        private readonly IAudit _audit;
        private readonly string _auditGroupName;
        /// <summary>
        /// Picks the message colour: true after a successful reset or change, false after a failed
        /// attempt.
        /// </summary>
        private bool _applyAction;

        public AccessLevelViewModel()
        {
            _accessLevel = SimpleIoc.Default.GetInstance<IAccessLevel>();
            // Each user becomes a new UserObservable, so bound edits change these copies rather
            // than the service's own user objects.
            var users = _accessLevel.Users.Select(u => new UserObservable
            {
                Password = u.Password,
                Permissions = u.Permissions,
                Username = u.Username
            });
            _users = new ObservableCollection<UserObservable>(users);
            // If there is no user named "Администратор", the setter ignores the null result and
            // the selection stays unset.
            SelectedUser = Users.FirstOrDefault(u => u.Username == "Администратор");
            _helpIndex = HelpIndex.UserRights;
            _audit = ServiceLocator.Current.GetInstance<IAudit>();
            _auditGroupName = global::Common.Strings.Properties.Resources.Users;
        }

        public IList<UserObservable> Users
        {
            get { return _users; }
        }

        public UserObservable SelectedUser
        {
            get { return _selectedUser; }
            set
            {
                // A null value or the same reference is ignored. A real change refreshes every
                // bound flag and clears the password inputs and the message.
                if (value == null || _selectedUser == value) return;
                _selectedUser = value;
                RaiseProperties();
            }
        }

        public string Username
        {
            get { return _selectedUser.Username; }
            set
            {
                // A rename needs a selection and a non-null name. The reserved "Администратор"
                // name can never be renamed from or to. The name must also differ from the current
                // one and match no existing username exactly, so a clash is silently ignored.
                if (_selectedUser != null && value != null && _selectedUser.Username != "Администратор" &&
                    value != "Администратор" && _selectedUser.Username != value &&
                    !Users.Any(u => u.Username == value))
                {
                    var oldUsername = _selectedUser.Username;
                    _selectedUser.Username = value;
                    // The rename changes only the observable copy. The service sees it the next
                    // time a command assigns Users.
                    RaisePropertyChanged(() => Users);
                    RaisePropertyChanged(() => SelectedUser);
                    RaisePropertyChanged(() => isUserAdvanced);
                    RaisePropertyChanged(() => IsOldPasswordNotEmpty);
                    _audit.AddRecord(
                        "Изменено имя пользователя с " +
                        oldUsername + " на " + _selectedUser.Username,
                        _auditGroupName);
                }
            }
        }

        /// <summary>
        /// These are bound to the password boxes, and ClearPasswords empties them after each
        /// attempt.
        /// </summary>
        public string PasswordOld { get; set; }
        public string PasswordNew { get; set; }
        public string PasswordRepeat { get; set; }
        public string Message { get; set; }

        public bool IsOldPasswordNotEmpty
        {
            // True when the selected user has a non-empty password. With no selection, the
            // null-conditional gives null, which is not equal to 0, so the result is true.
            get { return SelectedUser?.Password.Length != 0; }
        }

        public Brush ForegroundMessage
        {
            // Green after a successful action, red after a rejected one.
            get { return _applyAction ? Brushes.Green : Brushes.Red; }
        }

        public bool AllowChangeFunctions
        {
            get
            {
                // Permission checkboxes can be edited only for a user other than "Администратор",
                // and only while the service allows ConfFunction.
                return EditableUsername && _accessLevel.AllowedFunction(FuncAccessUser.ConfFunction);
            }
        }

        public bool EditableUsername
        {
            // The reserved account can't be renamed here, and RemoveUserCommand uses this flag as
            // its can-execute check.
            get { return _selectedUser.Username != "Администратор"; }
        }

        public bool ChangePassword
        {
            // Each of these flag properties maps one FuncAccessUser bit of the selected user.
            // Setters neither raise change events nor push the list to the service.
            get { return AllowedFunction(FuncAccessUser.User); } // User
            set { SetFunction(value, FuncAccessUser.User); } // User
        }

        public bool isUserAdvanced
        {
            // True only for the user named exactly "Продвинутый".
            get { return _selectedUser.Username == "Продвинутый" ? true : false; }
        }

        public bool ResetPassword
        {
            get { return AllowedFunction(FuncAccessUser.ResetPassword); } //ResetPassword
            set { SetFunction(value, FuncAccessUser.ResetPassword); } //ResetPassword
        }

        public bool ReadController
        {
            get { return AllowedFunction(FuncAccessUser.ReadController); }
            set { SetFunction(value, FuncAccessUser.ReadController); }
        }

        public bool WriteController
        {
            get { return AllowedFunction(FuncAccessUser.WriteController); }
            set { SetFunction(value, FuncAccessUser.WriteController); }
        }

        public bool SetTimeController
        {
            get { return AllowedFunction(FuncAccessUser.SetTimeRange); }
            set { SetFunction(value, FuncAccessUser.SetTimeRange); }
        }

        public bool ConsoleController
        {
            get { return AllowedFunction(FuncAccessUser.Console); }
            set { SetFunction(value, FuncAccessUser.Console); }
        }

        public bool UpdateSoftController
        {
            get { return AllowedFunction(FuncAccessUser.UpdateSoftControllers); }
            set { SetFunction(value, FuncAccessUser.UpdateSoftControllers); }
        }

        public bool ShutdownController
        {
            get { return AllowedFunction(FuncAccessUser.OffController); }
            set { SetFunction(value, FuncAccessUser.OffController); }
        }

        public bool FactoryController
        {
            get { return AllowedFunction(FuncAccessUser.FactoryController); }
            set { SetFunction(value, FuncAccessUser.FactoryController); }
        }

        public bool UsersConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.ConfUsers); }
            set { SetFunction(value, FuncAccessUser.ConfUsers); }
        }

        public bool PasswordConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.ConfPassword); }
            set { SetFunction(value, FuncAccessUser.ConfPassword); }
        }

        public bool AuditConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.ConfAudit); }
            set { SetFunction(value, FuncAccessUser.ConfAudit); }
        }

        public bool ImportConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.Import); }
            set { SetFunction(value, FuncAccessUser.Import); }
        }

        public bool ChangeSpaceConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.ConfSpaceChange); }
            set { SetFunction(value, FuncAccessUser.ConfSpaceChange); }
        }

        public bool TemplatesIuConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.ConfTemplatesIU); }
            set { SetFunction(value, FuncAccessUser.ConfTemplatesIU); }
        }

        public bool FunctionsConfigurator
        {
            get { return AllowedFunction(FuncAccessUser.ConfFunction); }
            set { SetFunction(value, FuncAccessUser.ConfFunction);}
        }

        public ICommand ResetPasswordCommand
        {
            get
            {
                // Blanks the selected user's password and pushes the list to the service. The
                // command can run only while the logged-in user is "Администратор".
                return _resetPasswordCommand ?? (_resetPasswordCommand = new MelnoroCommand(() =>
                {
                    _applyAction = true;
                    _selectedUser.Password = "";
                    _accessLevel.Users = _users;
                    Message = "Пароль удалён.";
                    ClearPasswords();
                    RaisePropertyChanged(() => ForegroundMessage);
                    RaisePropertyChanged(() => Message);
                    RaisePropertyChanged(() => IsOldPasswordNotEmpty);
                }, () => _accessLevel.CurrentUser.Username == "Администратор"));
            }
        }

        public ICommand ChangeCommand
        {
            get
            {
                return _updateCommand ?? (_updateCommand = new MelnoroCommand(() =>
                {
                    _applyAction = false;
                    // The old password must match exactly. Only then is the new password checked
                    // for being non-empty and for matching the repeat entry.
                    if (_selectedUser.Password != PasswordOld)
                    {
                        Message = "Старый пароль введен неверно";
                        ClearPasswords();
                    }
                    else if (string.IsNullOrEmpty(PasswordNew) || PasswordNew != PasswordRepeat)
                    {
                        // The old password is kept, so the user only has to type the new one
                        // again.
                        if (string.IsNullOrEmpty(PasswordNew))
                        {
                            Message = "Новый пароль не введен";
                            PasswordRepeat = string.Empty;
                            RaisePropertyChanged(() => PasswordRepeat);
                        }
                        else
                        {
                            // Both new-password fields are cleared on a mismatch, but the old
                            // password is kept.
                            Message = "Повторный ввод пароля неверный";
                            PasswordNew = PasswordRepeat = string.Empty;
                            RaisePropertyChanged(() => PasswordNew);
                            RaisePropertyChanged(() => PasswordRepeat);
                        }
                    }
                    else
                    {
                        _applyAction = true;
                        _selectedUser.Password = PasswordNew;
                        _accessLevel.Users = Users;
                        Message = "Пароль изменен";
                        ClearPasswords();
                    }
                    // These run in every branch, so the colour, the text and the password flag
                    // always reflect the outcome.
                    RaisePropertyChanged(() => ForegroundMessage);
                    RaisePropertyChanged(() => Message);
                    RaisePropertyChanged(() => IsOldPasswordNotEmpty);
                }));
            }
        }

        public ICommand AddUserCommand
        {
            get
            {
                return _addUserCommand ?? (_addUserCommand = new MelnoroCommand(() =>
                {
                    // The generator gets the base name "Пользователь" and all current usernames to
                    // compare against.
                    var uniqueService = new UniqueService();
                    var u = new UserObservable
                    {
                        Username = uniqueService.Generate("Пользователь", Users.Select(x => x.Username)),
                        Password = "",
                        Permissions = FuncAccessUser.WriteController |
                            FuncAccessUser.ReadController | FuncAccessUser.ConfSpaceChange |
                            FuncAccessUser.Import | FuncAccessUser.ConfTemplatesIU |
                            FuncAccessUser.OffController
                    };
                    _users.Add(u);
                    _accessLevel.Users = Users;
                    // The setter already calls RaiseProperties for the new user, so the
                    // notifications that follow repeat it.
                    SelectedUser = u;
                    RaisePropertyChanged(() => Users);
                    RaisePropertyChanged(() => SelectedUser);
                    RaisePropertyChanged(() => Username);
                    RaiseProperties();
                    _audit.AddRecord("Добавлен пользователь " + u.Username, _auditGroupName);
                }));
            }
        }

        public ICommand RemoveUserCommand
        {
            get
            {
                return _removeUserCommand ?? (_removeUserCommand = new MelnoroCommand(() =>
                {
                    // The user is captured before removal, because the audit record needs its name
                    // after SelectedUser moves on.
                    var oldSelectedUser = SelectedUser;
                    _users.Remove(SelectedUser);
                    // Selection falls back to the first remaining user. The can-execute check
                    // keeps "Администратор" from being removed.
                    SelectedUser = Users.First();
                    _accessLevel.Users = Users;
                    RaisePropertyChanged(() => Users);
                    RaisePropertyChanged(() => SelectedUser);
                    RaiseProperties();
                    _audit.AddRecord("Удален пользователь " + oldSelectedUser.Username, _auditGroupName);
                },
                    () => EditableUsername));
            }
        }

        public void ShowHelp(object sender, KeyEventArgs e)
        {
            // Only F1 opens help. The topic id is the integer value of HelpIndex.UserRights,
            // passed as a string.
            if (e.Key == Key.F1)
                System.Windows.Forms.Help.ShowHelp(null, Path.Combine(Settings.Default.DocPath,
                    Settings.Default.HelpFileName),
                    System.Windows.Forms.HelpNavigator.TopicId, ((int)_helpIndex).ToString());
        }

        /// <summary>
        /// Sets or clears one bit on the observable copy only. For example, with Read|Write,
        /// SetFunction(false, WriteController) leaves just Read.
        /// </summary>
        private void SetFunction(bool value, FuncAccessUser func)
        {
            if (value)
                SelectedUser.Permissions |= func;
            else
                SelectedUser.Permissions &= ~func;
        }

        /// <summary>
        /// HasFlag is true only when every bit of permission is set on the selected user.
        /// </summary>
        private bool AllowedFunction(FuncAccessUser permission)
        {
            return SelectedUser.Permissions.HasFlag(permission);
        }

        /// <summary>
        /// Called on every selection change and after add or remove. It refreshes every dependent
        /// binding, then resets the message and the password inputs.
        /// </summary>
        private void RaiseProperties()
        {
            RaisePropertyChanged(() => FunctionsConfigurator);
            RaisePropertyChanged(() => UsersConfigurator);
            RaisePropertyChanged(() => PasswordConfigurator);
            RaisePropertyChanged(() => AuditConfigurator);
            RaisePropertyChanged(() => ImportConfigurator);
            RaisePropertyChanged(() => TemplatesIuConfigurator);
            RaisePropertyChanged(() => ChangeSpaceConfigurator);
            RaisePropertyChanged(() => WriteController);
            RaisePropertyChanged(() => ReadController);
            RaisePropertyChanged(() => UpdateSoftController);
            RaisePropertyChanged(() => SetTimeController);
            RaisePropertyChanged(() => ChangePassword);
            RaisePropertyChanged(() => FactoryController);
            RaisePropertyChanged(() => ConsoleController);
            RaisePropertyChanged(() => ShutdownController);
            RaisePropertyChanged(() => ResetPassword);
            RaisePropertyChanged(() => isUserAdvanced);
            RaisePropertyChanged(() => AllowChangeFunctions);
            RaisePropertyChanged(() => EditableUsername);
            RaisePropertyChanged(() => Username);
            Message = string.Empty;
            RaisePropertyChanged(() => Message);
            RaisePropertyChanged(() => IsOldPasswordNotEmpty);

            ClearPasswords();
        }

        private void ClearPasswords()
        {
            // Chained assignment: all three inputs get string.Empty before the notifications
            // below.
            PasswordRepeat = PasswordOld = PasswordNew = string.Empty;
            RaisePropertyChanged(() => PasswordOld);
            RaisePropertyChanged(() => PasswordNew);
            RaisePropertyChanged(() => PasswordRepeat);
        }
    }
}
