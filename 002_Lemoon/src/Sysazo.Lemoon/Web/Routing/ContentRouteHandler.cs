/*
 * Routing hook that returns a new ContentHandler for each matched request and does not pass the
 * request context on.
 */
namespace Sysazo.Lemoon.Web.Routing
{
    using System.Web;
    using System.Web.Routing;

    public class ContentRouteHandler : ILemoonRouteHandler
    {
        public IHttpHandler GetHttpHandler(RequestContext requestContext)
        {
            return new ContentHandler();
        }
    }
}
