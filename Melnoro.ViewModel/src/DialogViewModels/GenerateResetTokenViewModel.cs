/*
 * Produces a reset token from a personal token the user pastes in. Running Generate decodes
 * PersonalToken from Base64 and decrypts it with the supplied CryptService. It loads the result as
 * an RSA key blob, encrypts 64 fresh random bytes with that key, and puts the Base64 of the
 * ciphertext into ResetToken. Audit records mark the start and the outcome, and any exception in
 * these steps is recorded and shown as an error instead of propagating.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Input;
using Common.Strings.Properties;
using Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.Services;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.DialogViewModels;

namespace Melnoro.ViewModel.DialogViewModels
{

    public class GenerateResetTokenViewModel : ViewModelBase
    {
        private string personalToken;
        private string resetToken;
        private ICommand generate;
        private readonly CryptService cryptService;

        public string PersonalToken
        {
            get { return personalToken; }
            set 
            { 
                personalToken = value;
                RaisePropertyChanged("PersonalToken");
            }
        }

        public string ResetToken
        {
            get { return resetToken; }
            set 
            { 
                resetToken = value;
                RaisePropertyChanged("ResetToken");
            }
        }

        public ICommand Generate
        {
            get
            {
                return generate ?? (generate = new MelnoroCommand(() =>
                    {
                        var audit = SimpleIoc.Default.GetInstance<IAudit>();
                        string descr = Resources.AccessRecovery;

                        try
                        {
                            audit.AddRecord("Начало генерации токена сброса", descr);

                            // Input that is not valid Base64 throws here and ends in the error
                            // branch, leaving ResetToken unchanged.
                            var cript64 = Convert.FromBase64String(personalToken);
                            var crypt = cript64;

                            var decipher = cryptService.Decrypt(crypt);

                            byte[] sessionData = new byte[64];

                            RandomNumberGenerator.Create().GetBytes(sessionData);

                            using(RSACryptoServiceProvider provider = new RSACryptoServiceProvider())
                            {
                                provider.ImportCspBlob(decipher);

                                // Passing false selects PKCS#1 v1.5 padding rather than OAEP, so
                                // whoever holds the private key must decrypt the token with the
                                // same padding.
                                var encryptedData = provider.Encrypt(sessionData, false);
                                // ResetToken is set only after encryption succeeds, and setting it
                                // raises its change notice.
                                ResetToken = Convert.ToBase64String(encryptedData);
                            }

                            audit.AddRecord("Токен сброса сгенерирован", descr);

                        }
                        catch (Exception ex)
                        {
                            audit.AddRecord("Не удалось сгенерировать токен сброса", descr);
                            Dialogs.Service.ShowError(ex.Message);
                        }
                    }));
            }
        }

        public GenerateResetTokenViewModel(CryptService cryptService)
        {
            this.cryptService = cryptService;
        }
    }
}
