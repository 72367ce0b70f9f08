// Stand-in for the maker's CECommon library (not served here): its enums and enum extensions, written from their callers in src/.
// Names that callers use for the same thing share one value, unless a switch in src/ holds both.
namespace CECommon
{
    /// <summary>
    /// How users sign in (setting Authentication:AuthenticationType).
    /// </summary>
    public enum AuthenticationTypes
    {
        None = 0,
        AD = 1,
        AzureAD = AD,
        Msal = AD,
        Windows = 2,
        ActiveDirectory = Windows,
        SAML2 = 3,
        Saml2 = SAML2,
        OAUTH2 = 4,
        OpenIdConnect = OAUTH2,
        EntraId = OAUTH2,
        Internal = 5,
        Local = Internal,
        DotNET = 6,
        SQLServer = 7,
        Forms = 8,
        Ldap = 9,
        External = 10,
        Mixed = 11,
        Combined = Mixed,
        AppOnly = 12,
        AppHybrid = 13,
    }

    /// <summary>
    /// Claim types a role's claims are stored under.
    /// </summary>
    public enum ClaimGroups
    {
        Modules = 1,
        Module = Modules,
        Profiles = 2,
        Profile = Profiles,
        Workflows = 3,
        Screen = Workflows,
        OtherActions = 4,
        General = OtherActions,
        project_id = 5,
        LimitAccountStatic = project_id,
        account_id = 6,
        LimitWorkflows = account_id,
    }

    /// <summary>
    /// Kind of a security role: a role with rights, or a department limiting projects and accounts.
    /// </summary>
    public enum RoleTypes
    {
        Security = 1,
        UserRole = Security,
        Admin = Security,
        department = 2,
        Department = department,
        User = department,
    }

    /// <summary>
    /// State of a process's current activity, and of a process step.
    /// </summary>
    public enum ActivityStates
    {
        No_state = 0,
        Initialized = 1,
        ProcessInitialized = Initialized,
        Ready = 2,
        READY = Ready,
        Queued = 3,
        Pending = 4,
        Waiting = 5,
        WAITING = Waiting,
        Processing = 6,
        PROCESSING = Processing,
        Running = Processing,
        STARTED = Processing,
        Active = Suspended,
        InUse = 8,
        RESERVED = InUse,
        Locked = InUse,
        Editable = No_state,
        Preview = 10,
        Suspending = 11,
        Suspended = 12,
        SUSPENDED = Suspended,
        Suspended_by_user = Suspended,
        Pause = 13,
        Parked = 14,
        Hibernate = 15,
        Completing = 16,
        Completed = 17,
        COMPLETED = Completed,
        Finished = Completed,
        FinishedOk = Completed,
        SuccessfullyCompleted = Completed,
        ProcessedFinishedSuccessfully = Completed,
        DONE = Completed,
        ENDED = Completed,
        Processed = 18,
        Error = 19,
        ERROR = Error,
        VALIDATIONERROR = 20,
        Rejected = 21,
        Deleted = 22,
        Aborted = 23,
        Terminated = 24,
        Quarantined = 25,
        Recieved = 26,
        WaitForReply = 27,
        Ok = 28,
    }

    /// <summary>
    /// Kind of activity a process runs, and of a process step.
    /// </summary>
    public enum ActivityTypes
    {
        Start = 1,
        CREATE = 2,
        Import = 3,
        Upload = 4,
        Capture = DocReview,
        Sort = Validation,
        ServiceArea = ZoneSelection,
        PostDocSortReview = 8,
        PostOrProfileServiceAreaReview = 9,
        PostOrProfileDocumentReview = 10,
        ZoneSelection = 11,
        SelectZone = ZoneSelection,
        SelectZoneExternal = 12,
        OnClientZoneSelection = SelectZoneExternal,
        Validation = 13,
        VALIDATION = Validation,
        ValidationOnce = Validation,
        ValidationExternal = 14,
        OnClientValidation = ValidationExternal,
        DocReview = 15,
        DocumentReview = DocReview,
        DOCUMENTREVIEW = DocReview,
        DocReviewExternalActivity = DocReview,
        DocReviewExternal = 16,
        OnClientDocReview = DocReviewExternal,
        MODULE_VALIDATION = 17,
        DISPOSITION = 18,
        MODULE_DISPOSITION = 19,
        MODULE_DOCUMENTREVIEW = 20,
        GroupageZoneSelection = 21,
        GroupageValidation = 22,
        GroupageDocReview = 23,
        BatchOpen = 24,
        UserTask = 25,
        Manual = 26,
        UserActivityEnded = 27,
        Monitor = 28,
        Script = 29,
        Suspend = 30,
        ProcessWatchdog = 31,
        Error = 32,
        Failed = 33,
        Cancelled = 34,
        External = 35,
        ExternalEnded = 36,
        SendMessage = 37,
        SendMessageEnded = 38,
        Execute = 39,
        ExecuteEnded = 40,
        MessageInfo = 41,
        MessageClosed = 42,
        MessageFatalError = 43,
        ExternalProcessStart = 44,
        ExternalProcessInformation = 45,
        ExternalProcessEnd = 46,
        Export = 47,
        ExportToExternalSystem = 48,
        DispatchResult = 49,
        SaveResult = 50,
        ProcessFinished = 51,
    }

    /// <summary>
    /// State of a process.
    /// </summary>
    public enum ProcessStates
    {
        Init = 1,
        AccountProcessInit = 2,
        WorkflowProcessInit = 3,
        Start = 4,
        StartProcess = Start,
        Ready = 5,
        Wa_te_werken = Ready,
        Awaiting = 6,
        PreStep = Ready,
        RuleMatching = 8,
        Pumping = 9,
        Activity = 10,
        UserProcessing = 11,
        ExternalProcess = 12,
        ExternalProcessing = ExternalProcess,
        ExternalUserProcessing = ExternalProcess,
        Waiting = ExternalProcess,
        UrlTransform = 13,
        UploadApi = 14,
        UploadEmail = 15,
        ApiUpload = 16,
        UserUpload = 17,
        UiPluginTrigger = 18,
        ActiveWatchdogRunning = 19,
        WAITFORDATA = 20,
        WAITFORRESULT = 21,
        Suspended = 22,
        PAUSED = Suspended,
        Aborted = 23,
        STOPPED = Aborted,
        Error = 24,
        ERROR = Error,
        FailedAttempt = 25,
        CompleteProcess = 26,
        SendCompletionMail = 27,
        Finished = 28,
        Completed = Finished,
        TransactionFinished = 29,
        Copied = 30,
        ExternalAck = 31,
        ProcessingRemoved = 32,
        Archived = 33,
        Deleted = 34,
        D = Deleted,
        DeletionPending = 35,
        ForceDeleted = 36,
        SW = 37,
        SW4FD = 38,
        SW4RD = 39,
        SW4ToF = 40,
    }

    /// <summary>
    /// Kind of an imported object.
    /// </summary>
    public enum ImportObjectTypes
    {
        None = 0,
        NA = None,
        Unknown = 1,
        File = 2,
        Folder = 3,
        Email = 4,
        Mail = Email,
        Eml = 5,
        MailWithAttachment = 6,
        AttachmentInMail = 7,
        FileInMail = AttachmentInMail,
        CompressedFile = 8,
        ZipFile = CompressedFile,
        AttachmentInZip = 9,
        FileInZip = AttachmentInZip,
        PST = 10,
        Csv = 11,
        Json = 12,
        Xml = 13,
        Xlsx = 14,
        Batch = 15,
        Import = 16,
        API = 17,
        WebApi = API,
    }

    /// <summary>
    /// Action that started a process (no caller names a value).
    /// </summary>
    public enum InitProcessActions
    {
    }

    /// <summary>
    /// The program running the library code.
    /// </summary>
    public enum ExecutingAssembly
    {
        Portal = 1,
        CEWeb = 2,
        Validation = 3,
        DeveloperStudio = 4,
        PollService = 5,
        WebPortal = 6,
    }

    /// <summary>
    /// Assembly values that callers name as Assemblies.X and Global.Assemblies.X.
    /// </summary>
    public class Assemblies
    {
        public const ExecutingAssembly PollService = ExecutingAssembly.PollService;
        public const ExecutingAssembly WebPortal = ExecutingAssembly.WebPortal;
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The display text of an enum value: its name.
        /// </summary>
        public static string Description(this Enum value)
        {
            return value.ToString();
        }
    }
}
