namespace NorteNix.Models
{
    /// <summary>
    /// A user of the application server, as the user list and the profile show it.
    /// </summary>
    public class UserAccount
    {
        public UserAccount()
        {
            id = -1;
            languageFID = -1;
        }

        public int id { get; set; }

        public string login { get; set; }

        public string name { get; set; }

        public string email { get; set; }

        public string phone { get; set; }

        public int languageFID { get; set; }

        public bool isAdmin { get; set; }
    }

    /// <summary>
    /// The body of a password change: the current password proves the user.
    /// </summary>
    public class ChangePassword
    {
        public string currentPassword { get; set; }

        public string newPassword { get; set; }
    }
}
