using System;
using System.Net.Http;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using System.Security.Claims;
using NorteNix.Models;
using System.Web.Http.Hosting;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Needs neither a client nor a fiscal year, so clients can be listed before one is picked.
    /// </summary>
    public class ClientsController : ObbenixAuthController
    {
        /// <summary>
        /// Returns a list of all available clients under this Web API instance.
        /// </summary>
        /// <returns></returns>
        [Route("clients")]
        [ResponseType(typeof(IList<Client>))]
        [HttpGet]
        public IHttpActionResult Get()
        {                      
            // The list comes from the session's manager, not from one client.
            return Ok(GetFenvaVikManager().Clients);
        }

        /// <summary>
        /// Returns a specific client
        /// </summary>
        /// <param name="id"> Expects a guid </param>
        /// <returns></returns>
        [Route("clients/{id:Guid}")]
        [ResponseType(typeof(Client))]
        [HttpGet]
        public IHttpActionResult Get(Guid id)
        {
            // This switches the session's current client as well, so later calls in the session
            // work on it.
            return Ok(GetFenvaVikManager(-1, id).Client);            
        }

        /// <summary>
        /// Returns a specific client
        /// </summary>
        /// <param name="id"> Expects a integer id </param>
        /// <returns></returns>
        [Route("clients/{id:int}")]
        [ResponseType(typeof(Client))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Also switches the session's client. No 404 check, so an unknown client gives the
            // manager's result.
            return Ok(GetFenvaVikManager(id).Client);            
        }

        /// <summary>
        /// Represents the route for create or update a client
        /// </summary>
        /// <param name="client"></param>
        /// <returns></returns>
        [Route("clients")]
        [HttpPost]
        public IHttpActionResult Post([FromBody]Client client)
        {
            FenvaVikManager manager = GetFenvaVikManager();
            return Ok(manager.SaveClient(client));
        }       
    }
}
