/*
 * Sets the shared api/v1 route prefix and exposes the current request's route values to derived
 * controllers.
 */
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Routing;


namespace IxvaLia.Controllers
{
    [RoutePrefix("api/v1")]
    public abstract class ObbenixBaseController : ApiController
    {
        protected IDictionary<string, object> GetRouteValues(IHttpRouteData routeData)
        {
            return WebApiExtensions.GetWebApiRouteData(routeData);
        }
    }
}
