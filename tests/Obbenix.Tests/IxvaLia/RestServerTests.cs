using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Obbenix.Tests.IxvaLia
{
	/// <summary>
	/// The REST server as its README command starts it (mono IxvaLia.exe HTTP ...), with an application data
	/// folder of its own, started on first use and stopped after the tests.
	/// </summary>
	public sealed class RestServer : IDisposable
	{
		static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
		readonly Lazy<Uri> baseUri;
		Process process;
		string dataDir;

		public RestServer()
		{
			baseUri = new Lazy<Uri>(Start);
		}

		/// <summary>The application server's port (SERVERPORT=); 1: none is there.</summary>
		public int ServerPort { get; set; } = 1;

		public Uri BaseUri { get { return baseUri.Value; } }

		/// <summary>The REST server's application data folder (its XDG_CONFIG_HOME), once it is started.</summary>
		public string DataDir { get { return dataDir; } }

		/// <summary>The REST server's process id (its pipe is ObbenixPipe and that id), once it is started.</summary>
		public int ProcessId { get { return process.Id; } }

		public static string ShippedContact { get { return File.ReadAllText(Path.Combine(Root, "IxvaLia/Settings/Contact.json")); } }

		Uri Start()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			dataDir = Path.Combine(Path.GetTempPath(), "ixvalia-test-" + Guid.NewGuid().ToString("N"));
			var info = new ProcessStartInfo("mono", $"IxvaLia.exe HTTP ADDRESS=127.0.0.1 PORT={port} SERVERIP=127.0.0.1 SERVERPORT={ServerPort}")
			{
				WorkingDirectory = Path.Combine(Root, "IxvaLia/bin/Debug"),
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardInput = true
			};
			info.EnvironmentVariables["XDG_CONFIG_HOME"] = dataDir;
			// As the README starts it: without the test run's MONO_IOMAP, which would take a backslash for a separator.
			info.EnvironmentVariables.Remove("MONO_IOMAP");
			process = Process.Start(info);
			process.BeginOutputReadLine();

			var uri = new Uri($"http://127.0.0.1:{port}/");
			using (var client = new HttpClient())
				for (var until = DateTime.UtcNow.AddSeconds(60); ; Thread.Sleep(200))
				{
					try
					{
						client.GetAsync(new Uri(uri, "api/v1/contact")).Result.Dispose();
						return uri;
					}
					catch (AggregateException) when (DateTime.UtcNow < until && !process.HasExited)
					{
					}
				}
		}

		public void Dispose()
		{
			if (process != null && !process.HasExited)
				process.Kill();
			process?.Dispose();
			if (dataDir != null && Directory.Exists(dataDir))
				Directory.Delete(dataDir, true);
		}
	}

	public class RestServerTests : IClassFixture<RestServer>
	{
		readonly RestServer server;

		public RestServerTests(RestServer server)
		{
			this.server = server;
		}

		[Fact]
		public void ContactIsAnsweredFromTheShippedFile()
		{
			using (var client = new HttpClient())
			using (var response = client.GetAsync(new Uri(server.BaseUri, "api/v1/contact")).Result)
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
				Assert.Equal(RestServer.ShippedContact, response.Content.ReadAsStringAsync().Result);
			}
		}

		/// <summary>
		/// The Swagger document describes the routes under the controllers' route prefixes, their
		/// prefix parameters (clientId, fiscalYearId: no action parameter of their own) in the path.
		/// </summary>
		[Fact]
		public void SwaggerDocumentDescribesThePrefixedRoutes()
		{
			using (var client = new HttpClient())
			using (var response = client.GetAsync(new Uri(server.BaseUri, "swagger/docs/1.0")).Result)
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				var get = JObject.Parse(response.Content.ReadAsStringAsync().Result)["paths"]["/api/v1/clients/{clientId}/fiscalYears/{fiscalYearId}/transactions"]["get"];
				Assert.Equal("Transactions", (string)get["tags"][0]);
				Assert.Equal(new[] { "clientId", "fiscalYearId" }, get["parameters"].Where(p => (string)p["in"] == "path" && (bool)p["required"]).Select(p => (string)p["name"]).OrderBy(n => n));
			}
		}

		/// <summary>The web app's translation file of a language, from its folder under the application data.</summary>
		[Fact]
		public void LocalizationFileIsAnsweredFromTheWebApp()
		{
			var uri = new Uri(server.BaseUri, "api/v1/localization/en");
			string folder = Path.Combine(server.DataDir, "Obbenix", "WebApp", "app", "i18n");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "en.json"), "{\"login\":\"Log in\"}");
			using (var client = new HttpClient())
			using (var response = client.GetAsync(uri).Result)
			{
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal("{\"login\":\"Log in\"}", response.Content.ReadAsStringAsync().Result);
			}
			// A language without its file is not found (not a server error).
			using (var client = new HttpClient())
			using (var response = client.GetAsync(new Uri(server.BaseUri, "api/v1/localization/xx")).Result)
				Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
		}

		/// <summary>A pipe client that leaves without writing a line does not end the pipe listener: the next one is answered.</summary>
		[Fact]
		public void PipeAnswersAfterAClientLeftWithoutALine()
		{
			Assert.NotNull(server.BaseUri); // started
			string pipe = "ObbenixPipe" + server.ProcessId;
			using (var left = new NamedPipeClientStream(".", pipe, PipeDirection.InOut))
				left.Connect(10000);
			// A connection made while the listener closes the last one's pipe is dropped: it is tried again.
			for (var until = DateTime.UtcNow.AddSeconds(10); ; Thread.Sleep(200))
				using (var client = new NamedPipeClientStream(".", pipe, PipeDirection.InOut))
				{
					try
					{
						client.Connect(10000);
						var writer = new StreamWriter(client);
						writer.WriteLine("Ping");
						writer.Flush();
						string answer = new StreamReader(client).ReadLine();
						if (answer == null && DateTime.UtcNow < until)
							continue;
						Assert.Equal(global::IxtaVik.TzCommandError.Success.ToString(), answer);
						return;
					}
					catch (IOException) when (DateTime.UtcNow < until)
					{
					}
				}
		}

		[Fact]
		public void RequestWithoutTokenIsRefused()
		{
			using (var client = new HttpClient())
			using (var response = client.GetAsync(new Uri(server.BaseUri, "api/v1/clients")).Result)
			{
				Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
				Assert.Contains(response.Headers.WwwAuthenticate, h => h.Scheme == "Bearer");
			}
		}

		/// <summary>
		/// A login the application server client cannot make (here: no server at SERVERPORT=1) is
		/// answered 400 with the client's message as {"message": ...}, the X-Challenge header taken off.
		/// </summary>
		[Fact]
		public void FailedLoginIsAnswered400WithItsMessage()
		{
			using (var client = new HttpClient())
			using (var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "password"), new KeyValuePair<string, string>("username", "admin"), new KeyValuePair<string, string>("password", "x") }))
			using (var response = client.PostAsync(new Uri(server.BaseUri, "api/v1/Token"), form).Result)
			{
				Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
				Assert.False(response.Headers.Contains("X-Challenge"));
				Assert.Matches("^\\{\"message\":\".+\"\\}$", response.Content.ReadAsStringAsync().Result);
			}
		}

		/// <summary>A login whose form names a server other than the REST server's own (SERVERIP:SERVERPORT) is refused without connecting there.</summary>
		[Fact]
		public void LoginNamingAnotherServerIsRefusedUnconnected()
		{
			var other = new TcpListener(IPAddress.Loopback, 0);
			other.Start();
			try
			{
				var accepted = other.AcceptTcpClientAsync().ContinueWith(t => { t.Result.Close(); return true; });
				using (var client = new HttpClient())
				using (var form = new FormUrlEncodedContent(new[] { new KeyValuePair<string, string>("grant_type", "password"), new KeyValuePair<string, string>("username", "admin"), new KeyValuePair<string, string>("password", "x"), new KeyValuePair<string, string>("server", "127.0.0.1:" + ((IPEndPoint)other.LocalEndpoint).Port) }))
				using (var response = client.PostAsync(new Uri(server.BaseUri, "api/v1/Token"), form).Result)
					Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
				Assert.False(accepted.Wait(1000));
			}
			finally
			{
				other.Stop();
			}
		}
	}
}
