using Melnoro.Model.Models;

namespace Melnoro.Model.Observables
{
    /// <summary>
    /// Пользователь в редактируемом списке пользователей (AccessLevelViewModel); список
    /// целиком сохраняется как список User, об изменениях сообщает модель представления.
    /// </summary>
    public class UserObservable : User
    {
    }
}
