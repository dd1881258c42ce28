/*
 * Registers an administrator account. Password and RepeatPassword update Success on every change;
 * Success is true only when the two are equal, and it starts true because both begin empty.
 * OkCommand builds a user with unlimited permissions from Username and Password and puts it at the
 * front of the access level's user list. It then records the outcome in the audit and makes the
 * new user current before setting DialogResult to true.
 */
using System;
using System.Linq;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.Models;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Audit;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class RegisterDialogViewModel : ViewModelBase
    {
        private bool dilogResult;
        private string password = string.Empty;
        private string repeatPassword = string.Empty;
        private ICommand okCommand;

        public string Username { get; set; }

        public bool Success { get; set; }

        public bool DialogResult
        {
            get { return dilogResult; }
            set 
            { 
                dilogResult = value;
                RaisePropertyChanged("DialogResult");
            }
        }

        public string Password
        {
            get { return password; }
            set 
            { 
                password = value;
                IsSuccess();
            }
        }

        public string RepeatPassword
        {
            get { return repeatPassword; }
            set 
            { 
                repeatPassword = value;
                IsSuccess();
            }
        }

        public RegisterDialogViewModel()
        {
            Username = "Администратор";
            IsSuccess();
        }

        private void IsSuccess()
        {
            // For example, with "abc" and "abd" Success is false, and once both read "abc" it is
            // true. Success has no setter logic of its own, so its notice is raised here.
            var success = Password != RepeatPassword;
            Success = !success;
            RaisePropertyChanged("Success");
        }

        public ICommand OkCommand
        {
            get
            {
                return okCommand ?? (okCommand = new MelnoroCommand(() =>
                {
                    var accessLevel = SimpleIoc.Default.GetInstance<IAccessLevel>();
                    var audit = SimpleIoc.Default.GetInstance<IAudit>();
                    try
                    {
                        var admin = new User
                        {
                            Username = Username,
                            Password = Password,
                            Permissions = FuncAccessUser.Unlimited
                        };

                        // The list is copied, extended and assigned back as a whole rather than
                        // changed in place, so the Users setter runs with the new list.
                        var users = accessLevel.Users.ToList();
                        users.Insert(0, admin);
                        accessLevel.Users = users;

                        audit.AddRecord("Регистрация прошла успешно");
                        // The new user becomes current only after the list has been stored, so a
                        // failure while storing leaves the current user unchanged.
                        accessLevel.CurrentUser = admin;
                        DialogResult = true;
                    }
                    catch (Exception ex)
                    {
                        audit.AddRecord("Ошибка регистрации");
                        Dialogs.Service.ShowError(ex.Message);
                        // After an error the error is shown and the dialog stays open, so the user
                        // can try again or cancel.
                        DialogResult = false;
                    }
                }));
            }
        }
    }
}
