using System.Web.Http;
using System.Web.Http.Description;
using System.Collections.Generic;
using NorteNix.Models;
using IxvaLia.TelneZa;

namespace IxvaLia.Controllers
{
    /// <summary>
    /// Budgets belong to a fiscal year, so this controller is fiscal-year dependent.
    /// </summary>
    public class BudgetController : FiscalYearDependentController
    {
        /// <summary>
        /// Represents the route for getting a list of the fiscalyear Budgets 
        /// </summary>
        /// <returns></returns>
        [Route("budgets")]
        [ResponseType(typeof(IList<Budget>))]
        [HttpGet]
        public IHttpActionResult Get()
        {
            return Ok(GetFenvaVikManager().GetBudgets());
        }

        /// <summary>
        /// Represents the route for getting a budget of a fiscalyear given a budget id
        /// </summary>
        /// <param name="id"> The id of the budget to be find </param>
        /// <returns></returns>
        [Route("budgets/{id}")]
        [ResponseType(typeof(Budget))]
        [HttpGet]
        public IHttpActionResult Get(int id)
        {
            // Looks up the budget in the fiscal year currently set on the session.
            Budget budget = GetFenvaVikManager().GetBudget(id);
            if (budget == null)
            {
                // An unknown id gives 404, not an empty 200.
                return NotFound();
            }
            return Ok(budget);
        }
               
    }
}
