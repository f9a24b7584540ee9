/*
 * Abstract base for client-scoped controllers: it sets the clients/{clientId} route prefix and
 * passes true plus a fiscal-year flag to ObbenixAuthController, with the parameterless constructor
 * choosing false for that flag.
 */
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.Owin;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web.Http;
using System.Web.Http.ModelBinding;
using NorteNix.Models;
using System.Web;

namespace IxvaLia.Controllers
{
    [RoutePrefix("clients/{clientId}")]
    public abstract class ClientDependentController : ObbenixAuthController
    {
        public ClientDependentController() : this(false) { }

        public ClientDependentController(bool fiscalYearRequiered) : base(true, fiscalYearRequiered) { }
    }
}
