/*
 * Sets up a request pipeline that holds only MVC routing, which dispatches to the attribute-routed
 * controller.
 */
using Microsoft.AspNetCore.Builder;

namespace Braroro.Elvovia.TC.Omnia.DalneRa.Rest
{
    public class WebServerStartup
    {
        public void Configure(IApplicationBuilder app)
        {
            app.UseMvc();
        }
    }
}
