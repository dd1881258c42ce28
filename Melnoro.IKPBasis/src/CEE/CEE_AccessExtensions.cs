/*
 * Normalizes access levels so that 0 never comes back: both overloads replace 0 with
 * CEE_Access.User.
 */
using System;

namespace Melnoro.IKPBasis.CEE
{
    /// <summary>
    /// Дополнительный функционал для CEE_Access
    /// </summary>
    public static class CEE_AccessExtensions
    {
        /// <summary>
        /// Получить значение уровня доступа
        /// </summary>
        /// <param name="level">значение</param>
        /// <returns>Получить значения CEE_Access или CEE_Access.User</returns>
        public static CEE_Access GetValidLevel(this int level)
        {
            // A number that is not a defined CEE_Access member becomes 1; a defined 0 passes here
            // and turns into User on the next step.
            var levelAccess = (CEE_Access)(Enum.IsDefined(typeof(CEE_Access), level) ? level : 1);

            return (int)levelAccess != 0
                ? levelAccess
                : CEE_Access.User;
        }

        /// <summary>
        /// Получить значение уровня доступа
        /// </summary>
        /// <param name="accessLevel">значение</param>
        /// <returns>Получить значения CEE_Access или CEE_Access.User</returns>
        public static CEE_Access GetValidLevel(this CEE_Access accessLevel)
        {
            // There is no definedness check here, so undefined values pass unchanged; only 0 is
            // replaced.
            return (int)accessLevel != 0
                ? accessLevel
                : CEE_Access.User;
        }
    }
}
