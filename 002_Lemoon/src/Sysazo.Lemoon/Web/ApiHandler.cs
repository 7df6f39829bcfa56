/*
 * Serves API routes by handing the request to an MVC controller without going through the usual
 * MVC handler. The route handler creates one ApiHandler per request and gives it the routing
 * context. ProcessRequest reads the controller name from route data and asks the current MVC
 * controller factory for that controller. It then executes the controller against the stored
 * context and always hands it back to the factory.
 */
namespace Sysazo.Lemoon.Web
{
    using System;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;
    using System.Web.SessionState;

    public class ApiHandler : IHttpHandler, IRequiresSessionState, IReadOnlySessionState
    {        
        public RequestContext RequestContext { get; set; }
        
        /// <summary>
        /// Returns false so ASP.NET never reuses an instance, since each one holds the
        /// RequestContext of a single request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        public ApiHandler(RequestContext requestContext)
        {
            if (requestContext == null)
            {
                throw new ArgumentNullException("requestContext");
            }
            this.RequestContext = requestContext;
        }

        public void ProcessRequest(HttpContext context)
        {
            // GetRequiredString throws when the route has no controller value, so any route mapped
            // to this handler must supply one.
            string controllerName = this.RequestContext.RouteData.GetRequiredString("controller");
            IControllerFactory factory = ControllerBuilder.Current.GetControllerFactory();
            IController controller = factory.CreateController(this.RequestContext, controllerName);

            if (controller == null)
            {
                throw new InvalidOperationException(
                    String.Format(
                        "The IControllerFactory '{0}' did not return a controller for a controller named '{1}'.",
                        factory.GetType(), controllerName));
            }

            try
            {
                controller.Execute(this.RequestContext);
            }
            finally
            {
                // Release runs even when Execute throws, so the factory always gets its controller
                // back.
                factory.ReleaseController(controller);
            }
        }
    }
}
