// Stand-in for the maker's CEImport library (not served here): the batch members and account kinds the monitor list's roll back and deletion use, written from their callers in src/.
using CEImport.Settings;

namespace CEImport
{
    public partial class BaseDocumentProcess
    {
        /// <summary>
        /// The process id to log under while the batch's own row id is still 0.
        /// </summary>
        public int ProcessIdTemp { get; set; }

        public BaseAccountSettings AccountSettings { get; set; }

        public string UniqueUri { get; set; }

        public string ProcessingMailFolder { get; set; }

        public string SrcMailFolder { get; set; }

        public MailAccountUser CurrentMailAccountUser { get; set; }

        public string ZoneSelectionWorkingFolder { get; set; }

        public string InsertedFilesFolder { get; set; }

        public string BatchStatesFolder { get; set; }

        public string BatchSplitFolder { get; set; }
    }
}

namespace CEImport.Settings
{
    public enum AccountTypes
    {
        FileSystem = 1,
        MicrosoftExchange = 2,
        ExchangeOnline = 3,
    }

    public class MailAccountUser
    {
        public string UserName { get; set; }

        public string Mailbox { get; set; }
    }

    public partial class BaseAccountSettings
    {
        public AccountTypes AccountType { get; set; }

        public List<MailAccountUser> MailAccountUsers { get; set; } = new();
    }
}
