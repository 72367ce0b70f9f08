/*
 * Declares a Blazor component base that adds no members beyond ComponentBase.
 */
using Microsoft.AspNetCore.Components;

namespace CyteNix.Pages.Reporting;

public class StatProcessDetailsDialogModel : ComponentBase
{
    public StatProcessDetailsDialogModel()
    {
    }
}
