/*
 * Drives a two-step access-recovery dialog. Create makes a new 1024-bit RsaKeys pair, stores it
 * under the name "ResetPassword" through ResetPasswordService, and shows its encrypted public key
 * as PersonalToken. Reset later takes a base64 ResetToken and accepts it only if the stored
 * private key can decrypt it. It then deletes the stored keys, drops the user named
 * "Администратор" from the access list, audits the result and shuts the application down. The
 * constructor reloads saved keys, so a pending request survives a restart. The keys field is the
 * shared state that PersonalToken and the two flags derive from, so every change to it must be
 * followed by PersonalTokenChanged.
 */
namespace Melnoro.ViewModel.DialogViewModels
{
    using GalaSoft.MvvmLight.Ioc;
    using CommonServiceLocator;
    using Melnoro.Model.Models;
    using Melnoro.Model.Services;
    using Melnoro.Model.Services.AccessLevel;
    using Melnoro.Model.Services.Audit;
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;

    public class ResetPasswordViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// Text pasted by the user. When it is null or empty, IsResetTokenDefined stays false and
        /// Reset fails with "Invalid tokens".
        /// </summary>
        private string resetToken;

        private ICommand reset;
        private ICommand goBack;
        private ICommand create;
        /// <summary>
        /// Null until keys are loaded or created. While it is null, PersonalToken is empty and
        /// HasRequestBeenCreated is false.
        /// </summary>
        private RsaKeys keys;
        private bool needClose = false;

        public bool NeedClose
        {
            get { return needClose; }
            set
            {
                needClose = value;
                // Notifies a bound view when GoBack sets this to true.
                this.RaisePropertyChanged("NeedClose");
            }
        }

        private readonly IsolatedStorageService isolatedStorageService;
        private readonly ResetPasswordService resetPasswordService;
        private readonly CryptService cryptService;

        public ResetPasswordViewModel(ResetPasswordService resetPasswordService, CryptService cryptService, IsolatedStorageService isolatedStorageService)
        {
            this.resetPasswordService = resetPasswordService;
            this.cryptService = cryptService;
            this.isolatedStorageService = isolatedStorageService;
            try
            {
                // Keys are taken and the token notifications raised only when Load reports
                // success. A thrown exception is shown as an error and leaves keys null, so the
                // dialog opens in the not-yet-created state.
                if (this.resetPasswordService.Load("ResetPassword", out RsaKeys k))
                {
                    keys = k;
                    this.PersonalTokenChanged();
                }
            }
            catch (Exception e)
            {
                Dialogs.Service.ShowError(e.Message);
            }
        }

        public string PersonalToken
        {
            get
            {
                if (keys != null)
                {
                    // Recomputed on every read: the public key bytes go through
                    // CryptService.Encrypt and are then base64-encoded, with nothing cached.
                    return Convert.ToBase64String(cryptService.Encrypt(keys.PublicKey.Key));
                }
                else return string.Empty;
            }
        }

        public string ResetToken
        {
            get { return resetToken; }
            set
            {
                resetToken = value;
                this.RaisePropertyChanged("ResetToken");
                // IsResetTokenDefined derives from ResetToken, so it is notified together with it.
                this.RaisePropertyChanged("IsResetTokenDefined");
            }
        }

        public bool HasRequestBeenCreated => !IsPersonalTokenNotDefined;

        public bool IsResetTokenDefined => !string.IsNullOrEmpty(ResetToken);

        public bool IsPersonalTokenNotDefined => string.IsNullOrEmpty(PersonalToken);

        public ICommand Reset
        {
            get
            {
                return reset ?? (reset = new MelnoroCommand(() =>
                {
                    var audit = SimpleIoc.Default.GetInstance<IAudit>();
                    var userId = global::Common.Strings.Properties.Resources.AccessRecovery;
                    try
                    {
                        // An empty PersonalToken also covers keys being null, which guards the
                        // keys.PrivateKey access below.
                        if (string.IsNullOrEmpty(PersonalToken) || string.IsNullOrEmpty(ResetToken))
                            throw new Exception("Invalid tokens");
                        // Text that is not valid base64 throws here and reaches the outer catch.
                        // The user then sees that exception's own message rather than "Wrong reset
                        // token."
                        var data = Convert.FromBase64String(ResetToken);
                        try
                        {
                            // The decrypted bytes are discarded. The call only checks that the
                            // token matches the stored private key, and any failure becomes "Wrong
                            // reset token."
                            keys.PrivateKey.Decrypt(data);
                        }
                        catch
                        {
                            throw new Exception("Wrong reset token.");
                        }
                        // Removing the stored keys means that after the restart the constructor
                        // finds no pending request.
                        isolatedStorageService.DeleteFile("ResetPassword");
                        var accessLevel = ServiceLocator.Current.GetInstance<IAccessLevel>();
                        // Replaces the user list with a filtered sequence that leaves out the
                        // entry with exactly this username.
                        accessLevel.Users = accessLevel.Users.Where(u => u.Username != "Администратор");
                        var admin = accessLevel.Users;
                        audit.AddRecord("Выполнен сброс пароля", userId);
                        Dialogs.Service.MessageBox("Необходимо перезапустить программу.", userId, MessageBoxButton.OK);
                        // The restart message is modal and comes before the shutdown, so the user
                        // sees it first.
                        Application.Current.Shutdown();
                    }
                    catch(Exception e)
                    {
                        // Every failure above, including the token checks, is audited and shown.
                        // Nothing is rolled back, so a failure after DeleteFile leaves the stored
                        // keys already deleted.
                        audit.AddRecord("Не удалось сбросить пароль.", userId);
                        Dialogs.Service.ShowError(e.Message);
                    }
                }));
            }
        }

        public ICommand GoBack
        {
            get { return goBack ?? (goBack = new MelnoroCommand(() => { NeedClose = true; })); }
        }

        public ICommand Create
        {
            get
            {
                return create ?? (create = new MelnoroCommand(() =>
                {
                    var audit = SimpleIoc.Default.GetInstance<IAudit>();
                    var userId = global::Common.Strings.Properties.Resources.AccessRecovery;
                    try
                    {
                        // The new pair replaces any earlier keys in memory, so a PersonalToken
                        // issued before no longer matches.
                        keys = new RsaKeys(1024);
                        // Raised before Save, so the new token is displayed even when Save then
                        // throws and the error path runs.
                        PersonalTokenChanged();
                        resetPasswordService.Save("ResetPassword", keys);
                        audit.AddRecord("Создан персональный токен", userId);
                    }
                    catch(Exception e)
                    {
                        audit.AddRecord("Не удалось создать персональный токен.", userId);
                        Dialogs.Service.ShowError(e.Message);
                    }
                }));
            }
        }

        /// <summary>
        /// Refreshes all three token-derived bindings at once. Both the constructor and Create call
        /// it after changing keys.
        /// </summary>
        public void PersonalTokenChanged()
        {
            this.RaisePropertyChanged("PersonalToken");
            this.RaisePropertyChanged("HasRequestBeenCreated");
            this.RaisePropertyChanged("IsPersonalTokenNotDefined");
        }
    }
}
