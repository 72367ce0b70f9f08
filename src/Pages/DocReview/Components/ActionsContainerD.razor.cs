/*
 * Authorized component whose behaviour comes from ActionsContainerDModel; this part only adds a
 * localizer.
 */
using Microsoft.AspNetCore.Components;
using Telerik.Blazor.Components;
using CyteNix.Data.DocReview;
using CyteNix.Pages.Validation.Components;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using CyteNix.Data;
using BlazorPro.BlazorSize;

namespace CyteNix.Pages.DocReview.Components;

[Authorize]
public partial class ActionsContainerD : ActionsContainerDModel
{
    /// <summary>
    /// Typed on ZoneSelectionBatch, so text is looked up in the same resources
    /// BatchCloseOptionsDialogD uses.
    /// </summary>
    [Inject] private IStringLocalizer<ZoneSelectionBatch> L { get; set; }
}
