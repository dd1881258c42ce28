/*
 * Keeps track of the signed-in user and stores the user list and the last logon name through
 * StorageService. Assigning CurrentUser saves the username as the last logon and then raises
 * UserAuthorized. Users is read from storage on first access and cached, and a write saves to
 * storage before the cache is replaced. AllowedFunction checks the flags of the current user.
 */
using Melnoro.Model.Models;
using System;
using System.Collections.Generic;
using Thread.Utils;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Уровень доступа для настоящего пользователя.
    /// </summary>
    public class AccessLevel : IAccessLevel
    {
        private User currentUser;
        /// <summary>
        /// Cached user list. It stays null until the first read or write of Users.
        /// </summary>
        private IEnumerable<User> users;
        private StorageService storageService;


        public AccessLevel(StorageService storageService)
        {
            this.storageService = storageService;
        }



        public User CurrentUser
        {
            get
            {
                return currentUser;
            }

            set
            {
                currentUser = value;
                // Assigning null stores null in currentUser and then throws here, so the event is
                // not raised.
                LastLogonUsername = value.Username;
                // Raised after the name is saved, so handlers already see the new
                // LastLogonUsername.
                new EventArgs().Raise(this, ref UserAuthorized);
            }
        }

        public IEnumerable<User> Users
        {
            get
            {
                if (users == null)
                {
                    // Storage is read only while the cache is null. If LoadUsers leaves it null,
                    // every read goes back to storage.
                    storageService.LoadUsers("protect", out users);
                }

                return users;
            }

            set
            {
                // Saving happens first, so if SaveUsers throws, the cached list keeps its old
                // value.
                storageService.SaveUsers(value, "protect", "protect.new");
                users = value;
            }
        }

        public string LastLogonUsername
        {
            get
            {
                // This value is not cached, so every read goes to storage.
                return storageService.LoadLastLogonUsername("LastLogonUser");
            }

            set
            {
                storageService.SaveLastLogonUsername(value, "LastLogonUser");
            }
        }

        /// <summary>
        /// Проверяет право на доступ к функции.
        /// </summary>
        /// <param name="permission">Идентификатор функции для доступа.</param>
        /// <returns>Флаг разрешения доступа к функции.</returns>
        public bool AllowedFunction(FuncAccessUser permission)
        {
            if (currentUser == null)
            {
                return false;
            }
            else
            {
                // HasFlag is true only when every bit of permission is set. For example,
                // Permissions 0b0110 passes 0b0010 but fails 0b0011. With no user signed in, the
                // result is always false.
                return currentUser.Permissions.HasFlag(permission);
            }
        }

        /// <summary>
        /// Событие при авторизации пользовтеля.
        /// </summary>
        public event EventHandler<EventArgs> UserAuthorized;
    }
}
