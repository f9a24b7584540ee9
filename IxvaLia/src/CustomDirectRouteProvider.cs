/*
 * Lets routes and route prefixes declared on base controller classes apply to derived controllers.
 * Route attributes are read with inheritance, and the prefix is built by prepending each
 * RoutePrefix found up the base types.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;

namespace IxvaLia
{
    public class CustomDirectRouteProvider : DefaultDirectRouteProvider
    {
        protected override IReadOnlyList<IDirectRouteFactory> GetActionRouteFactories(HttpActionDescriptor actionDescriptor)
        {
            // inherit route attributes decorated on base class controller's actions
            return actionDescriptor.GetCustomAttributes<IDirectRouteFactory>(inherit: true);
        }

        protected override IReadOnlyList<IDirectRouteFactory> GetControllerRouteFactories(HttpControllerDescriptor controllerDescriptor)
        {                       
            return controllerDescriptor.GetCustomAttributes<IDirectRouteFactory>(inherit: true);
        }

        protected override string GetRoutePrefix(HttpControllerDescriptor controllerDescriptor)
        {
            var prefix = base.GetRoutePrefix(controllerDescriptor);
            var baseType = controllerDescriptor.ControllerType.BaseType;

            // Example: prefixes "items" on the controller, "api" on its base and "v1" above that
            // give "v1/api/items". The walk stops at the first type that is not a controller, or
            // at null.
            while (typeof(IHttpController).IsAssignableFrom(baseType))
            {
                var attribute = Attribute.GetCustomAttribute(baseType, typeof(RoutePrefixAttribute), false);
                if (attribute != null)
                {
                    var basePrefix = ((RoutePrefixAttribute)attribute).Prefix;
                    var delimiter = String.IsNullOrEmpty(prefix) ? "" : "/";   
                    prefix = basePrefix + delimiter + prefix;
                }
                baseType = baseType.BaseType;
            }

            return prefix;
        }
    }
}
