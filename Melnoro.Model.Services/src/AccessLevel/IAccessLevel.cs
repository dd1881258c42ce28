using Melnoro.Model.Models;
using System;
using System.Collections.Generic;

namespace Melnoro.Model.Services.AccessLevel
{
    /// <summary>
    /// Уровень доступа пользователей программы.
    /// </summary>
    public interface IAccessLevel
    {
        User CurrentUser { get; set; }

        IEnumerable<User> Users { get; set; }

        string LastLogonUsername { get; set; }

        bool AllowedFunction(FuncAccessUser permission);

        event EventHandler<EventArgs> UserAuthorized;
    }
}
