using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Unlike COA views, tree views are read for the current fiscal year.
    /// </summary>
    public class COATreeViewsController : FiscalYearDependentController
    {
        /// <summary>
        /// Represents the route for getting the chart of accounts views for the current selected fiscalyear
        /// </summary>
        /// <returns> Returns a list of chart of accounts views</returns>
        [Route("coatreeviews")]
        [ResponseType(typeof(IList<COATreeView>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            // -1 is passed to the manager for the list of all tree views.
            return Ok(GetFenvaVikManager().GetCOATreeViews(-1));
        }


        /// <summary>
        /// Represents the route for getting a specific chart of account view
        /// </summary>
        /// <param name="id"> The chart of accounts id of an specific view </param>
        /// <returns></returns>
        [Route("coatreeviews/{id}")]
        [ResponseType(typeof(COATreeView))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks in the fiscal year currently set for the session.
            COATreeView coaTreeView = GetFenvaVikManager().GetCOATreeView(id);
            if (coaTreeView == null)
            {
                return NotFound();
            }
            return Ok(coaTreeView);
        }

        
        /// <summary>
        /// Represents the route for update a coatreeview (Just the name and the security is updated)
        /// </summary>
        /// <param name="coaTreeView"> The chart of account view object that has to be updated</param>
        /// <returns></returns>
        [Route("coatreeviews")]
        [HttpPost]
        public IHttpActionResult Post([FromBody]COATreeView coaTreeView)
        {
            // The manager only stores the name and security of the tree view; other fields in the
            // body are not saved.
            FenvaVikManager manager = GetFenvaVikManager();
            return Ok(manager.SaveCOATreeView(coaTreeView));
        }
        
    }
}
