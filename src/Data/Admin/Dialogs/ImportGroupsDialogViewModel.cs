/*
 * Reads every group of the directory through Microsoft Graph, page by page, into the list the
 * import groups dialog offers. The list is built locally and swapped in only after the last page,
 * so a failed read leaves the previous list in place. Any failure goes to ConsentDialog.Handle,
 * which passes a missing-consent challenge to the consent handler and returns the message shown as
 * ScopeMessage.
 */
using Microsoft.Graph;
using Microsoft.Identity.Web;

namespace CyteNix.Data.Admin.Dialogs
{
    /// <summary>
    /// A directory group offered for import.
    /// </summary>
    public class ImportGroup
    {
        public string ExtId { get; set; }
        public string GroupName { get; set; }
    }

    /// <summary>
    /// The import groups dialog for the administrator's tenant: LoadGroups reads every group of
    /// the directory through Microsoft Graph, page by page, failing as ImportUsersDialogViewModel does.
    /// </summary>
    public class ImportGroupsDialogViewModel
    {
        private readonly GraphServiceClient graph;
        private readonly MicrosoftIdentityConsentAndConditionalAccessHandler consentHandler;

        public ImportGroupsDialogViewModel(GraphServiceClient graph, MicrosoftIdentityConsentAndConditionalAccessHandler consentHandler, string tenantId)
        {
            this.graph = graph;
            this.consentHandler = consentHandler;
            TenantId = tenantId;
        }

        public string TenantId { get; }

        public List<ImportGroup> ImportGroups { get; private set; } = [];

        public string ScopeMessage { get; private set; }

        public async Task LoadGroups()
        {
            try
            {
                var groups = new List<ImportGroup>();
                // Only id and displayName are requested, the two values each ImportGroup keeps.
                var page = await graph.Groups.GetAsync(r => r.QueryParameters.Select = ["id", "displayName"]);
                while (page != null)
                {
                    groups.AddRange(page.Value.Select(g => new ImportGroup { ExtId = g.Id, GroupName = g.DisplayName }));
                    // Graph gives a next link while more pages remain; a null link ends the loop.
                    page = page.OdataNextLink == null ? null : await graph.Groups.WithUrl(page.OdataNextLink).GetAsync();
                }
                ImportGroups = groups;
                // A successful read clears the message left by an earlier failure.
                ScopeMessage = null;
            }
            catch (Exception ex)
            {
                ScopeMessage = ConsentDialog.Handle(consentHandler, ex);
            }
        }
    }
}
