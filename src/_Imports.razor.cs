/*
 * Declares a class named like the shared imports file, with an authorization attribute and the
 * listed namespace imports. Its Execute method has an empty body, so calling it has no effect.
 */
using System.Net.Http;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using Telerik.Blazor.Components;
using BlazorPro.BlazorSize;

namespace CyteNix
{
    [Authorize]
    public class _Imports
    {
        protected void Execute()
        {
        }
    }
}
