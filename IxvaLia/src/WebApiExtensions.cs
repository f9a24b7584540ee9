/*
 * Flattens route values into one dictionary. For attribute-routed requests, the values are
 * gathered from the sub-routes stored under "MS_SubRoutes".
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Routing;
// How to get an input route parameters if there's no ModelBinding
namespace IxvaLia
{
    public static class WebApiExtensions
    {
        public static IDictionary<string, object> GetWebApiRouteData(this IHttpRouteData routeData)
        {
            if (routeData.Values.ContainsKey("MS_SubRoutes"))
            {
                var subRoutes = (IHttpRouteData[])routeData.Values["MS_SubRoutes"];

                // ToDictionary throws if two sub-routes share a key.
                return subRoutes.SelectMany(x => x.Values).ToDictionary(x => x.Key, y => y.Value);
            }

            return routeData.Values.ToDictionary(x => x.Key, y => y.Value);
        }
    }

}
