namespace WebTicketing.API
{
    using ACS.Radix;
    using IM.Lib.Configuration;
    using IM.Lib.Configuration.Web.VirtualProvider;
    using IM.Lib.XPO;
    using System;
    using System.Web;
    using System.Web.Hosting;
    using System.Web.Routing;

    /// <summary>
    /// Global Application Class
    /// </summary>
    public class Global : HttpApplication
    {
        /// <summary>
        /// Wird beim Start der Anwendung aufgerufen.
        /// </summary>
        protected void Application_Start(object sender, EventArgs e)
        {
            // Registering this provider makes resources embedded in the assembly of
            // ResourceVirtualPathProvider reachable as virtual paths.
            ResourceVirtualPathProvider virtualPathProvider = new ResourceVirtualPathProvider();
            virtualPathProvider.Add(typeof(ResourceVirtualPathProvider).Assembly);
            HostingEnvironment.RegisterVirtualPathProvider(virtualPathProvider);


            // Routes are registered before configuration is loaded, so routing does not depend on
            // database settings.
            App_Start.RouteConfig.RegisterRoutes(RouteTable.Routes);


            /// RadixConfig necessary for usage ACSConfiguration
            IMConfigurationManager.Register<Configuration.WebTicketingConfig>(new XPODBHelper(ServiceLib.InitXPOHelper()));
            // Setting the Context + Datapath for Database ConfigurationDetails
            IMConfigurationManager.OracleDatabaseConnectionPath = "ACSConfig.ACSRadixConfig.Database";

            // Runs last because it relies on the configuration type, database helper and
            // connection path registered just above; moving it earlier would read settings before
            // they are set up.
            ServiceLib.InitConfig();
        }

        /// <summary>
        /// Wird beim Starten einer neuen Sitzung aufgerufen.
        /// </summary>
        protected void Session_Start(object sender, EventArgs e)
        {
            // Code that runs when a new session is started
        }

        /// <summary>
        /// Wird zu Beginn jeder Anforderung ausgeführt.
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Code that runs at the beginning of each request
        }

        /// <summary>
        /// Left empty; authentication of API calls runs in the OWIN bearer middleware set up in
        /// Startup.
        /// </summary>
        protected void Application_AuthenticateRequest(object sender, EventArgs e)
        {
            // Code that runs during authentication
        }

        /// <summary>
        /// Wird beim Auslösen eines Fehlers ausgeführt.
        /// </summary>
        protected void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs
        }

        /// <summary>
        /// Wird beim Beenden einer Sitzung ausgeführt.
        /// </summary>
        protected void Session_End(object sender, EventArgs e)
        {
            // Code that runs when a session ends. 
            // Note: The Session_End event is raised only when the sessionstate mode
            // is set to InProc in the Web.config file. If session mode is set to StateServer 
            // or SQLServer, the event is not raised.
        }

        /// <summary>
        /// Wird am Ende der Anwendung ausgeführt.
        /// </summary>
        protected void Application_End(object sender, EventArgs e)
        {
            // Code that runs on application shutdown
        }
    }
}
