/*
 * Routing hook that wraps each matched request's RequestContext in a new ApiHandler for controller
 * dispatch.
 */
namespace Sysazo.Lemoon.Web.Routing
{
    using System.Web;
    using System.Web.Routing;

    public class ApiRouteHandler : ILemoonRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new ApiHandler(requestContext);
        }
    }
}
