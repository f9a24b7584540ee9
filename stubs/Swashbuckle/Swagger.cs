// Stand-in for Swashbuckle.Core (Swagger for Web API 5): GET swagger/docs/{apiVersion} answers a Swagger 2.0
// JSON description of the routes that Web API's ApiExplorer finds, with summaries from the XML
// documentation file; swagger/ui/index shows the operations as a plain page. Written from the callers in IxvaLia.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Swashbuckle.Application
{
	public static class HttpConfigurationExtensions
	{
		public static SwaggerEnabledConfiguration EnableSwagger(this HttpConfiguration httpConfig, Action<SwaggerDocsConfig> configure)
		{
			var config = new SwaggerDocsConfig();
			configure?.Invoke(config);
			httpConfig.Routes.MapHttpRoute("swagger_docs", "swagger/docs/{apiVersion}", null, null, new SwaggerDocsHandler(httpConfig, config));
			return new SwaggerEnabledConfiguration(httpConfig, config);
		}
	}

	public class SwaggerEnabledConfiguration
	{
		readonly HttpConfiguration httpConfig;
		readonly SwaggerDocsConfig docs;

		internal SwaggerEnabledConfiguration(HttpConfiguration httpConfig, SwaggerDocsConfig docs)
		{
			this.httpConfig = httpConfig;
			this.docs = docs;
		}

		public void EnableSwaggerUi(Action<SwaggerUiConfig> configure)
		{
			var config = new SwaggerUiConfig();
			configure?.Invoke(config);
			httpConfig.Routes.MapHttpRoute("swagger_ui", "swagger/ui/{*assetPath}", null, null, new SwaggerUiHandler(docs));
		}
	}

	public class SwaggerDocsConfig
	{
		internal readonly List<string> XmlCommentPaths = new List<string>();
		internal string Version = "v1", Title = "API";
		internal readonly Dictionary<string, ApiKeySchemeBuilder> ApiKeys = new Dictionary<string, ApiKeySchemeBuilder>();

		public void IncludeXmlComments(string filePath) { XmlCommentPaths.Add(filePath); }

		public void SingleApiVersion(string version, string title)
		{
			Version = version;
			Title = title;
		}

		public ApiKeySchemeBuilder ApiKey(string name)
		{
			return ApiKeys[name] = new ApiKeySchemeBuilder();
		}
	}

	public class ApiKeySchemeBuilder
	{
		internal string description, name, location;

		public ApiKeySchemeBuilder Description(string description) { this.description = description; return this; }
		public ApiKeySchemeBuilder Name(string name) { this.name = name; return this; }
		public ApiKeySchemeBuilder In(string location) { this.location = location; return this; }
	}

	public class SwaggerUiConfig
	{
		internal string ApiKeyName, ApiKeyIn;
		internal bool Validator = true;

		public void EnableApiKeySupport(string name, string apiKeyIn)
		{
			ApiKeyName = name;
			ApiKeyIn = apiKeyIn;
		}

		public void DisableValidator() { Validator = false; }
	}

	class SwaggerDocsHandler : HttpMessageHandler
	{
		readonly HttpConfiguration httpConfig;
		readonly SwaggerDocsConfig config;

		public SwaggerDocsHandler(HttpConfiguration httpConfig, SwaggerDocsConfig config)
		{
			this.httpConfig = httpConfig;
			this.config = config;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var docs = config.XmlCommentPaths.Where(System.IO.File.Exists).SelectMany(p => XDocument.Load(p).Descendants("member"))
				.GroupBy(m => (string)m.Attribute("name")).ToDictionary(g => g.Key, g => g.First().Element("summary")?.Value.Trim());
			var paths = new JObject();
			foreach (var api in httpConfig.Services.GetApiExplorer().ApiDescriptions.OrderBy(a => a.RelativePath))
			{
				var path = "/" + api.RelativePath.Split('?')[0];
				var item = (JObject)paths[path] ?? (JObject)(paths[path] = new JObject());
				var action = api.ActionDescriptor as System.Web.Http.Controllers.ReflectedHttpActionDescriptor;
				string summary = null;
				if (action != null)
					docs.TryGetValue(XmlName(action.MethodInfo), out summary);
				item[api.HttpMethod.Method.ToLowerInvariant()] = new JObject
				{
					["tags"] = new JArray(api.ActionDescriptor.ControllerDescriptor.ControllerName),
					["operationId"] = api.ActionDescriptor.ControllerDescriptor.ControllerName + "_" + api.ActionDescriptor.ActionName,
					["summary"] = summary,
					["parameters"] = new JArray(api.ParameterDescriptions.Select(p => new JObject
					{
						["name"] = p.Name,
						["in"] = p.Source == ApiParameterSource.FromBody ? "body" : api.RelativePath.Contains("{" + p.Name + "}") ? "path" : "query",
						["required"] = p.ParameterDescriptor == null || !p.ParameterDescriptor.IsOptional
					})),
					["responses"] = new JObject { ["200"] = new JObject { ["description"] = "OK" } }
				};
			}
			var swagger = new JObject
			{
				["swagger"] = "2.0",
				["info"] = new JObject { ["version"] = config.Version, ["title"] = config.Title },
				["host"] = request.RequestUri.Authority,
				["schemes"] = new JArray(request.RequestUri.Scheme),
				["paths"] = paths,
				["securityDefinitions"] = new JObject(config.ApiKeys.Select(k => new JProperty(k.Key, new JObject
				{
					["type"] = "apiKey",
					["description"] = k.Value.description,
					["name"] = k.Value.name,
					["in"] = k.Value.location
				})))
			};
			return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK)
			{
				Content = new StringContent(swagger.ToString(Formatting.None), Encoding.UTF8, "application/json")
			});
		}

		/// <summary>The member name of a method in an XML documentation file.</summary>
		static string XmlName(System.Reflection.MethodInfo method)
		{
			var ps = method.GetParameters().Select(p => p.ParameterType.FullName?.Replace('+', '.') ?? p.ParameterType.Name).ToArray();
			return "M:" + method.DeclaringType.FullName.Replace('+', '.') + "." + method.Name + (ps.Length == 0 ? "" : "(" + string.Join(",", ps) + ")");
		}
	}

	/// <summary>A page that loads the JSON description and lists the operations.</summary>
	class SwaggerUiHandler : HttpMessageHandler
	{
		readonly SwaggerDocsConfig docs;

		public SwaggerUiHandler(SwaggerDocsConfig docs)
		{
			this.docs = docs;
		}

		protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(docs.Title) + "</title></head><body><h1>"
				+ WebUtility.HtmlEncode(docs.Title) + "</h1><ul id=\"ops\"></ul><script>fetch('../docs/" + docs.Version + "').then(r=>r.json()).then(s=>{"
				+ "for(const p in s.paths)for(const m in s.paths[p]){const li=document.createElement('li');li.textContent=m.toUpperCase()+' '+p+' '+(s.paths[p][m].summary||'');"
				+ "document.getElementById('ops').appendChild(li);}});</script></body></html>";
			return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(html, Encoding.UTF8, "text/html") });
		}
	}
}
