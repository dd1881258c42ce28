/*
 * Backs the logon dialog: it lists the users from the IAccessLevel service registered in SimpleIoc
 * and preselects the last user who logged on. It holds the password and warning text, and offers
 * two commands, one opening the password-reset window and one opening the reset-token dialog.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Common.Strings;
using Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.Models;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Strings;

namespace Melnoro.ViewModel.DialogViewModels
{
    public class LogonDialogViewModel : ViewModelBase
    {
        readonly IAccessLevel accessLevel;
        ICommand resetPasswordDialog;
        ICommand generateResetTokenDialog;

        /// <summary>
        /// IAccessLevel must be registered before construction. If the last logon name matches no
        /// one, the first user is selected, or null when the list is empty.
        /// </summary>
        public LogonDialogViewModel()
        {
            accessLevel = SimpleIoc.Default.GetInstance<IAccessLevel>();
            // Selection is by Username only; if several users share a name, the first one wins.
            CurrentUser = Users.FirstOrDefault(u => u.Username == accessLevel.LastLogonUsername)
                ?? Users.FirstOrDefault();
        }

        /// <summary>
        /// Read from the service on every access, not copied.
        /// </summary>
        public IEnumerable<User> Users
        {
            get { return accessLevel.Users; }
        }

        public User CurrentUser { get; set; }

        private string password = string.Empty;
        /// <summary>
        /// Kept as a plain string, with empty as its starting value.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        public string Warning { get; set; }



        public ICommand ResetPasswordDialog
        {
            get
            {
                // Created on first access and reused on later ones.
                return resetPasswordDialog
                    ?? (resetPasswordDialog = new MelnoroCommand(
                        () =>
                        {
                            var isolatedStorageService = SimpleIoc.Default.GetInstance<IsolatedStorageService>();
                            // The reset view model and its service share this one crypt service
                            // and the same storage service instance.
                            var cryptService = new CryptService(Secrets.ResetPasswordKey, Secrets.ResetPasswordIV, 16);
                            var resetPasswordViewModel = new ResetPasswordViewModel(
                                new ResetPasswordService(cryptService, new XmlService(), isolatedStorageService),
                                cryptService,
                                isolatedStorageService);
                            // Config passes the NeedClose property name as AutoClosePropertyName
                            // for the window.
                            Service.ShowWindowWithoutButtons(
                                resetPasswordViewModel,
                                "Восстановление доступа",
                                new Config
                                {
                                    AutoClosePropertyName = "NeedClose"
                                });
                            
                        }
                    ));
            }
        }

        public ICommand GenerateResetTokenDialog
        {
            get
            {
                return generateResetTokenDialog
                    ?? (generateResetTokenDialog = new MelnoroCommand(
                        () =>
                        {
                            // The personal token was encrypted by the reset dialog with the same
                            // key and IV, so the generator decrypts it with them.
                            var cryptService = new CryptService(Secrets.ResetPasswordKey, Secrets.ResetPasswordIV, 16);
                            var generateResetTokenViewModel = new GenerateResetTokenViewModel(cryptService);
                            // Opens modally with no owner and only an OK button.
                            Service.ShowModal(null, generateResetTokenViewModel, "Токен сброса пароля", System.Windows.MessageBoxButton.OK);
                        }
                    ));
            }
        }
    }
}
