// Stand-in for Microsoft.AspNet.Identity (ASP.NET Identity 2): the user manager over a user store, and the
// validator options it carries. Written from the callers in IxvaLia; holds only what they use.
using System;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.AspNet.Identity
{
	public interface IUser<out TKey>
	{
		TKey Id { get; }
		string UserName { get; set; }
	}

	public interface IUser : IUser<string> { }

	public interface IUserStore<TUser, in TKey> : IDisposable where TUser : class, IUser<TKey>
	{
		Task CreateAsync(TUser user);
		Task UpdateAsync(TUser user);
		Task DeleteAsync(TUser user);
		Task<TUser> FindByIdAsync(TKey userId);
		Task<TUser> FindByNameAsync(string userName);
	}

	public interface IUserStore<TUser> : IUserStore<TUser, string> where TUser : class, IUser<string> { }

	public interface IUserPasswordStore<TUser, in TKey> : IUserStore<TUser, TKey> where TUser : class, IUser<TKey>
	{
		Task SetPasswordHashAsync(TUser user, string passwordHash);
		Task<string> GetPasswordHashAsync(TUser user);
		Task<bool> HasPasswordAsync(TUser user);
	}

	public interface IUserPasswordStore<TUser> : IUserPasswordStore<TUser, string>, IUserStore<TUser> where TUser : class, IUser<string> { }

	public interface IUserTokenProvider<TUser, TKey> where TUser : class, IUser<TKey> { }

	public sealed class UserLoginInfo
	{
		public UserLoginInfo(string loginProvider, string providerKey)
		{
			LoginProvider = loginProvider;
			ProviderKey = providerKey;
		}

		public string LoginProvider { get; set; }
		public string ProviderKey { get; set; }
	}

	public static class DefaultAuthenticationTypes
	{
		public const string ApplicationCookie = "ApplicationCookie";
		public const string ExternalCookie = "ExternalCookie";
	}

	public class UserValidator<TUser> where TUser : class, IUser<string>
	{
		public UserValidator(UserManager<TUser> manager)
		{
			Manager = manager;
		}

		public UserManager<TUser> Manager { get; }
		public bool AllowOnlyAlphanumericUserNames { get; set; } = true;
		public bool RequireUniqueEmail { get; set; }
	}

	public class PasswordValidator
	{
		public int RequiredLength { get; set; }
		public bool RequireNonLetterOrDigit { get; set; }
		public bool RequireDigit { get; set; }
		public bool RequireLowercase { get; set; }
		public bool RequireUppercase { get; set; }
	}

	public class UserManager<TUser> : IDisposable where TUser : class, IUser<string>
	{
		public UserManager(IUserStore<TUser> store)
		{
			if (store == null)
				throw new ArgumentNullException(nameof(store));
			Store = store;
		}

		protected internal IUserStore<TUser> Store { get; }
		public UserValidator<TUser> UserValidator { get; set; }
		public PasswordValidator PasswordValidator { get; set; }
		public IUserTokenProvider<TUser, string> UserTokenProvider { get; set; }

		public virtual Task<TUser> FindByIdAsync(string userId)
		{
			return Store.FindByIdAsync(userId);
		}

		public virtual Task<TUser> FindByNameAsync(string userName)
		{
			return Store.FindByNameAsync(userName);
		}

		/// <summary>The store keeps no external logins.</summary>
		public virtual Task<TUser> FindAsync(UserLoginInfo login)
		{
			return Task.FromException<TUser>(new NotSupportedException("The user store does not keep external logins."));
		}

		/// <summary>An identity of the given type naming the user.</summary>
		public virtual Task<ClaimsIdentity> CreateIdentityAsync(TUser user, string authenticationType)
		{
			var identity = new ClaimsIdentity(authenticationType, ClaimTypes.Name, ClaimTypes.Role);
			identity.AddClaim(new Claim(ClaimTypes.NameIdentifier, user.Id ?? user.UserName));
			identity.AddClaim(new Claim(ClaimTypes.Name, user.UserName));
			return Task.FromResult(identity);
		}

		public void Dispose()
		{
			Store.Dispose();
		}
	}
}

namespace Microsoft.AspNet.Identity.Owin
{
	public class IdentityFactoryOptions<T> where T : IDisposable
	{
		public IDataProtectionProvider DataProtectionProvider { get; set; }
	}

	public class DataProtectorTokenProvider<TUser> : IUserTokenProvider<TUser, string> where TUser : class, IUser<string>
	{
		public DataProtectorTokenProvider(IDataProtector protector)
		{
			Protector = protector;
		}

		public IDataProtector Protector { get; }
	}
}
