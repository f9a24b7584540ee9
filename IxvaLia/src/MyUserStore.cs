/*
 * Supplies the IUserStore that ApplicationUserManager is built over. Every store operation throws
 * NotImplementedException, so users are never created, found or updated here; login runs through
 * ApplicationUserManager.GetAppUser instead.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using System;
using System.Threading.Tasks;



namespace IxvaLia
{
    /// <summary>
    /// Each interface appears in both its single-type and its string-keyed form, and the members
    /// below serve both.
    /// </summary>
    public class MyUserStore : IUserStore<ApplicationUser>, IUserStore<ApplicationUser, string>, IDisposable, IUserPasswordStore<ApplicationUser>, IUserPasswordStore<ApplicationUser, string>


    {
        public Task CreateAsync(ApplicationUser user)
        {
            throw new NotImplementedException();
        }

        public Task DeleteAsync(ApplicationUser user)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// No resources are held, so disposing does nothing.
        /// </summary>
        public void Dispose()
        {

        }

        public Task<ApplicationUser> FindByIdAsync(string userId)
        {
            throw new NotImplementedException();
        }

        public Task<ApplicationUser> FindByNameAsync(string userName)
        {
            throw new NotImplementedException();
        }

        public Task UpdateAsync(ApplicationUser user)
        {
            throw new NotImplementedException();
        }

        public Task<string> GetPasswordHashAsync(ApplicationUser user)
        {
            throw new NotImplementedException();
        }

        public Task<bool> HasPasswordAsync(ApplicationUser user)
        {
            throw new NotImplementedException();
        }

        public Task SetPasswordHashAsync(ApplicationUser user, string passwordHash)
        {
            throw new NotImplementedException();
        }
    }
}
