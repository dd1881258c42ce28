using System;
using System.IO.IsolatedStorage;
using System.Linq;
using Melnoro.Model.Models;
using Melnoro.Model.Services.AccessLevel;
using Xunit;

namespace Melnoro.Tests.Services
{
    /// <summary>
    /// Users and access levels (Melnoro.Model.Services AccessLevel) as ViewModelLocator builds them: CryptService over
    /// a test IV, XmlService, StorageService on the user's isolated storage.
    /// </summary>
    // Same collection as AccessViewModelTests: both use the assembly's isolated store, so they must not run at once.
    [Collection("SimpleIoc")]
    public class AccessLevelTests
    {
        static Melnoro.Model.Services.AccessLevel.AccessLevel Create(IsolatedStorageFile store, byte[] iv)
        {
            var crypt = new CryptService("<ACCESS_LEVEL_STORAGE_KEY>", iv, 16);
            return new Melnoro.Model.Services.AccessLevel.AccessLevel(new StorageService(new XmlService(), crypt, new IsolatedStorageService(store)));
        }

        static void Clean(IsolatedStorageFile store)
        {
            foreach (var name in new[] { "protect", "protect.new", "LastLogonUser", "LastLogonUser.new" })
                if (store.FileExists(name)) store.DeleteFile(name);
        }

        [Fact]
        public void RegisteredAdministratorIsStoredEncryptedAndLogsOnAgain()
        {
            // a store of its own (domain scope), so the view-model tests on the assembly store run beside it
            var store = IsolatedStorageFile.GetUserStoreForDomain();
            Clean(store);
            var iv = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            try
            {
                var first = Create(store, iv);
                Assert.Empty(first.Users);
                var admin = new User { Username = "Администратор", Password = "секрет", Permissions = FuncAccessUser.Unlimited };
                var operatorUser = new User { Username = "Оператор", Password = "1", Permissions = FuncAccessUser.ReadController | FuncAccessUser.Console };
                first.Users = new[] { admin, operatorUser };
                var authorized = 0;
                first.UserAuthorized += (s, e) => authorized++;
                first.CurrentUser = operatorUser;
                Assert.Equal(1, authorized);
                Assert.True(first.AllowedFunction(FuncAccessUser.Console));
                Assert.False(first.AllowedFunction(FuncAccessUser.WriteController));

                // the file holds no plain user names
                using (var stream = store.OpenFile("protect", System.IO.FileMode.Open))
                using (var reader = new System.IO.StreamReader(stream))
                    Assert.DoesNotContain("Оператор", reader.ReadToEnd());

                var second = Create(store, iv);
                Assert.Equal("Оператор", second.LastLogonUsername);
                var users = second.Users.ToList();
                Assert.Equal(new[] { "Администратор", "Оператор" }, users.Select(u => u.Username));
                Assert.Equal("секрет", users[0].Password);
                Assert.Equal(FuncAccessUser.Unlimited, users[0].Permissions);
                Assert.False(second.AllowedFunction(FuncAccessUser.Admin));
                second.CurrentUser = users[0];
                Assert.True(second.AllowedFunction(FuncAccessUser.Admin));
            }
            finally
            {
                Clean(store);
            }
        }
    }
}
