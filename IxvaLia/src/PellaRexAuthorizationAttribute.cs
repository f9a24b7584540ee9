/*
 * Authorizes a Web API action only when the standard bearer check passes and the caller's session
 * claim names a live remote-server session. The session id claim added at token time is looked up
 * in FenvaVikManager, and a missing claim or unknown session denies access. A disconnected session
 * gets one reconnect attempt under the login name before its connection state decides.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Controllers;
using IxtaVik;

namespace IxvaLia
{
    /// <summary>
    /// Authorize attribute allow action allow only authorized user
    /// If not authorized automatically return "Unauthorized" result with 401 HTTP status code
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    class PellaRexAuthorizationAttribute: AuthorizeAttribute
    {
        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            if (!base.IsAuthorized(actionContext))
                return false;

            string login = actionContext.ControllerContext.RequestContext.Principal.Identity.Name;

            var tzsessionClaim = (actionContext.ControllerContext.RequestContext.Principal.Identity as ClaimsIdentity)
            .Claims.SingleOrDefault(c => c.Type == "Obbenix.Claims.SessionID");

            var obbenixManager = IxvaLia.TelneZa.FenvaVikManager.GetFenvaVikManager(tzsessionClaim == null ? null : tzsessionClaim.Value);
            if (obbenixManager == null)
                return false;

            if (!obbenixManager.Connected)
                obbenixManager.TryReconnect(login);

            return obbenixManager.Connected;
        }
    }
}
