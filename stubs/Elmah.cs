// Stand-in for Elmah.Contrib.WebApi, which is not served: logs each unhandled exception of
// Web API to the host's error output.
using System;
using System.Web.Http.ExceptionHandling;

namespace Elmah.Contrib.WebApi
{
    public class ElmahExceptionLogger : ExceptionLogger
    {
        public override void Log(ExceptionLoggerContext context)
        {
            Console.Error.WriteLine(DateTime.Now + " " + context.Request?.Method + " " + context.Request?.RequestUri + ": " + context.Exception);
        }
    }
}
