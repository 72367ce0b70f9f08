/*
 * Base component that supplies the AdminGroupsModel parameter ImportGroupsDialog renders from.
 */
using Microsoft.AspNetCore.Components;

namespace CyteNix.Pages.Admin
{
    public class ImportGroupsDialogModel : ComponentBase
    {
        [Parameter]
        public AdminGroupsModel ViewModel { get; set; }
    }
}
