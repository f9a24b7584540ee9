using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;

namespace IxvaLia
{
    /// <summary>
    /// The user of one login: its name and the session of the application server it holds.
    /// </summary>
    public class ApplicationUser : IUser
    {
        public string Id
        {
            get { return UserName; }
        }

        public string UserName { get; set; }

        /// <summary>
        /// Key of the session's FenvaVikManager.
        /// </summary>
        public string SessionID { get; set; }

        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager, string authenticationType)
        {
            return await manager.CreateIdentityAsync(this, authenticationType);
        }
    }
}
