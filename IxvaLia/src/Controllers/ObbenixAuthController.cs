/*
 * Resolves the session's FenvaVikManager for each request and moves it to the client and fiscal
 * year named by the clientId and fiscalYearId route values. Subclasses choose through the two-flag
 * constructor whether those values are mandatory; a missing one then throws FenvaVikAPIException.
 * The session ID comes from a claim on the caller's ClaimsIdentity and keys the manager lookup,
 * and switching happens under the manager's syncRoot lock.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Security.Claims;
using System.Web.Http.Results;
using System.Collections.Generic;
using System.Net.Http.Headers;
using IxvaLia.TelneZa.Helpers;
using System.Web.Http.Routing;

using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    [PellaRexAuthorization]
    public class ObbenixAuthController : ObbenixBaseController
    {
        /// <summary>
        /// Route keys read by GetFenvaVikManager; the clientId value may hold either a Guid or an
        /// integer id.
        /// </summary>
        private const string _clientParameterName = "clientId";
        private const string _fiscalYearParameterName = "fiscalYearId";

        /// <summary>
        /// Neither client nor fiscal year is required here, so requests without those route values
        /// still get a manager.
        /// </summary>
        public ObbenixAuthController() : this(false, false)
        {                                
        }
        
        public ObbenixAuthController(bool clientRequiered, bool fiscalYearRequiered)
        {
            this.ClientRequiered = clientRequiered;
            this.FiscalYearRequiered = fiscalYearRequiered;
        }

        protected override void Initialize(HttpControllerContext controllerContext)
        {
            base.Initialize(controllerContext);
        }

        public override Task<HttpResponseMessage> ExecuteAsync(HttpControllerContext controllerContext, CancellationToken cancellationToken)
        {
            return base.ExecuteAsync(controllerContext, cancellationToken);
        }

        protected override CreatedAtRouteNegotiatedContentResult<T> CreatedAtRoute<T>(string routeName, IDictionary<string, object> routeValues, T content)
        {
            return base.CreatedAtRoute<T>(routeName, routeValues, content);
        }

        protected override CreatedNegotiatedContentResult<T> Created<T>(Uri location, T content)
        {
            return base.Created<T>(location, content);
        }


        /// <summary>
        /// Drops the cached manager for this session, then returns whatever the session lookup
        /// yields afterwards.
        /// </summary>
        protected FenvaVikManager RemoveFenvaVikManager()
        {
            FenvaVikManager.RemoveFenvaVikManager(this.SessionID);
            return GetFenvaVikManager();
        }

        /// <summary>
        /// Explicit arguments take precedence over route values; -1 and Guid.Empty mean not given.
        /// For example, (-1, someGuid) skips the clientId route lookup entirely.
        /// </summary>
        protected FenvaVikManager GetFenvaVikManager(int clientID = -1, Guid clientGUID = default(Guid))
        {
            var routeValues = GetRouteValues(this.RequestContext.RouteData);

            if (clientID == -1 && clientGUID == Guid.Empty)
            {
                // The Guid form is tried first and integer parsing only when it fails, so a value
                // such as 5 becomes clientID 5.
                Guid? clientGUIDFromParameter = ParametersHelper.GetGuidParameter(routeValues, _clientParameterName);
                int? clientIDFromParameter = null;
                if (clientGUIDFromParameter == null)
                {
                    clientIDFromParameter = ParametersHelper.GetIntParameter(routeValues, _clientParameterName);
                }
                if (clientGUIDFromParameter == null && clientIDFromParameter == null)
                {
                    // A missing client is an error when either flag is set, including when only
                    // the fiscal year is required.
                    if (ClientRequiered || FiscalYearRequiered)
                    {
                        throw new FenvaVikAPIException("Missing parameter: " + _clientParameterName);
                    }
                }
                if (clientGUIDFromParameter != null)
                {
                    clientGUID = clientGUIDFromParameter.Value;
                }
                else if (clientIDFromParameter != null)
                {
                    clientID = clientIDFromParameter.Value;
                }
            }
            int? fiscalYearIDFromParameter = ParametersHelper.GetIntParameter(routeValues, _fiscalYearParameterName);
            if (fiscalYearIDFromParameter == null && FiscalYearRequiered)
            {
                throw new FenvaVikAPIException("Missing parameter: " + _fiscalYearParameterName);
            }


            // A null manager is returned as is, with no client or fiscal year switch.
            FenvaVikManager manager = FenvaVikManager.GetFenvaVikManager(this.SessionID);

            if (manager != null)
            {

                // Holding syncRoot keeps concurrent requests of the same session from interleaving
                // client and fiscal year changes on the shared manager.
                lock (manager.syncRoot)
                {
                    // A Guid wins over an integer id; the switch runs only when the current client
                    // differs, so repeated requests keep the loaded state.
                    if (clientGUID != Guid.Empty && (manager.Client == null || manager.Client.guid != clientGUID))
                    {
                        manager.SetCurrentClient(clientGUID);
                    }
                    else if (clientID != -1 && (manager.Client == null || manager.Client.id != clientID))
                    {
                        manager.SetCurrentClient(clientID);
                    }

                    // A fiscalYearId of -1 leaves the current fiscal year in place; otherwise a
                    // FiscalYear carrying only the id is passed on.
                    if (fiscalYearIDFromParameter != null && fiscalYearIDFromParameter != -1 && (manager.FiscalYear.id != fiscalYearIDFromParameter.Value))
                    {

                        FiscalYear fy = new FiscalYear();
                        fy.id = fiscalYearIDFromParameter.Value;

                        manager.SetCurrentFiscalYearClient(fy);
                    }
                }
            }
            return manager;
        }



        public bool ClientRequiered { get; private set; }

        public bool FiscalYearRequiered { get; private set; }

        private string UserName
        {
            get
            {
                return this.RequestContext.Principal.Identity.Name;
            }
        }

        private string Server
        {
            get
            {
                return this.GetClaimValue("Obbenix.Claims.ServerIP");
            }
        }

        private string SessionID
        {
            get
            {
                return this.GetClaimValue("Obbenix.Claims.SessionID");
            }
        }

        private string GetClaimValue(string type)
        {
            // Returns null when the claim is absent; SingleOrDefault throws if the same claim type
            // occurs more than once.
            var claim = ((ClaimsIdentity)RequestContext.Principal.Identity).Claims.SingleOrDefault(c => c.Type == type);
            if (claim != null)
            {
                return claim.Value;
            }

            return null;
        }
    }
}
