// Stand-in for Microsoft.Owin (Katana): the request/response context that OWIN middleware works on.
// Written from the callers in IxvaLia; holds only what they use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Owin.Security;

namespace Microsoft.Owin
{
	/// <summary>One request as the middleware sees it.</summary>
	public interface IOwinContext
	{
		IOwinRequest Request { get; }
		IOwinResponse Response { get; }
		IAuthenticationManager Authentication { get; }
		IDictionary<string, object> Environment { get; }
		T Get<T>(string key);
		IOwinContext Set<T>(string key, T value);
	}

	public interface IOwinRequest
	{
		IOwinContext Context { get; }
		string Method { get; }
		string Scheme { get; }
		Uri Uri { get; }
		PathString Path { get; }
		string RemoteIpAddress { get; }
		IHeaderDictionary Headers { get; }
		Stream Body { get; }
		ClaimsPrincipal User { get; set; }
		Task<IFormCollection> ReadFormAsync();
	}

	public interface IOwinResponse
	{
		int StatusCode { get; set; }
		string ContentType { get; set; }
		long? ContentLength { get; set; }
		IHeaderDictionary Headers { get; }
		Stream Body { get; set; }
		Task WriteAsync(string text);
	}

	public interface IHeaderDictionary : IDictionary<string, string[]>
	{
		IList<string> GetValues(string key);
	}

	public interface IFormCollection : IEnumerable<KeyValuePair<string, string[]>>
	{
		string this[string key] { get; }
	}

	public class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
	{
		public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

		public IList<string> GetValues(string key)
		{
			string[] values;
			return TryGetValue(key, out values) ? values : null;
		}
	}

	public class FormCollection : Dictionary<string, string[]>, IFormCollection
	{
		public FormCollection(string urlEncoded)
		{
			var parsed = HttpUtility.ParseQueryString(urlEncoded ?? string.Empty);
			foreach (string key in parsed.AllKeys)
				if (key != null)
					base[key] = parsed.GetValues(key);
		}

		public new string this[string key]
		{
			get
			{
				string[] values;
				return TryGetValue(key, out values) ? string.Join(",", values) : null;
			}
		}
	}

	public class OwinContext : IOwinContext
	{
		readonly OwinRequest request;
		readonly OwinResponse response = new OwinResponse();
		readonly AuthenticationManager authentication = new AuthenticationManager();

		public OwinContext(string method, Uri uri, string remoteIpAddress, IHeaderDictionary headers, Stream body)
		{
			request = new OwinRequest(this, method, uri, remoteIpAddress, headers, body);
		}

		public IOwinRequest Request { get { return request; } }
		public IOwinResponse Response { get { return response; } }
		public IAuthenticationManager Authentication { get { return authentication; } }
		public IDictionary<string, object> Environment { get; } = new Dictionary<string, object>();

		public T Get<T>(string key)
		{
			object value;
			return Environment.TryGetValue(key, out value) ? (T)value : default(T);
		}

		public IOwinContext Set<T>(string key, T value)
		{
			Environment[key] = value;
			return this;
		}
	}

	class OwinRequest : IOwinRequest
	{
		Task<IFormCollection> form;

		public OwinRequest(IOwinContext context, string method, Uri uri, string remoteIpAddress, IHeaderDictionary headers, Stream body)
		{
			Context = context;
			Method = method;
			Uri = uri;
			RemoteIpAddress = remoteIpAddress;
			Headers = headers;
			Body = body;
			User = new ClaimsPrincipal(new ClaimsIdentity());
		}

		public IOwinContext Context { get; }
		public string Method { get; }
		public string Scheme { get { return Uri.Scheme; } }
		public Uri Uri { get; }
		public PathString Path { get { return new PathString(Uri.AbsolutePath); } }
		public string RemoteIpAddress { get; }
		public IHeaderDictionary Headers { get; }
		public Stream Body { get; }
		public ClaimsPrincipal User { get; set; }

		/// <summary>The body is read once; later calls get the same form.</summary>
		public Task<IFormCollection> ReadFormAsync()
		{
			if (form == null)
				form = ReadForm();
			return form;
		}

		async Task<IFormCollection> ReadForm()
		{
			using (var reader = new StreamReader(Body, Encoding.UTF8))
				return new FormCollection(await reader.ReadToEndAsync());
		}
	}

	class OwinResponse : IOwinResponse
	{
		public int StatusCode { get; set; } = 200;
		public string ContentType { get; set; }
		public long? ContentLength { get; set; }
		public IHeaderDictionary Headers { get; } = new HeaderDictionary();
		public Stream Body { get; set; } = new MemoryStream();

		public Task WriteAsync(string text)
		{
			var bytes = Encoding.UTF8.GetBytes(text);
			return Body.WriteAsync(bytes, 0, bytes.Length);
		}
	}

	/// <summary>Next-in-chain middleware; the last one of a pipeline answers 404.</summary>
	public abstract class OwinMiddleware
	{
		protected OwinMiddleware(OwinMiddleware next)
		{
			Next = next;
		}

		protected OwinMiddleware Next { get; set; }

		public abstract Task Invoke(IOwinContext context);
	}

	/// <summary>The end of every pipeline: nothing handled the request.</summary>
	class NotFoundMiddleware : OwinMiddleware
	{
		public NotFoundMiddleware() : base(null) { }

		public override Task Invoke(IOwinContext context)
		{
			context.Response.StatusCode = 404;
			return Task.FromResult(0);
		}
	}

	public struct PathString
	{
		public PathString(string value)
		{
			Value = value;
		}

		public string Value { get; }

		public bool HasValue { get { return !string.IsNullOrEmpty(Value); } }

		public bool Equals(PathString other)
		{
			return string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);
		}

		public bool StartsWithSegments(PathString other)
		{
			return Value != null && other.Value != null && Value.StartsWith(other.Value, StringComparison.OrdinalIgnoreCase)
				&& (Value.Length == other.Value.Length || Value[other.Value.Length] == '/');
		}

		public override string ToString() { return Value; }
	}
}
