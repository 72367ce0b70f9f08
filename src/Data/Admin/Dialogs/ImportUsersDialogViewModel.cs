using Microsoft.Graph;
using Microsoft.Identity.Web;

namespace CyteNix.Data.Admin.Dialogs
{
    /// <summary>
    /// A directory user offered for import.
    /// </summary>
    public class ImportUser
    {
        public string ExtId { get; set; }
        public string UserName { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// The import users dialog: LoadUsers reads every user of the directory through Microsoft
    /// Graph, page by page. A failed read shows its message as ScopeMessage in place of the list;
    /// a sign-in that lacks consent for Graph is handed to the consent handler, which signs in again.
    /// </summary>
    public class ImportUsersDialogViewModel
    {
        private readonly GraphServiceClient graph;
        private readonly MicrosoftIdentityConsentAndConditionalAccessHandler consentHandler;

        public ImportUsersDialogViewModel(GraphServiceClient graph, MicrosoftIdentityConsentAndConditionalAccessHandler consentHandler)
        {
            this.graph = graph;
            this.consentHandler = consentHandler;
        }

        public List<ImportUser> ImportUsers { get; private set; } = [];

        public string ScopeMessage { get; private set; }

        public async Task LoadUsers()
        {
            try
            {
                var users = new List<ImportUser>();
                var page = await graph.Users.GetAsync(r => r.QueryParameters.Select = ["id", "userPrincipalName", "mail", "givenName", "surname"]);
                while (page != null)
                {
                    users.AddRange(page.Value.Select(u => new ImportUser { ExtId = u.Id, UserName = u.UserPrincipalName, Email = u.Mail, FirstName = u.GivenName, LastName = u.Surname }));
                    page = page.OdataNextLink == null ? null : await graph.Users.WithUrl(page.OdataNextLink).GetAsync();
                }
                ImportUsers = users;
                ScopeMessage = null;
            }
            catch (Exception ex)
            {
                ScopeMessage = ConsentDialog.Handle(consentHandler, ex);
            }
        }
    }

    internal static class ConsentDialog
    {
        /// <summary>
        /// Hands a missing consent to the handler and returns the message the dialog shows.
        /// </summary>
        internal static string Handle(MicrosoftIdentityConsentAndConditionalAccessHandler consentHandler, Exception ex)
        {
            if (ex is MicrosoftIdentityWebChallengeUserException || ex.InnerException is MicrosoftIdentityWebChallengeUserException)
            {
                consentHandler.HandleException(ex);
            }
            return ex.Message;
        }
    }
}
