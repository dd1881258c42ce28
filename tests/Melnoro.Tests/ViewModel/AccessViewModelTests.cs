using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight.Ioc;
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Melnoro.Model.Services.Audit;
using Melnoro.ViewModel.DialogViewModels;
using Xunit;

namespace Melnoro.Tests.ViewModel
{
    /// <summary>
    /// Users and access through the configurator's dialog view models, with the services
    /// registered in SimpleIoc the way ViewModelLocator.Init registers them. The isolated storage
    /// of the run is moved to a folder of its own (XDG_DATA_HOME), so nothing of the user's is read.
    /// </summary>
    [Collection("SimpleIoc")]
    public class AccessViewModelTests : IDisposable
    {
        private readonly string _home;
        private readonly string _oldHome;

        public AccessViewModelTests()
        {
            _oldHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            _home = Path.Combine(Path.GetTempPath(), "melnoro-access-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_home);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);

            SimpleIoc.Default.Reset();
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            // The audit journal (Melnoro.Model.Services Audit) is not in the build yet: its records are kept here.
            SimpleIoc.Default.Register<IAudit>(() => new JournalRecords());
            SimpleIoc.Default.Register(() => new IsolatedStorageService(IsolatedStorageFile.GetUserStoreForAssembly()));
            SimpleIoc.Default.Register<IAccessLevel>(() =>
            {
                // The redacted storage key stays a placeholder in the code; the test supplies its own.
                var crypt = new CryptService("test-storage-key", Encoding.ASCII.GetBytes("0123456789abcdef"), 16);
                return new AccessLevel(new StorageService(new XmlService(), crypt, SimpleIoc.Default.GetInstance<IsolatedStorageService>()));
            });
        }

        public void Dispose()
        {
            SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("protect");
            SimpleIoc.Default.GetInstance<IsolatedStorageService>().DeleteFile("LastLogonUser");
            SimpleIoc.Default.Reset();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _oldHome);
            try { Directory.Delete(_home, true); } catch (IOException) { }
        }

        private sealed class JournalRecords : IAudit
        {
            public readonly System.Collections.Generic.List<string> Texts = new System.Collections.Generic.List<string>();
            public bool Load() { return true; }
            public void AddRecord(string text, string @object = null) { Texts.Add(text); }
            public System.Collections.Generic.IEnumerable<RecordAudit> Records() { return Enumerable.Empty<RecordAudit>(); }
            public void AuthorizedUser(string username) { }
        }

        private static IAccessLevel ReloadedAccessLevel()
        {
            // A new AccessLevel reads the users back from the store, as at the next start.
            SimpleIoc.Default.Unregister<IAccessLevel>();
            var crypt = new CryptService("test-storage-key", Encoding.ASCII.GetBytes("0123456789abcdef"), 16);
            var access = new AccessLevel(new StorageService(new XmlService(), crypt, SimpleIoc.Default.GetInstance<IsolatedStorageService>()));
            SimpleIoc.Default.Register<IAccessLevel>(() => access);
            return access;
        }

        private static void StoreAdministrator(string password)
        {
            var register = new RegisterDialogViewModel { Password = password, RepeatPassword = password };
            Assert.True(register.Success);
            register.OkCommand.Execute(null);
            Assert.True(register.DialogResult);
        }

        [Fact]
        public void FirstAdministratorIsRegistered()
        {
            var mismatch = new RegisterDialogViewModel { Password = "secret", RepeatPassword = "secreT" };
            Assert.False(mismatch.Success);

            StoreAdministrator("secret");
            var access = SimpleIoc.Default.GetInstance<IAccessLevel>();
            Assert.Equal("Администратор", access.CurrentUser.Username);
            Assert.True(access.AllowedFunction(FuncAccessUser.WriteController));
            Assert.Contains("Регистрация прошла успешно", ((JournalRecords)SimpleIoc.Default.GetInstance<IAudit>()).Texts);
            Assert.Single(ReloadedAccessLevel().Users);
        }

        [Fact]
        public void LogonOffersTheLastUserAfterRestartAndChecksThePassword()
        {
            StoreAdministrator("secret");
            var access = ReloadedAccessLevel();
            Assert.Null(access.CurrentUser);
            Assert.False(access.AllowedFunction(FuncAccessUser.ReadController));
            var logon = new LogonDialogViewModel { Password = "secret" };
            // The last user logged on is offered, and the check CommandViewModel.Logon makes passes.
            Assert.Equal("Администратор", logon.CurrentUser.Username);
            Assert.Equal(logon.Password, logon.CurrentUser.Password);
            logon.Password = "wrong";
            Assert.NotEqual(logon.Password, logon.CurrentUser.Password);
            access.CurrentUser = logon.CurrentUser;
            Assert.True(access.AllowedFunction(FuncAccessUser.WriteController));
        }

        [Fact]
        public void UsersAddedInTheRightsDialogGetUniqueNamesAndAreKept()
        {
            StoreAdministrator("secret");
            var rights = new AccessLevelViewModel();
            Assert.Equal("Администратор", rights.SelectedUser.Username);
            rights.AddUserCommand.Execute(null);
            rights.AddUserCommand.Execute(null);
            Assert.Equal(new[] { "Администратор", "Пользователь", "Пользователь 1" }, rights.Users.Select(u => u.Username));

            var users = ReloadedAccessLevel().Users.ToList();
            Assert.Equal(3, users.Count);
            var added = users.Single(u => u.Username == "Пользователь 1");
            Assert.True(added.Permissions.HasFlag(FuncAccessUser.ReadController));
            Assert.False(added.Permissions.HasFlag(FuncAccessUser.ConfUsers));
        }

        [Fact]
        public void PersonalTokenIsKeptAndAnsweredWithAResetToken()
        {
            var crypt = new CryptService("test-reset-key", Encoding.ASCII.GetBytes("fedcba9876543210"), 16);
            var storage = SimpleIoc.Default.GetInstance<IsolatedStorageService>();
            var reset = new ResetPasswordViewModel(new ResetPasswordService(crypt, new XmlService(), storage), crypt, storage);
            Assert.True(reset.IsPersonalTokenNotDefined);
            reset.Create.Execute(null);
            Assert.True(reset.HasRequestBeenCreated);

            // The key pair is stored, so a dialog opened later shows a token for the same key.
            var reopened = new ResetPasswordViewModel(new ResetPasswordService(crypt, new XmlService(), storage), crypt, storage);
            Assert.Equal(crypt.Decrypt(Convert.FromBase64String(reset.PersonalToken)), crypt.Decrypt(Convert.FromBase64String(reopened.PersonalToken)));

            var generate = new GenerateResetTokenViewModel(crypt) { PersonalToken = reopened.PersonalToken };
            generate.Generate.Execute(null);
            // 64 random bytes under the 1024-bit public key of the personal token.
            Assert.Equal(128, Convert.FromBase64String(generate.ResetToken).Length);
            storage.DeleteFile("ResetPassword");
        }
    }
}
