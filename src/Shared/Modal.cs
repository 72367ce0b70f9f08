/*
 * Marked with Authorize, this partial modal extends ModalModel and injects a localizer keyed to
 * ZoneSelectionBatch resources.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using CyteNix.Pages;

namespace CyteNix.Shared
{
    [Authorize]
    public partial class Modal : ModalModel
    {
        [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; }
    }
}
