using System.Web.Routing;

namespace Sysazo.Lemoon.Web.Routing
{
    /// <summary>
    /// A route handler of Lemoon's own routes (api, content, files); LemoonModule tells its requests by this type.
    /// </summary>
    public interface ILemoonRouteHandler : IRouteHandler
    {
    }
}
