/*
 * ASP.NET Core middleware that adds the signed-in user's name and the ipaddr claim value, or "no
 * ip found", to the Serilog log context, then passes the request to the next component.
 */
using Microsoft.AspNetCore.Http;
using Serilog.Context;
using System.Threading.Tasks;

namespace CyteNix.Data
{
    public class LogUserNameMiddleware
    {
        private readonly RequestDelegate next;

        public LogUserNameMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public Task Invoke(HttpContext context)
        {
            LogContext.PushProperty("UserName", context.User.Identity.Name);

            // Add IP address to the logging context
            var ipAddress = context.User.FindFirst("ipaddr")?.Value ??"no ip found";
            LogContext.PushProperty("IP", ipAddress);

            return this.next(context);
        }
    }
}
