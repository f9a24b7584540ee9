// Stand-in for Microsoft.Owin.Security (Katana): sign-in, tickets and their properties, the data protector
// that seals tickets into tokens and cookies. Written from the callers in IxvaLia.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Microsoft.Owin.Security.DataProtection;

namespace Microsoft.Owin.Security
{
	public interface IAuthenticationManager
	{
		/// <summary>Identities that authentication middleware found on this request, by type.</summary>
		Task<ClaimsIdentity> AuthenticateAsync(string authenticationType);
		void SignIn(params ClaimsIdentity[] identities);
	}

	public class AuthenticationManager : IAuthenticationManager
	{
		internal readonly Dictionary<string, ClaimsIdentity> Authenticated = new Dictionary<string, ClaimsIdentity>(StringComparer.Ordinal);
		internal readonly List<ClaimsIdentity> SignedIn = new List<ClaimsIdentity>();

		public Task<ClaimsIdentity> AuthenticateAsync(string authenticationType)
		{
			ClaimsIdentity identity;
			Authenticated.TryGetValue(authenticationType, out identity);
			return Task.FromResult(identity);
		}

		public void SignIn(params ClaimsIdentity[] identities)
		{
			SignedIn.AddRange(identities);
		}
	}

	public class AuthenticationProperties
	{
		const string IssuedKey = ".issued", ExpiresKey = ".expires";

		public AuthenticationProperties() : this(null) { }

		public AuthenticationProperties(IDictionary<string, string> dictionary)
		{
			Dictionary = dictionary ?? new Dictionary<string, string>(StringComparer.Ordinal);
		}

		public IDictionary<string, string> Dictionary { get; }

		public DateTimeOffset? IssuedUtc
		{
			get { return GetDate(IssuedKey); }
			set { SetDate(IssuedKey, value); }
		}

		public DateTimeOffset? ExpiresUtc
		{
			get { return GetDate(ExpiresKey); }
			set { SetDate(ExpiresKey, value); }
		}

		DateTimeOffset? GetDate(string key)
		{
			string s;
			DateTimeOffset d;
			return Dictionary.TryGetValue(key, out s) && DateTimeOffset.TryParse(s, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out d) ? d : (DateTimeOffset?)null;
		}

		void SetDate(string key, DateTimeOffset? value)
		{
			if (value.HasValue)
				Dictionary[key] = value.Value.ToString("r", System.Globalization.CultureInfo.InvariantCulture);
			else
				Dictionary.Remove(key);
		}
	}

	public class AuthenticationTicket
	{
		public AuthenticationTicket(ClaimsIdentity identity, AuthenticationProperties properties)
		{
			Identity = identity;
			Properties = properties ?? new AuthenticationProperties();
		}

		public ClaimsIdentity Identity { get; }
		public AuthenticationProperties Properties { get; }

		/// <summary>Seals the ticket into a URL-safe string with the protector.</summary>
		internal string Protect(IDataProtector protector)
		{
			using (var ms = new MemoryStream())
			{
				using (var w = new BinaryWriter(ms))
				{
					w.Write(Identity.AuthenticationType ?? string.Empty);
					w.Write(Identity.Claims.Count());
					foreach (var c in Identity.Claims)
					{
						w.Write(c.Type);
						w.Write(c.Value);
					}
					w.Write(Properties.Dictionary.Count);
					foreach (var p in Properties.Dictionary)
					{
						w.Write(p.Key);
						w.Write(p.Value ?? string.Empty);
					}
				}
				return Convert.ToBase64String(protector.Protect(ms.ToArray())).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			}
		}

		/// <summary>Null for a token that was not sealed by this protector or has expired.</summary>
		internal static AuthenticationTicket Unprotect(IDataProtector protector, string text)
		{
			try
			{
				text = text.Replace('-', '+').Replace('_', '/');
				text += new string('=', (4 - text.Length % 4) % 4);
				var data = protector.Unprotect(Convert.FromBase64String(text));
				if (data == null)
					return null;
				using (var r = new BinaryReader(new MemoryStream(data)))
				{
					var identity = new ClaimsIdentity(r.ReadString());
					for (int i = r.ReadInt32(); i > 0; i--)
						identity.AddClaim(new Claim(r.ReadString(), r.ReadString()));
					var properties = new AuthenticationProperties();
					for (int i = r.ReadInt32(); i > 0; i--)
						properties.Dictionary[r.ReadString()] = r.ReadString();
					if (properties.ExpiresUtc.HasValue && properties.ExpiresUtc.Value < DateTimeOffset.UtcNow)
						return null;
					return new AuthenticationTicket(identity, properties);
				}
			}
			catch (FormatException)
			{
				return null;
			}
			catch (EndOfStreamException)
			{
				return null;
			}
		}
	}
}

namespace Microsoft.Owin.Security.DataProtection
{
	public interface IDataProtector
	{
		byte[] Protect(byte[] userData);
		byte[] Unprotect(byte[] protectedData);
	}

	public interface IDataProtectionProvider
	{
		IDataProtector Create(params string[] purposes);
	}

	/// <summary>
	/// Keys live for the lifetime of the process (there is no machine key store under Mono): tokens and
	/// cookies issued before a restart are refused after it. Each purpose gets keys of its own.
	/// </summary>
	public class ProcessDataProtectionProvider : IDataProtectionProvider
	{
		readonly byte[] master = new byte[32];

		public ProcessDataProtectionProvider()
		{
			using (var rng = RandomNumberGenerator.Create())
				rng.GetBytes(master);
		}

		public IDataProtector Create(params string[] purposes)
		{
			using (var hmac = new HMACSHA256(master))
				return new Protector(hmac.ComputeHash(System.Text.Encoding.UTF8.GetBytes(string.Join("\n", purposes))));
		}

		/// <summary>AES-CBC with a random IV, then HMAC-SHA256 over IV and cipher text.</summary>
		class Protector : IDataProtector
		{
			readonly byte[] key;

			public Protector(byte[] key)
			{
				this.key = key;
			}

			public byte[] Protect(byte[] userData)
			{
				using (var aes = Aes.Create())
				{
					aes.Key = key;
					aes.GenerateIV();
					byte[] cipher;
					using (var enc = aes.CreateEncryptor())
						cipher = enc.TransformFinalBlock(userData, 0, userData.Length);
					var body = aes.IV.Concat(cipher).ToArray();
					using (var hmac = new HMACSHA256(key))
						return body.Concat(hmac.ComputeHash(body)).ToArray();
				}
			}

			public byte[] Unprotect(byte[] protectedData)
			{
				if (protectedData.Length < 16 + 32)
					return null;
				var body = protectedData.Take(protectedData.Length - 32).ToArray();
				using (var hmac = new HMACSHA256(key))
					if (!hmac.ComputeHash(body).SequenceEqual(protectedData.Skip(body.Length)))
						return null;
				using (var aes = Aes.Create())
				{
					aes.Key = key;
					aes.IV = body.Take(16).ToArray();
					using (var dec = aes.CreateDecryptor())
						return dec.TransformFinalBlock(body, 16, body.Length - 16);
				}
			}
		}
	}
}
