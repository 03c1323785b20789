/*
 * On application start, Web API routes and formatters are registered once through
 * WebApiConfig.Register.
 */
using System.Web;
using System.Web.Http;

namespace BrivoRio
{
    public class WebApiApplication : HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
        }
    }
}
