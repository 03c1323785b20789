using System.Web.Http;

namespace BrivoRio
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // The controllers carry their routes as attributes; answers are JSON.
            config.MapHttpAttributeRoutes();
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }
    }
}
