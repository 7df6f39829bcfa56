/*
 * Application hooks start the bootstrapper and then register routes at startup, and stop the
 * bootstrapper at shutdown.
 */
namespace Sysazo.Lemoon
{
    using System;
    using System.Reflection;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Routing;

    using Sysazo.Core;
    using Sysazo.Lemoon.Helpers;

    using log4net;
    public class Global : HttpApplication
    {
        protected void Application_Start(object sender, EventArgs e)
        {
            BootStrapper.Start();
            RegisterRoutes(RouteTable.Routes);
        }

        protected void Application_End(object sender, EventArgs e)
        {
            BootStrapper.Stop();
        }

        #region Methods

        public static void RegisterRoutes(RouteCollection routes)
        {
            // With RouteExistingFiles false, requests matching a physical file are served directly
            // instead of going through routing.
            routes.RouteExistingFiles = false;
            // .axd handler requests are excluded before the Lemoon routes are added.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.AddLemoonRoutes();
        }

        #endregion

        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
