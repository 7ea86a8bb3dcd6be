using Owin;
using System.Web.Http;

namespace Ixdalor.Signature.Forms.Api
{
    /// <summary>
    /// OWIN start-up of the self-hosted service: each controller action is reached by its name.
    /// </summary>
    public class Startup
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            HttpConfiguration config = new HttpConfiguration();
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}/{id}",
                defaults: new { id = RouteParameter.Optional });
            config.Formatters.Add(new OctetStreamMediaFormatter());
            appBuilder.UseWebApi(config);
        }
    }
}
