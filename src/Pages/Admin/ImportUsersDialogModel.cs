/*
 * Base component that supplies the AdminUsersModel parameter ImportUsersDialog renders from.
 */
using Microsoft.AspNetCore.Components;

namespace CyteNix.Pages.Admin
{
    public class ImportUsersDialogModel : ComponentBase
    {
        [Parameter]
        public AdminUsersModel ViewModel { get; set; }
    }
}
