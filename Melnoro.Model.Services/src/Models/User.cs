namespace Melnoro.Model.Models
{
    /// <summary>
    /// Пользователь программы.
    /// </summary>
    /// <remarks>
    /// The users dialog edits UserObservable items and saves them as the list of users.
    /// </remarks>
    [System.Xml.Serialization.XmlInclude(typeof(Observables.UserObservable))]
    public class User
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public FuncAccessUser Permissions { get; set; }
    }
}
