using System;
using System.Web.Http;
using Microsoft.Owin;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.Cookies;
using Owin;
using IxvaLia.Middleware;
using Swashbuckle.Application;

using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles;
using System.IO;
using Microsoft.Owin.Security.DataProtection;

namespace IxvaLia
{
    class Startup
    {
        public static OAuthAuthorizationServerOptions OAuthOptions { get; private set; }
        public static string PublicClientId { get; private set; }

        public void Configuration(IAppBuilder appBuilder)
        {
            appBuilder.Use<InvalidAuthenticationMiddleware>();
            appBuilder.Use<LogAndHandle404Middleware>();

            HttpConfiguration config = new HttpConfiguration();

            config.SuppressDefaultHostAuthentication();

            config.Filters.Add(new HostAuthenticationFilter(OAuthDefaults.AuthenticationType));
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;

            config.MapHttpAttributeRoutes(new CustomDirectRouteProvider());

            ConfigureAuth(appBuilder);

            if (GlobalSettings.HostWebApp)
            {
                appBuilder.Use<FileReplacementMiddleware>();

                Startup.ConfigureFiles(appBuilder);
            }

            config
                .EnableSwagger(c =>
                    {
                        c.IncludeXmlComments(GlobalSettings.IxvaLiaDocPath);

                        c.SingleApiVersion("1.0", "Obbenix REST API");
                        c.ApiKey("Token").Description("Filling bearer token here").Name("Authorization").In("header");
                    }

                )
                .EnableSwaggerUi(c =>
                    {
                        c.EnableApiKeySupport("Authorization", "header");

                        c.DisableValidator();
                    }
                );

            appBuilder.UseWebApi(config);
        }

        public static void ConfigureFiles(IAppBuilder app)
        {
            // Setup the file server to serve static files like HTML, CSS, and JS as well as 
            // swagger-ui and the Swagger JSON file.
            StaticFileOptions staticOptions = new StaticFileOptions();
            staticOptions.FileSystem = new PhysicalFileSystem(GlobalSettings.WebAppRoot);
            staticOptions.ServeUnknownFileTypes = true;

            app.UseStaticFiles(staticOptions);
        }

        // For more information on configuring authentication, please visit http://go.microsoft.com/fwlink/?LinkId=301864
        private static void ConfigureAuth(IAppBuilder appBuilder)
        {
            // Configure the user manager to use a single instance per request

            appBuilder.CreatePerOwinContext<ApplicationUserManager>(ApplicationUserManager.Create);

            // Enable the application to use a cookie to store information for the signed in user
            appBuilder.UseCookieAuthentication(new CookieAuthenticationOptions());


            // Use a cookie to temporarily store information about a user logging in with a third party login provider
            appBuilder.UseExternalSignInCookie(DefaultAuthenticationTypes.ExternalCookie);
            PublicClientId = "self";

            OAuthOptions = new OAuthAuthorizationServerOptions
            {
                TokenEndpointPath = new PathString("/api/v1/Token"),
                Provider = new ApplicationOAuthProvider(PublicClientId),
                AuthorizeEndpointPath = new PathString("/api/v1/Account/ExternalLogin"),
                AccessTokenExpireTimeSpan = TimeSpan.FromMilliseconds(GlobalSettings.TokenExpirationMilliSeconds),

                // In production mode set AllowInsecureHttp = false
                AllowInsecureHttp = !GlobalSettings.HTTPS
            };

            // Enable the application to use bearer tokens to authenticate users
            appBuilder.UseOAuthBearerTokens(OAuthOptions);
        }
    }

}
