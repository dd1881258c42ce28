namespace Melnoro.Model.Models
{
    /// <summary>
    /// Пользователь программы.
    /// </summary>
    public class User
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public FuncAccessUser Permissions { get; set; }
    }
}
