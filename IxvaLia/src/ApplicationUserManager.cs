/*
 * Turns a login attempt into an ApplicationUser by opening or restoring a session on the remote
 * server. GetAppUser runs on a thread-pool task: a session id looks up an existing
 * FenvaVikManager, otherwise a new manager is created and given that id, while an empty id always
 * creates a new manager. Connect is then called, and either a user holding the manager's session
 * id is returned or a FenvaVikAPIException carries the error message. Create, registered per OWIN
 * request, builds the manager over MyUserStore with username and password validators and an
 * optional token provider. The Find overrides just forward to the base class.
 */
using AutoMapper;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using TelneZaClient;
using IxvaLia.TelneZa;

using IxtaVik;

namespace IxvaLia
{
    public class ApplicationUserManager : UserManager<ApplicationUser>
    {
        /// <summary>
        /// Running total of managers created in this process, shared by every instance and shown in
        /// the log line of CreateServerManager.
        /// </summary>
        private static int _counter = 0;

        private static int Counter
        {
            get { return _counter; }
            // The setter ignores the assigned value and atomically adds one, so Counter++ raises
            // the total by exactly one.
            set { Interlocked.Increment(ref _counter); }
        }

        public ApplicationUserManager(IUserStore<ApplicationUser> store)
            : base(store)
        {
        }


        /// <summary>
        /// Create new server manager
        /// </summary>
        /// <returns></returns>
        private FenvaVikManager CreateServerManager()
        {            
            // Counted before construction, so the logged total already includes the manager about
            // to be created.
            Counter++;

            Logger.LogInfo(string.Format("FenvaVikManager: Active: {0} Total: {1}",
                IxvaLia.TelneZa.FenvaVikManager.ActiveManagersCount, Counter));

            return new FenvaVikManager();
        }

        public static ApplicationUserManager Create(IdentityFactoryOptions<ApplicationUserManager> options, IOwinContext context)
        {
            var manager = new ApplicationUserManager(new MyUserStore());
            // Configure validation logic for usernames
            manager.UserValidator = new UserValidator<ApplicationUser>(manager)
            {
                AllowOnlyAlphanumericUserNames = false,
                RequireUniqueEmail = true
            };

            // Configure validation logic for passwords
            manager.PasswordValidator = new PasswordValidator
            {
                RequiredLength = 6,
                RequireNonLetterOrDigit = true,
                RequireDigit = true,
                RequireLowercase = true,
                RequireUppercase = true,
            };

            // A token provider is set only when the options carry a data protection provider;
            // otherwise UserTokenProvider stays unset.
            var dataProtectionProvider = options.DataProtectionProvider;
            if (dataProtectionProvider != null)
            {
                manager.UserTokenProvider =
                    new DataProtectorTokenProvider<ApplicationUser>(dataProtectionProvider.Create("ASP.NET Identity"));
            }

            return manager;
        }

        public override Task<ApplicationUser> FindByNameAsync(string userName)
        {
            return base.FindByNameAsync(userName);
        }

        public override Task<ApplicationUser> FindAsync(UserLoginInfo login)
        {
            return base.FindAsync(login);
        }

        public override Task<ApplicationUser> FindByIdAsync(string userId)
        {
            return base.FindByIdAsync(userId);
        }

        /// <summary>
        /// Connect to server and return app user class
        /// </summary>
        /// <param name="serverIP"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="useSSL"></param>
        /// <param name="isWebApplication"></param>
        /// <returns></returns>
        public Task<ApplicationUser> GetAppUser(string serverIP, string userName, string password,
            bool useSSL, bool isWebApplication, string language, string sessionID, bool keepAlive)
        {
            // The connection work runs on a thread-pool thread, so the awaiting OAuth handler is
            // not blocked by it.
            return Task.Run(() =>
            {
                FenvaVikManager srvMan = null;

                if (!string.IsNullOrEmpty(sessionID))
                {
                    Logger.LogInfo(string.Format("Restore session: {0}", sessionID));

                    srvMan = FenvaVikManager.GetFenvaVikManager(sessionID);

                    // An unknown session id is kept: the new manager takes the caller's id, so the
                    // id the client sent is the one returned.
                    if (srvMan == null)
                    {
                        Logger.LogInfo(string.Format("Session not found .Create new session: {0}", sessionID));

                        srvMan = CreateServerManager();
                        srvMan.SessionID = sessionID;
                    }
                }
                else
                {
                    Logger.LogInfo(string.Format("Create new session: {0}", sessionID));

                    srvMan = CreateServerManager();
                }

                // SSL can only be switched on here, never off: a per-user setting forces it when
                // the caller did not ask for it.
                if (!useSSL && GlobalSettings.UseClientSSL(userName))
                {
                    useSSL = true;
                }

                string errMessage;
                if (srvMan.Connect(serverIP, userName, password, useSSL, isWebApplication, keepAlive, out errMessage))
                {
                    // SessionID comes from the manager, so for a new session it is whatever the
                    // manager assigned and for a restored one the id that was passed in.
                    return new ApplicationUser() { UserName = userName, SessionID = srvMan.SessionID };
                }

                throw new FenvaVikAPIException(errMessage);

            });

        }
    }
}
