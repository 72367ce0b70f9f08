/*
 * Backs a monitor page that lists external processes and lets a user search, inspect, roll back,
 * reprocess, delete, re-prioritize and move them. The owning page constructs it, assigns the UI
 * and logging callbacks, loads data through RefreshCollection and passes the grid's selection in
 * through OnSelect, and the batch actions then work on SelectedItems. Each operation opens its own
 * DI scope, resolves MonitorService from it, and reports outcomes through SendMessage and
 * SendError, which forward localization keys and parameters to the owner's callbacks.
 * Reprocessing, deletion, activity changes and quarantine state changes run inside a ModalService
 * confirmation callback, and most mutating actions end by invoking RefreshCollectionAction so the
 * owner can reload.
 */
using CEImport;
using CEImport.BaseConnectors;
using CEImport.Settings;
using CECommon;
using CECommon.Structures;
using static CyteNix.Data.Monitor.LogTracer;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Pages;
using CyteNix.Services;
using System.Threading.Tasks;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc;

namespace CyteNix.Data.Monitor
{
    /// <summary>
    /// Callers must assign StateHasChanged, Localize and LogError after construction, because they
    /// are invoked without null checks; RefreshCollectionAction and the two send delegates are
    /// invoked null-conditionally and may stay unset.
    /// </summary>
    public class MonitorListViewModel : IDisposable
    {
        /// <summary>
        /// Guards Dispose so the cleanup in Dispose(bool) runs only once.
        /// </summary>
        private bool isDisposed;
        /// <summary>
        /// Every operation creates its own scope from this factory and resolves MonitorService from
        /// it, so the service lives only for that one call or confirmation callback.
        /// </summary>
        private IServiceScopeFactory ScopeFactory { get; set; }
        private ModalService ModalService { get; set; }
        internal SpinnerService SpinnerService { get; set; }
        /// <summary>
        /// Re-render callback; RefreshCollection and ShowHistory call it directly, so it must be
        /// set before either runs.
        /// </summary>
        internal Action StateHasChanged { get; set; }
        /// <summary>
        /// Invoked after mutating operations so the owner can reload the grid; left null, it is
        /// simply skipped.
        /// </summary>
        internal Action RefreshCollectionAction { get; set; }
        /// <summary>
        /// Arguments are (title, message key, parameters), the order in which SendMessage and
        /// SendError pass them.
        /// </summary>
        internal Action<string, string, string[]> SendMessageAction { get; set; }
        internal Action<string, string, string[]> SendErrorAction { get; set; }
        internal Action<string, string[]?> LogInfo { get; set; }
        internal Action<string, string[]?> LogDebug { get; set; }
        internal Action<string, string[]?, Exception> LogError { get; set; }
        internal IStringLocalizer<MonitorList> Localize { get; set; }

        private string searchText = "";
        /// <summary>
        /// Supplies the scope for process queries and the UserDisplayName written into audit steps
        /// and notes.
        /// </summary>
        private ClaimsGroup ClaimsGroup { get; set; }
        #region Public Properties
        /// <summary>
        /// Set to true by ShowHistory together with HistoryProcessSteps; nothing in this class sets
        /// it back.
        /// </summary>
        internal bool IsHistoryDialogVisible { get; set; }
        internal IEnumerable<ProcessStep> HistoryProcessSteps { get; set; }
        /// <summary>
        /// FilterCollection rebuilds the Filtered list from Internal, and Internal holds the full
        /// set loaded by the unpaged RefreshCollection.
        /// </summary>
        public List<ExternalProcessInfo> BatchCollectionFiltered { get; set; }
        public List<ExternalProcessInfo> BatchCollectionInternal { get; set; }

        public string SearchText
        {
            get => searchText;
            set
            {
                // A null value always passes this test, because the short-circuit skips Equals. A
                // change only in letter case is ignored, so setting 'ABC' after 'abc' keeps the
                // old text and the old filter.
                if (value is null || !value.Equals(searchText, StringComparison.InvariantCultureIgnoreCase))
                {
                    searchText = value;
                    // Null, or text of three or more characters, re-filters at once. Shorter text,
                    // including an empty string, is stored, but the filtered list keeps its
                    // previous contents until FilterCollection runs again.
                    if (value is null || value.Length >= 3)
                        FilterCollection();
                }
            }
        }
        /// <summary>
        /// Builds a fresh list and swaps it into BatchCollectionFiltered in one assignment, so
        /// readers never see a half-filled list. Matching is case-insensitive through ToLower on
        /// both sides, and null text fields simply do not match. With an empty search every item
        /// matches, since DateString.StartsWith of an empty string is true.
        /// </summary>
        internal void FilterCollection()
        {
            string lcSearch = (this.searchText ?? "").ToLower();
            List<ExternalProcessInfo> ls = [];
            foreach (var item in BatchCollectionInternal)
            {
                // ProcessId must equal the whole search text, DateString must start with it, and
                // the other fields may contain it anywhere. For example, search '12' hits
                // ProcessId 12 but not 120, and hits a tag 'A12B'.
                if (
                       (item.Workflow?.ToLower().Contains(lcSearch) ?? false)
                    || (item.ProcessTag1?.ToLower().Contains(lcSearch) ?? false)
                    || (item.ProcessTag2?.ToLower().Contains(lcSearch) ?? false)
                    || (item.ProcessTag3?.ToLower().Contains(lcSearch) ?? false)
                    || (item.ProcessTag4?.ToLower().Contains(lcSearch) ?? false)
                    || (item.ProcessTag5?.ToLower().Contains(lcSearch) ?? false)
                    || (item.ProcessTagDescription?.ToLower().Contains(lcSearch) ?? false)
                    || item.ProcessId.ToString().Equals(lcSearch)
                    || item.DateString.ToLower().StartsWith(lcSearch)
                    || (item.ExternalProcessNote?.ToLower().Contains(lcSearch) ?? false)
                    || (item.User?.ToLower().Contains(lcSearch) ?? false)
                    || item.ActivityStateString.ToString().ToLower().Contains(lcSearch)
                    || item.TypeString.ToLower().Contains(lcSearch)
                    || (item.ActivityStateTranslated?.ToLower().Contains(lcSearch) ?? false))
                    ls.Add(item);
            }
            BatchCollectionFiltered = ls;
        }

        private IEnumerable<ExternalProcessInfo> selectedItems = Enumerable.Empty<ExternalProcessInfo>();
        /// <summary>
        /// A null assignment becomes an empty sequence, so SelectedItems itself is never null.
        /// </summary>
        public IEnumerable<ExternalProcessInfo> SelectedItems { get => selectedItems; set => selectedItems = value ?? Enumerable.Empty<ExternalProcessInfo>(); }

        #endregion

        /// <summary>
        /// Only stores the dependencies and starts with an empty internal list; the UI callbacks
        /// and Localize are assigned afterwards by the owner.
        /// </summary>
        public MonitorListViewModel(ClaimsGroup cg, ModalService modalService, IServiceScopeFactory scopeFactory)
        {
            this.ModalService = modalService;
            this.ScopeFactory = scopeFactory;
            this.ClaimsGroup = cg;

            BatchCollectionInternal = [];
        }

        /// <summary>
        /// Receives the grid's selection; every batch action below reads SelectedItems, so this
        /// must run before them.
        /// </summary>
        public void OnSelect(IEnumerable<ExternalProcessInfo> items)
        {
            this.SelectedItems = items;
        }

        /// <summary>
        /// Loads all processes for the claims group into BatchCollectionInternal, applies the
        /// current search and re-renders. The result is always null; callers read the lists
        /// instead. Selection and the internal list are cleared first, so on failure the list stays
        /// empty and the exception propagates to the caller.
        /// </summary>
        public async Task<List<ExternalProcessInfo>?> RefreshCollection()
        {
            this.SelectedItems = Enumerable.Empty<ExternalProcessInfo>();
            this.BatchCollectionInternal.Clear();
            try
            {
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();

                    var qu = await svc.GetAllExternalProcesses(ClaimsGroup);

                    foreach (var eProcess in qu)
                    {
                        // A process whose object path is set but whose file is missing is shown as
                        // Deleted; only the in-memory item changes. An empty or whitespace path
                        // leaves the loaded state as it is.
                        if (!string.IsNullOrWhiteSpace(eProcess.ExternalProcessObjectPath) && !System.IO.File.Exists(eProcess.ExternalProcessObjectPath))
                            eProcess.ActivityState = ActivityStates.Deleted;
                        this.BatchCollectionInternal.Add(eProcess);
                    }
                    // Re-applies the current search text so the visible list matches the new data
                    // before re-rendering.
                    FilterCollection();
                    StateHasChanged();
                }
                return null;
            }
            catch (Exception)
            {
                throw;//rethrow exception to be logged
            }
        }

        /// <summary>
        /// Paged variant: passes filters, sorts, page and page size to the service and returns its
        /// page directly, leaving both collections untouched. Unlike the unpaged overload it
        /// neither re-renders nor clears the internal list, and errors propagate without a catch.
        /// </summary>
        public async Task<PagedResult<ExternalProcessInfo>?> RefreshCollection(int page, int pageSize, List<FilterCondition>? filterConditions= null, List<SortCondition>? sortConditions = null)
        {
            this.SelectedItems = Enumerable.Empty<ExternalProcessInfo>();
            using (var scope = ScopeFactory.CreateScope())
            {
                var svc = scope.ServiceProvider.GetService<MonitorService>();

                var result = await svc.GetAllExternalProcessesPaged(ClaimsGroup, filterConditions, sortConditions,  page, pageSize);

                foreach (var eProcess in result.Items)
                {
                    // Same missing-file rule as the unpaged load, applied to the page items before
                    // they are returned.
                    if (!string.IsNullOrWhiteSpace(eProcess.ExternalProcessObjectPath) && !System.IO.File.Exists(eProcess.ExternalProcessObjectPath))
                        eProcess.ActivityState = ActivityStates.Deleted;
                }
                return result;
            }
        }

        /// <summary>
        /// Returns the rollback steps as a list, or null after logging and reporting a failure. The
        /// query uses the ProcessId of the first selected item.
        /// </summary>
        public async Task<List<ProcessStep>?> LoadRollbackSteps(int processId)
        {
            var selectedItem = SelectedItems.FirstOrDefault();
            try
            {
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();
                    var res = await svc.GetAllRollbackSteps(selectedItem!.ProcessId);
                    return res.ToList();
                }
            }
            catch (Exception e)
            {
                LogError.Invoke("Error LoadRollbackSteps", null, e);
                SendError("Message_Error_ProcessSteps_Load", [selectedItem!.ProcessId.ToString()]);
            }
            return null;
        }

        /// <summary>
        /// Builds a text trace of the service log files touched by the single selected process and
        /// streams it to the browser as LogTrace_&lt;id&gt;.txt. Returns false only when nothing is
        /// selected; otherwise true, even after a failure that was logged and reported.
        /// </summary>
        public async Task<bool> DownloadLog(IJSRuntime js)
        {
            // SingleOrDefault throws when more than one item is selected, and this call sits
            // outside the try block, so that exception reaches the caller.
            var selectedItem = SelectedItems.SingleOrDefault();
            if (selectedItem is null) return false;
            try
            {
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();
                    // The step sequence is reversed before scanning, so trace files are collected
                    // in the opposite order to the service's result.
                    var res = (await svc.GetAllProcessStepsDesc(selectedItem!.ProcessId)).Reverse();
                    string? LogFolderPath = await svc.GetProcessLogFolder(selectedItem!.ProcessId);
                    var levs = new List<LogTraceFile>();
                    foreach (var step in res)
                    {
                        // Only steps whose user contains \service_ in any letter case are traced.
                        // A user such as HOST1\service_import yields Host HOST1 and Service
                        // service_import in their original casing. StartProcessTime must be set
                        // for these steps, since .Value throws otherwise and the catch reports it.
                        if (step.User.ToLower().Contains("\\service_"))
                        {
                            // Adds one entry per distinct host, service and start day (yyyyMMdd).
                            // The comparison against Host + '\' + Service is case-sensitive, so
                            // users differing only in case produce separate entries.
                            if (!levs.Any(p => step.User.Equals(p.Host + "\\" + p.Service) && p.Date.Equals(step.StartProcessTime.Value.ToString("yyyyMMdd"))))
                            {
                                levs.Add(new LogTraceFile
                                {
                                    Host = step.User.Split('\\')[0],
                                    Service = step.User.Split('\\')[1],
                                    Date = step.StartProcessTime.Value.ToString("yyyyMMdd")
                                });
                            }
                        }
                    }
                    // LogTracer is given the process's log folder and the collected entries and
                    // returns the combined trace text for this process id.
                    var s = new LogTracer(LogFolderPath).Trace(levs, selectedItem.ProcessId);

                    string file = "LogTrace_" + selectedItem.ProcessId.ToString() + ".txt";
                    
                    // The text is encoded as UTF-8 and wrapped in a DotNetStreamReference so the
                    // JS function downloadFileFromStream can read it as a stream; both are
                    // disposed once the call completes.
                    using (var fileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(s)))
                    {
                        var fileName = Path.GetFileName(file);
                        using var streamRef = new DotNetStreamReference(fileStream);
                        await js.InvokeVoidAsync("downloadFileFromStream", fileName, streamRef);
                    }
                }                
            }
            catch (Exception e)
            {
                LogError.Invoke("Error DownloadLog", null, e);
                SendError("Message_Error_DownloadLog", [selectedItem!.ProcessId.ToString()]);
            }
            return true;
        }

        /// <summary>
        /// Loads the steps of the first selected process into HistoryProcessSteps, opens the
        /// history dialog and re-renders. Always returns true; on failure the error is logged and
        /// reported and the dialog flag keeps its previous value.
        /// </summary>
        public async Task<bool> ShowHistory()
        {
            var selectedItem = SelectedItems.FirstOrDefault();

            try
            {
                using (var scope = ScopeFactory.CreateScope())
                {
                    var svc = scope.ServiceProvider.GetService<MonitorService>();
                    HistoryProcessSteps = await svc.GetAllProcessStepsDesc(selectedItem!.ProcessId);
                    IsHistoryDialogVisible = true;
                    this.StateHasChanged();
                }
            }
            catch (Exception e)
            {
                LogError.Invoke("Error ShowHistory", null, e);
                SendError("Message_Error_ShowHistory", [selectedItem!.ProcessId.ToString()]);
            }
            return true;
        }

        /// <summary>
        /// Undoes a document process according to its source. A non-empty ProcessingMailFolder
        /// marks a mail batch: for Microsoft Exchange the message is moved from the processing
        /// folder back to its source folder, file system and Exchange Online accounts throw
        /// NotSupportedException, and other account types do nothing. Without a mail folder, WebApi
        /// imports and file system accounts are rolled back by FileSystemConnector, and anything
        /// else throws NotSupportedException.
        /// </summary>
        protected void RollbackProcess(BaseDocumentProcess docProcess)
        {
            if (!string.IsNullOrEmpty(docProcess.ProcessingMailFolder)) //Mail
            {
                BaseAccountSettings currAccount = docProcess.AccountSettings;

                switch (currAccount.AccountType)
                {
                    case AccountTypes.MicrosoftExchange:
                        EwsConnector connector = new EwsConnector();
                        // Finds the current mailbox user in the account's user list by user name
                        // and mailbox; List.FindIndex yields -1 when no entry matches, and that
                        // value is passed on unchanged.
                        int mailIndex = currAccount.MailAccountUsers.FindIndex(p => p.UserName.Equals(docProcess.CurrentMailAccountUser.UserName) && p.Mailbox.Equals(docProcess.CurrentMailAccountUser.Mailbox));
                        connector.MoveMessageManualAction(docProcess, currAccount, mailIndex, docProcess.UniqueUri, docProcess.ProcessingMailFolder, docProcess.SrcMailFolder, docProcess.ProcessId, true, true);
                        break;
                    case AccountTypes.FileSystem:
                    case AccountTypes.ExchangeOnline:
                        throw new NotSupportedException();
                    default:
                        break;
                }
            }
            else
            {
                // WebApi imports go to FileSystemConnector without the account settings being
                // read.
                if (docProcess.Info.ObjectType == ImportObjectTypes.WebApi)
                {
                    FileSystemConnector fsc = new();
                    fsc.RollBackProcess(docProcess);
                }
                else
                {
                    BaseAccountSettings currAccount = docProcess.AccountSettings;
                    if (currAccount.AccountType == AccountTypes.FileSystem)
                    {
                        FileSystemConnector fsc = new();
                        fsc.RollBackProcess(docProcess);
                    }
                    else
                        throw new NotSupportedException();
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, then handles each selected process that is not Deleted: a WebApi
        /// batch is rolled back and recreated as a new record, and any other batch is flagged for
        /// reprocessing. A failure on one item is logged and reported and the loop moves on, while
        /// a failure outside the loop is reported once. The collection is refreshed after the scope
        /// closes.
        /// </summary>
        internal void RemoveAndReprocess()
        {
            ModalService.ShowPopupConfirm(GetTranslation("Confirm_Reprocess_Title"), GetTranslation("Confirm_Reprocess_Message"), async () =>
            {
                try
                {
                    using (var scope = ScopeFactory.CreateScope())
                    {
                        var svc = scope.ServiceProvider.GetService<MonitorService>();

                        List<int> items = SelectedItems.Select(p => p.ProcessId).ToList();
                        
                        foreach (var selectedItem in SelectedItems)
                        {
                            //to be reprocessed in background
                            if (selectedItem.ActivityState != ActivityStates.Deleted)
                            {
                                BaseDocumentProcess docProcess = null;
                                try
                                {
                                    if (selectedItem.ImportObjectType == ImportObjectTypes.WebApi)
                                    {
                                        try
                                        {
                                            // A missing or unreadable object file leaves
                                            // docProcess null, which triggers the rebuild below
                                            // instead of aborting the item.
                                            docProcess = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(selectedItem.ExternalProcessObjectPath);
                                        }
                                        catch (Exception) { }

                                        var allSteps = await svc.GetAllProcessStepsDesc(selectedItem.ProcessId);
                                        // The last step in the returned sequence is taken as
                                        // initStep; Last throws on an empty sequence, and the
                                        // per-item catch reports that.
                                        ProcessStep? initStep = allSteps.Last();

                                        if (docProcess is null)
                                        {
                                            docProcess = new BaseDocumentProcess();
                                            // The working folders are derived from the directory
                                            // two levels above the initial step's object file. For
                                            // '/w/B/S/o' the base is '/w/B', and each folder is
                                            // that base combined with a state's id.
                                            string tmpP = Path.GetDirectoryName(Path.GetDirectoryName(initStep.ObjectPath));//when removed walk 1 step back
                                            docProcess.AttachmentWorkingFolder = Path.Combine(tmpP, DocProcessStates.Attachment.ToId());
                                            docProcess.ValidationWorkingFolder = Path.Combine(tmpP, DocProcessStates.Validation.ToId());
                                            docProcess.ZoneSelectionWorkingFolder = Path.Combine(tmpP, DocProcessStates.ZoneSelection.ToId());
                                            docProcess.InsertedFilesFolder = Path.Combine(tmpP, DocProcessStates.Inserted.ToId());
                                            docProcess.BatchStatesFolder = Path.Combine(tmpP, DocProcessStates.Archived.ToId());
                                            docProcess.BatchSplitFolder = Path.Combine(tmpP, DocProcessStates.Batches.ToId());
                                            docProcess.ApiImportFolder = Path.Combine(tmpP, DocProcessStates.ApiImport.ToId());
                                            docProcess.Info = new ImportInfo() {ObjectType = ImportObjectTypes.WebApi };
                                        }
                                        // EntityProcess is replaced in both cases, so the logging
                                        // calls below receive this process id with state Awaiting.
                                        docProcess.EntityProcess = new CECommon.Structures.Process() { ProcessState = ProcessStates.Awaiting, Id = selectedItem.ProcessId };

                                        BaseDocumentProcess objInit = null;
                                        try
                                        {
                                            objInit = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(initStep.ObjectPath);
                                        }
                                        catch (Exception) { }
                                        // Without the initial step's object there is nothing to
                                        // reprocess from, so the item fails before any step is
                                        // logged or any file is rolled back.
                                        if (objInit is null) throw new Exception($"Initial step object of batch '{selectedItem.ProcessId}' could not be read at {initStep.ObjectPath}");

                                        // Order matters: a Monitor step is opened, files are
                                        // rolled back, then the step is closed as Aborted with a
                                        // note that puts the acting user in front of the existing
                                        // process note. Trim removes the trailing space when the
                                        // process note is empty.
                                        var st = await svc.LogStartProcessStep(docProcess, new ActivityContainer() { Name = "Monitor", ActivityType = ActivityTypes.Monitor }, ClaimsGroup.UserDisplayName, true);
                                        //rollback the process
                                        FileSystemConnector fsc = new();
                                        fsc.RollBackProcess(docProcess);

                                        var res = await svc.LogEndProcessStep(docProcess, ActivityStates.Aborted, ("[Reprocessed by " + ClaimsGroup.UserDisplayName + "] " + selectedItem.ExternalProcessNote).Trim(), true);

                                        //create new record flagged for reprocessing
                                        if (objInit is not null)
                                        {
                                            // ReprocessApiBatch creates the new record from the
                                            // initial step object and returns its id, which is
                                            // reported next to the old id.
                                            int newId = await svc.ReprocessApiBatch(selectedItem.ProcessId, objInit, initStep);
                                            var resLogStats = await svc.LogProcessStats(docProcess, docProcess.ProcessId, null, ProcessStates.Awaiting, false);
                                            SendMessage("Message_Reprocessing", new string[] { selectedItem.ProcessId.ToString(), newId.ToString() });
                                        }
                                        objInit = null;
                                    }
                                    else
                                    {
                                        // Other batches are only moved to FailedAttempt for
                                        // pending finalization. The item's LastUpdateTime is sent
                                        // as the current timestamp and newDateTime as the one to
                                        // store.
                                        DateTime newDateTime = DateTime.Now;
                                        var pfRes = await svc.UpdatePendingFinalize(selectedItem.ProcessId, ProcessStates.FailedAttempt, selectedItem.LastUpdateTime, newDateTime, true, "Reprocess", ClaimsGroup.UserDisplayName);
                                        if (pfRes.Succeeded)
                                        {
                                            // Keeping the new timestamp on the item lets a later
                                            // action on the same row send the timestamp just
                                            // written, without a reload.
                                            selectedItem.LastUpdateTime = newDateTime;
                                            SendMessage("Message_Reprocessing_Pending", new string[] { selectedItem.ProcessId.ToString() });
                                        }
                                        else throw new Exception(pfRes.Errors.FirstOrDefault()?.Description ?? "");
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogError.Invoke($"Error RemoveAndReprocess", null, e);
                                    // SendError's object overload turns the process id into the
                                    // single message parameter.
                                    SendError("Message_Error_Reprocess_batch", selectedItem.ProcessId);
                                }
                                docProcess = null;
                            }
                        }
                        // The summary is sent only when more than one item was selected and lists
                        // every selected id, including Deleted items that were skipped and items
                        // that failed.
                        if(SelectedItems.Count() > 1) SendMessage("Removed and reprocessed batch(es) " + string.Join(", ", SelectedItems.Select(p => p.ProcessId)));
                    }
                    RefreshCollectionAction?.Invoke();
                }
                catch (Exception e)
                {
                    LogError.Invoke($"Error RemoveAndReprocess", null, e);
                    SendError("Message_Error_Reprocess");
                }
            }, true);
        }

        /// <summary>
        /// Confirms, then force-deletes every selected process whatever its state: the deletion is
        /// logged, the record is marked ForceDeleted and the batch's files are removed. Per-item
        /// failures are swallowed, and the success message names all selected ids even when some
        /// were skipped.
        /// </summary>
        internal void ForceDeletion()
        {
            ModalService.ShowPopupConfirm(GetTranslation("Confirm_ForceDeletion_Title"), GetTranslation("Confirm_ForceDeletion_Message"), async () =>
            {
                try
                {
                    using (var scope = ScopeFactory.CreateScope())
                    {

                        var svc = scope.ServiceProvider.GetService<MonitorService>();

                        foreach (var selectedItem in SelectedItems)
                        {
                            try
                            {
                                BaseDocumentProcess docProcess = null;
                                // Only a WebApi batch whose object file exists is deserialized; a
                                // read failure leaves docProcess null, and a minimal process
                                // carrying the item's priority is built below.
                                if (selectedItem.ImportObjectType == ImportObjectTypes.WebApi
                                    && System.IO.File.Exists(selectedItem.ExternalProcessObjectPath))
                                {
                                    try
                                    {
                                        docProcess = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(selectedItem.ExternalProcessObjectPath);
                                        // A deserialized process with ProcessId 0 gets the
                                        // selected id through ProcessIdTemp.
                                        if (docProcess.ProcessId == 0) docProcess.ProcessIdTemp = selectedItem.ProcessId;
                                    }
                                    catch (Exception) { }
                                }
                                try
                                {
                                    if (docProcess is null)
                                        docProcess = new() { Priority = selectedItem.Priority };
                                    // The entity starts as Aborted and is switched to ForceDeleted
                                    // before logging, so ForceDeleted is the state the log calls
                                    // receive.
                                    docProcess.EntityProcess = new CECommon.Structures.Process() { Id = selectedItem.ProcessId, ProcessState = ProcessStates.Aborted, Priority = selectedItem.Priority};
                                    ActivityContainer con = new() { Name = "Monitor", ActivityType = ActivityTypes.Monitor };

                                    docProcess.EntityProcess.ProcessState = ProcessStates.ForceDeleted;
                                    // Audit logging failures are ignored, but a failure in
                                    // LogProcessStats below jumps to the continue and skips file
                                    // cleanup for this item.
                                    try
                                    {
                                        //Log user action
                                        await svc.LogStartProcessStep(docProcess, con, ClaimsGroup.UserDisplayName, true);
                                        await svc.LogEndProcessStep(docProcess, ActivityStates.Aborted, ("[Deleted by " + ClaimsGroup.UserDisplayName + "] " + selectedItem.ExternalProcessNote).Trim(), true);
                                    }
                                    catch (Exception) { } //should not fail due to user act log

                                    //Log system process update
                                    await svc.LogProcessStats(docProcess, selectedItem.ProcessId, null, ProcessStates.ForceDeleted, false);
                                }
                                catch (Exception) { continue; } //if failed in Sql continue
                                // File cleanup runs only after the stats update succeeded. WebApi
                                // batches remove the directory named by FileName recursively;
                                // other batches delete the object file and then the message
                                // folder. Any IO error here is ignored.
                                try
                                {
                                    if (selectedItem.ImportObjectType == ImportObjectTypes.WebApi)
                                    {
                                        if (System.IO.Directory.Exists(selectedItem.FileName)) System.IO.Directory.Delete(selectedItem.FileName, true);
                                    }
                                    else
                                    {
                                        if (System.IO.File.Exists(selectedItem.ExternalProcessObjectPath)) System.IO.File.Delete(selectedItem.ExternalProcessObjectPath);
                                        if (docProcess is not null) docProcess.DeleteMsgFolder();
                                    }
                                }
                                catch (Exception) { } //should not fail due to file deletion
                                docProcess = null;

                            }
                            catch (Exception) { continue; } //if failed in Sql continue
                        }
                        // The ids are joined into one string and sent through the object overload
                        // as a single parameter.
                        SendMessage("Message_Success_ForceDelete", string.Join(", ", SelectedItems.Select(p => p.ProcessId)));
                    }
                    RefreshCollectionAction?.Invoke();
                }
                catch (Exception e)
                {
                    LogError.Invoke("Error ForceDeletion", null, e);
                    SendError("Message_Error_ForceDelete");
                }
            }, true);
        }

        /// <summary>
        /// Confirms, then deletes each selected process that is not already Deleted. WebApi batches
        /// are rolled back and logged as Deleted at once, and other batches are moved to
        /// DeletionPending. Each item's failure is logged and reported without stopping the loop.
        /// </summary>
        internal void RemoveAndDelete()
        {
            ModalService.ShowPopupConfirm(GetTranslation("Confirm_Delete_Title"), GetTranslation("Confirm_Delete_Message"), async () =>
            {

                // Collect the ids of WebApi deletions that finished and of pending updates the
                // service refused.
                var deleteSuccess = new List<int>();
                var deleteError = new List<int>();
                try
                {
                    using (var scope = ScopeFactory.CreateScope())
                    {

                        var svc = scope.ServiceProvider.GetService<MonitorService>();
                        foreach (var selectedItem in SelectedItems)
                        {
                            if (selectedItem.ActivityState != ActivityStates.Deleted)
                            {
                                BaseDocumentProcess docProcess = null;
                                try
                                {
                                    if (selectedItem.ImportObjectType == ImportObjectTypes.WebApi)
                                    {
                                        try
                                        {
                                            docProcess = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(selectedItem.ExternalProcessObjectPath);
                                            if (docProcess.ProcessId == 0) docProcess.ProcessIdTemp = selectedItem.ProcessId;
                                        }
                                        catch (Exception) { }

                                        var allSteps = await svc.GetAllProcessStepsDesc(selectedItem.ProcessId);
                                        ProcessStep? initStep = allSteps.Last();

                                        if (docProcess is null)
                                        {
                                            docProcess = new BaseDocumentProcess();
                                            string tmpP = Path.GetDirectoryName(Path.GetDirectoryName(initStep.ObjectPath));//when removed walk 1 step back
                                            docProcess.AttachmentWorkingFolder = Path.Combine(tmpP, DocProcessStates.Attachment.ToId());
                                            docProcess.ValidationWorkingFolder = Path.Combine(tmpP, DocProcessStates.Validation.ToId());
                                            docProcess.ZoneSelectionWorkingFolder = Path.Combine(tmpP, DocProcessStates.ZoneSelection.ToId());
                                            docProcess.InsertedFilesFolder = Path.Combine(tmpP, DocProcessStates.Inserted.ToId());
                                            docProcess.BatchStatesFolder = Path.Combine(tmpP, DocProcessStates.Archived.ToId());
                                            docProcess.BatchSplitFolder = Path.Combine(tmpP, DocProcessStates.Batches.ToId());
                                            docProcess.ApiImportFolder = Path.Combine(tmpP, DocProcessStates.ApiImport.ToId());
                                            docProcess.Info = new ImportInfo() { ObjectType = ImportObjectTypes.WebApi };
                                        }
                                        // Here the rollback runs before any step is logged, the
                                        // reverse of RemoveAndReprocess, where the Monitor step is
                                        // opened first.
                                        docProcess.EntityProcess = new CECommon.Structures.Process() { ProcessState = ProcessStates.Deleted, Id = selectedItem.ProcessId };
                                        //rollback the process
                                        FileSystemConnector fsc = new();
                                        fsc.RollBackProcess(docProcess);

                                        var st = await svc.LogStartProcessStep(docProcess, new ActivityContainer() { Name = "Monitor", ActivityType = ActivityTypes.Monitor }, ClaimsGroup.UserDisplayName, true);
                                        var res = await svc.LogEndProcessStep(docProcess, ActivityStates.Aborted, ("[Deleted by " + ClaimsGroup.UserDisplayName + "] " + selectedItem.ExternalProcessNote).Trim(), true);
                                        // Records state Deleted for the selected id after the
                                        // Monitor step is closed.
                                        await svc.LogProcessStats(docProcess, selectedItem.ProcessId, null, ProcessStates.Deleted, false);
                                        deleteSuccess.Add(selectedItem.ProcessId);
                                    }
                                    else
                                    {
                                        DateTime newDateTime = DateTime.Now;
                                        // Same timestamp handling as in RemoveAndReprocess, but
                                        // with DeletionPending. A refusal records the id in
                                        // deleteError and throws so that the catch reports it.
                                        var pfRes = await svc.UpdatePendingFinalize(selectedItem.ProcessId, ProcessStates.DeletionPending, selectedItem.LastUpdateTime, newDateTime, true, "Delete", ClaimsGroup.UserDisplayName);
                                        if (pfRes.Succeeded)
                                        {
                                            selectedItem.LastUpdateTime = newDateTime;
                                            SendMessage("Message_Deletion_Pending", new string[] { selectedItem.ProcessId.ToString() });
                                        }
                                        else
                                        {
                                            deleteError.Add(selectedItem.ProcessId);
                                            throw new Exception(pfRes.Errors.FirstOrDefault()?.Description ?? "");
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    LogError.Invoke($"Failed removing batch {selectedItem.ProcessId}", null, e);
                                    SendError("Message_Error_Delete_batch", selectedItem.ProcessId);
                                }
                                docProcess = null;
                            }
                        }
                    }
                    RefreshCollectionAction?.Invoke();
                }
                catch (Exception e)
                {
                    LogError.Invoke("Error RemoveAndDelete", null, e);
                    SendError("Message_Error_Delete");
                }
            }, true);
        }

        /// <summary>
        /// Changes the activity state of every selected process. Returns false without doing
        /// anything when nothing is selected or when the selected rows differ in process state,
        /// activity state or activity name; otherwise it returns true, even if individual updates
        /// fail.
        /// </summary>
        internal async Task<bool> ChangeState(ActivityStates newState)
        {
            var anyDiffRows = SelectedItems.Any() && SelectedItems.All(p =>
                  p.ProcessState == SelectedItems.First().ProcessState
                  && p.ActivityState == SelectedItems.First().ActivityState
                  && p.ActivityName.Equals(SelectedItems.First().ActivityName));//cant have different databaseRecord..DID

            if (!anyDiffRows) return false;
            using (var scope = ScopeFactory.CreateScope())
            {
                DateTime newDateTime = DateTime.Now;
                var svc = scope.ServiceProvider.GetService<MonitorService>();
                // Quarantined selections need confirmation: the updates run later in the popup
                // callback, so this method returns true before they happen. Priority is sent as 0
                // in that branch and as each item's own priority in the other.
                if (SelectedItems.First().ActivityState == ActivityStates.Quarantined)
                {
                    ModalService.ShowPopupConfirm(GetTranslation("Confirm_ChangeState_Title"), GetTranslation("Confirm_ChangeState_Message"), async () =>
                    {
                        foreach (var selectedItem in SelectedItems)
                        {
                            try
                            {
                                // The audit text comes from a translated format, filled with the
                                // old state text and the new state name.
                                var res = await svc.UpdateStateChangedMonitor(selectedItem.ProcessId, newState, 0, 0, selectedItem.LastUpdateTime, newDateTime, true, string.Format(GetTranslation("Changed state from {0} to {1}"), selectedItem.ActivityStateString, newState.ToString()), ClaimsGroup.UserDisplayName);
                                if (res.Succeeded)
                                {
                                    selectedItem.LastUpdateTime = newDateTime;
                                }
                                else
                                {
                                    throw new Exception(res.Errors.FirstOrDefault()?.Description ?? "");
                                }
                                // Reached only after a successful update, since a refusal throws
                                // above.
                                SendMessage("Message_Success_ChangeState", [selectedItem.ProcessId.ToString(), newState.ToString()]);
                            }
                            catch (StateOutOfSynchException)
                            {
                                // Out-of-sync and locked records get their own messages without a
                                // log entry, and the loop goes on to the next item.
                                SendError("Message_Error_BatchOutofSync", selectedItem.ProcessId);
                            }
                            catch (StateLockedException)
                            {
                                SendError("Message_Error_BatchLocked", selectedItem.ProcessId);
                            }
                            catch (Exception e)
                            {
                                LogError.Invoke($"Failed changing state for batch {selectedItem.ProcessId}", null, e);
                                SendError("Message_Error_ChangeState_batch", selectedItem.ProcessId);
                            }
                        }
                        RefreshCollectionAction?.Invoke();
                    }, true);
                }
                else
                {
                    // Without confirmation the updates run at once. A generic failure stops the
                    // loop, while out-of-sync and locked records only skip that item; the refresh
                    // runs either way.
                    foreach (var selectedItem in SelectedItems)
                    {
                        try
                        {
                            var res = await svc.UpdateStateChangedMonitor(selectedItem.ProcessId, newState, 0, selectedItem.Priority, selectedItem.LastUpdateTime, newDateTime, true, string.Format(GetTranslation("Changed state from {0} to {1}"), selectedItem.ActivityStateString, newState.ToString()), ClaimsGroup.UserDisplayName);
                            if (res.Succeeded)
                            {
                                selectedItem.LastUpdateTime = newDateTime;
                            }
                            else
                                throw new Exception(res.Errors.FirstOrDefault()?.Description ?? "");
                            SendMessage("Message_Success_ChangeState", [selectedItem.ProcessId.ToString(), newState.ToString()]);
                        }
                        catch (StateOutOfSynchException)
                        {
                            SendError("Message_Error_BatchOutofSync", selectedItem.ProcessId);
                        }
                        catch (StateLockedException)
                        {
                            SendError("Message_Error_BatchLocked", selectedItem.ProcessId);
                        }
                        catch (Exception e)
                        {
                            LogError.Invoke($"Failed changing state for batch {selectedItem.ProcessId}", null, e);
                            SendError("Message_Error_ChangeState_batch", selectedItem.ProcessId);
                            break;
                        }
                    }
                    RefreshCollectionAction?.Invoke();
                }
            }
            return true;
        }

        /// <summary>
        /// Moves the first selected process to another activity after confirmation, keeping its
        /// state and priority. It proceeds only when the process is Completed or its object file
        /// still exists; otherwise it logs and reports that the batch no longer exists.
        /// </summary>
        internal void ChangeActivity(string activityName, int activityId)
        {
            var selectedItem = SelectedItems.FirstOrDefault();
            DateTime newDateTime = DateTime.Now;
            try
            {
                if (selectedItem.ActivityState == ActivityStates.Completed || System.IO.File.Exists(selectedItem.ExternalProcessObjectPath))
                {
                    ModalService.ShowPopupConfirm(GetTranslation("Confirm_ChangeActivity_Title"), string.Format(GetTranslation("Confirm_ChangeActivity_Message"), activityName), async () =>
                    {
                        using (var scope = ScopeFactory.CreateScope())
                        {
                            var svc = scope.ServiceProvider.GetService<MonitorService>();
                            try
                            {
                                // activityId goes where ChangeState passes 0, and the flag before
                                // the audit text is false here, whereas the state change passes
                                // true.
                                var res = await svc.UpdateStateChangedMonitor(selectedItem.ProcessId, selectedItem.ActivityState, activityId, selectedItem.Priority, selectedItem.LastUpdateTime, newDateTime, false, string.Format(GetTranslation("Changed activity from {0} to {1}"), selectedItem.ActivityName, activityName), ClaimsGroup.UserDisplayName);
                                if (res.Succeeded)
                                {
                                    selectedItem.LastUpdateTime = newDateTime;
                                    SendMessage("Message_Success_ChangeActivity", [selectedItem.ProcessId.ToString(), activityName]);
                                }
                                else
                                    throw new Exception(res.Errors.FirstOrDefault()?.Description ?? "");
                            }
                            catch (StateOutOfSynchException)
                            {
                                SendError("Message_Error_BatchOutofSync", selectedItem.ProcessId);
                            }
                            catch (StateLockedException)
                            {
                                SendError("Message_Error_BatchLocked", selectedItem.ProcessId);
                            }
                            catch (Exception e)
                            {
                                LogError.Invoke($"Failed changing activity for batch {selectedItem.ProcessId}", null, e);
                                SendError("Message_Error_ChangeActivity_batch", selectedItem.ProcessId);
                            }
                        }
                        // Runs after the scope is disposed, once per confirmed change, whether the
                        // update succeeded or not.
                        RefreshCollectionAction?.Invoke();
                    }, true);
                }
                else
                {
                    LogError.Invoke($"Failed changing activity for batch {selectedItem.ProcessId}", null, new Exception($"Batch '{selectedItem.ProcessId}' no longer exists at {selectedItem.ExternalProcessObjectPath}"));
                    SendError("Message_Error_BatchNotExist", selectedItem.ProcessId);
                }
            }
            catch (Exception e)
            {
                LogError.Invoke($"Failed changing activity for batch {selectedItem.ProcessId}", null, e);
                SendError("Message_Error_ChangeActivity_batch", selectedItem.ProcessId);
            }
        }

        /// <summary>
        /// Sets a new priority on every selected process that still has an object file, both in the
        /// database and in the serialized process. Any exception, including out-of-sync and locked
        /// records, stops the loop, while a missing file is reported and the loop continues.
        /// Returns true whenever it completes.
        /// </summary>
        internal async Task<bool> ChangePriority(int newPriority)
        {
            using (var scope = ScopeFactory.CreateScope())
            {
                var svc = scope.ServiceProvider.GetService<MonitorService>();

                foreach (var selectedItem in SelectedItems)
                {
                    try
                    {
                        if (System.IO.File.Exists(selectedItem.ExternalProcessObjectPath))
                        {
                            DateTime newDateTime = DateTime.Now;
                            // The object is read before the update, so an unreadable file fails
                            // the item before the database changes.
                            var oProcess = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(selectedItem.ExternalProcessObjectPath);
                            oProcess.Priority = newPriority;

                            var res = await svc.UpdateStateChangedMonitor(selectedItem.ProcessId, selectedItem.ActivityState, 0, newPriority, selectedItem.LastUpdateTime, newDateTime, false, string.Format(GetTranslation("Changed priority from {0} to {1}"), selectedItem.Priority, newPriority), ClaimsGroup.UserDisplayName);
                            if (res.Succeeded)
                            {
                                selectedItem.LastUpdateTime = newDateTime;
                                // The file is rewritten only after the database accepted the
                                // change; a refused update leaves it as it was.
                                CECommon.Crypto.SerializeDocProcess(selectedItem.ExternalProcessObjectPath, oProcess);
                                SendMessage("Message_Success_ChangePriority", [selectedItem.ProcessId.ToString(), newPriority.ToString()]);
                            }
                            else
                                throw new Exception(res.Errors.FirstOrDefault()?.Description ?? "");
                        }
                        else
                        {
                            LogError.Invoke($"Failed changing priority for batch { selectedItem.ProcessId }", null, new Exception($"Batch '{selectedItem.ProcessId}' no longer exists at {selectedItem.ExternalProcessObjectPath}"));
                            SendError("Message_Error_BatchNotExist", selectedItem.ProcessId);
                        }
                    }
                    catch (StateOutOfSynchException)
                    {
                        SendError("Message_Error_BatchOutofSync", selectedItem.ProcessId);
                        break;
                    }
                    catch (StateLockedException)
                    {
                        SendError("Message_Error_BatchLocked", selectedItem.ProcessId);
                        break;
                    }
                    catch (Exception e)
                    {
                        LogError.Invoke($"Failed changing priority for batch {selectedItem.ProcessId}", null, e);
                        SendError("Message_Error_ChangePriority_batch", selectedItem.ProcessId);
                        break;
                    }
                }
                RefreshCollectionAction?.Invoke();
            }
            return true;
        }

        /// <summary>
        /// Looks the key up through the localizer; the cast uses LocalizedString's conversion to
        /// its Value.
        /// </summary>
        public string GetTranslation(string text) => (string)Localize[text];
        
        /// <summary>
        /// The title defaults to empty and is passed first, matching the (title, message,
        /// parameters) order of the delegates; a null delegate drops the message.
        /// </summary>
        internal void SendMessage(string message, string[]? parameters = null, string title = "") => SendMessageAction?.Invoke(title, message, parameters);
        internal void SendError(string message, string[]? parameters = null, string title = "") => SendErrorAction?.Invoke(title, message, parameters);
        /// <summary>
        /// The object overloads wrap param.ToString() in a one-element array, so an int process id
        /// becomes the single message parameter; a null param throws.
        /// </summary>
        internal void SendError(string message, object param, string title = "") => SendErrorAction?.Invoke(title, message, [param.ToString()]);
        internal void SendMessage(string message, object param, string title = "") => SendMessageAction?.Invoke(title, message, [param.ToString()]);

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: the first call with disposing true drops all callbacks and
        /// services and empties both lists, so the view model no longer holds the owner's
        /// delegates. Later calls return at once. Afterwards, methods that use the lists or the
        /// delegates cannot be used.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            if (disposing)
            {
                this.SelectedItems = Enumerable.Empty<ExternalProcessInfo>();
                this.StateHasChanged = null;
                this.RefreshCollectionAction = null;
                this.SendMessageAction = null;
                this.SendErrorAction = null;
                this.ModalService = null;
                this.SpinnerService = null;
                this.Localize = null;
                this.LogInfo = null;
                this.LogDebug = null;
                this.LogError = null;
                this.BatchCollectionFiltered?.Clear();
                this.BatchCollectionFiltered = null;
                this.BatchCollectionInternal?.Clear();
                this.BatchCollectionInternal = null;
            }
            this.isDisposed = true;
        }
    }
}
