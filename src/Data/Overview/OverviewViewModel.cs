/*
 * Builds the process overview for one claims group and lets the user download a process's result
 * archive to the browser. Each refresh opens its own service scope, pages results from
 * MonitorService and writes a localized status label into every returned item. Downloads start
 * with a confirmation popup. Archives above a size limit need a second confirmation and are split
 * into parts, each streamed through a JavaScript function and deleted afterwards. The hosting page
 * supplies the spinner, localizer and callbacks after construction, and Dispose clears them again.
 */
using CECommon.Structures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Pages;
using CyteNix.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace CyteNix.Data.Overview
{
    public class OverviewViewModel:IDisposable
    {
        private bool isDisposed;

        /// <summary>
        /// Only the scope factory, modal service, zip service and claims group come in here. The
        /// page assigns the other members afterwards.
        /// </summary>
        public OverviewViewModel(ClaimsGroup cg, ModalService modalService, IServiceScopeFactory scopeFactory, ZipHandlingService zipHandlingService)
        {
            ClaimsGroup = cg;
            ScopeFactory = scopeFactory;
            ModalService = modalService;
            ZipHandlingService = zipHandlingService;
        }

        /// <summary>
        /// Used without a null check during a download, so it must be assigned before a download
        /// confirmation is accepted.
        /// </summary>
        internal SpinnerService SpinnerService { get; set; }
        private ModalService ModalService { get; set; }
        private ZipHandlingService ZipHandlingService { get; set; }
        private IServiceScopeFactory ScopeFactory { get; set; }
        /// <summary>
        /// Set by the page and not invoked here. It is cleared in Dispose.
        /// </summary>
        internal Action StateHasChanged { get; set;}
        /// <summary>
        /// Both actions receive (title, message key, parameters). See SendMessage and SendError.
        /// </summary>
        internal Action<string, string, string[]> SendMessageAction { get; set; }
        internal Action<string, string, string[]> SendErrorAction { get; set; }
        internal IStringLocalizer<CyteNix.Pages.Index> Localize { get; set; }

        private ClaimsGroup ClaimsGroup { get; set; }

        public string NumberOfBatches { get; set; }
        public string SearchText { get; set; }
        internal async Task<List<CECommon.Structures.ExternalProcessInfo>> RefreshCollection()
        {
            // Asks for page 1 with page size int.MaxValue and no filter or sort, so all matching
            // items come back in one page.
            PagedResult<ExternalProcessInfo>? result = await RefreshCollection(1, int.MaxValue , null, null);
            // Only the items are returned; the paging data of the result is dropped.
            return result.Items;
        }

        internal async Task<PagedResult<CECommon.Structures.ExternalProcessInfo>> RefreshCollection(int page, int pageSize , List<FilterCondition> filterConditions = null , List<SortCondition> sortConditions = null)
        {
            // Without a scope factory, an empty result with only Items set is returned and no
            // query is made.
            if (ScopeFactory == null)
            {
                PagedResult<CECommon.Structures.ExternalProcessInfo>? empty = new PagedResult<CECommon.Structures.ExternalProcessInfo>
                {
                    Items = new List<CECommon.Structures.ExternalProcessInfo>(),
                };
                return empty; ;
            }
            using IServiceScope serviceScope = ScopeFactory.CreateScope();
            // The scope declared above, and this service, stay alive until the method returns,
            // which covers the awaited query.
            MonitorService svc = serviceScope.ServiceProvider.GetService<MonitorService>();
            PagedResult<CECommon.Structures.ExternalProcessInfo>? processResult = await svc.GetUserProcessOverviewPaged(this.ClaimsGroup, filterConditions, sortConditions, page, pageSize);
            
            // Labels are written into the returned items themselves, so callers get the same
            // objects with ActivityStateTranslated filled in.
            foreach (var item in processResult.Items)
            {

                string activityStateTranslated = "";
                // A downloadable item is labelled completed whatever its process or activity
                // state.
                if (item.IsDownloadable)
                {
                    activityStateTranslated = GetTranslation("Activity_Status_Completed");
                }
                else
                {
                    switch (item.ProcessState)
                    {
                        // Although it is written first, default applies to every process state
                        // other than Suspended.
                        default:
                            switch (item.ActivityState)
                            {

                                case CECommon.ActivityStates.Error:
                                    activityStateTranslated = GetTranslation("Activity_Status_Error");
                                    break;
                                default:
                                    // An unfinished import still in Initialized shows as imported.
                                    // Any other unfinished activity shows Processing1, and a
                                    // finished external activity shows Processing2.
                                    if (!item.IsExternalActivityFinished)
                                    {
                                        if (item.ActivityType == CECommon.ActivityTypes.Import && item.ActivityState == CECommon.ActivityStates.Initialized) {
                                            activityStateTranslated = GetTranslation("Activity_Status_Imported");
                                        }
                                        else
                                        {
                                            activityStateTranslated = GetTranslation("Activity_Status_Processing1"); 
                                        }

                                    }


                                    else
                                    {
                                        activityStateTranslated = GetTranslation("Activity_Status_Processing2");
                                    }
                                    break;
                            }
                            break;
                        // In a suspended process the label depends on the activity state. For
                        // Initialized, Suspended and Processing it also depends on the activity
                        // type.
                        case CECommon.ProcessStates.Suspended:
                            switch (item.ActivityState)
                            {
                                case CECommon.ActivityStates.Initialized:
                                    // Only the zone selection, validation and document review
                                    // types, internal and external, get a label here. Other types
                                    // keep the empty label.
                                    switch (item.ActivityType)
                                    {
                                        case CECommon.ActivityTypes.SelectZone:
                                        case CECommon.ActivityTypes.SelectZoneExternal:
                                            activityStateTranslated = GetTranslation("ModuleZoneSelection_Ready");
                                            break;
                                        case CECommon.ActivityTypes.Validation:
                                        case CECommon.ActivityTypes.ValidationExternal:
                                            activityStateTranslated = GetTranslation("ModuleValidation");
                                            break;
                                        case CECommon.ActivityTypes.DocReview:
                                        case CECommon.ActivityTypes.DocReviewExternal:
                                            activityStateTranslated = GetTranslation("ModuleDocReview");
                                            break;
                                    }
                                    break;
                                case CECommon.ActivityStates.Suspended:
                                    // Same as Initialized, except that zone selection uses its
                                    // suspended key.
                                    switch (item.ActivityType)
                                    {
                                        case CECommon.ActivityTypes.SelectZone:
                                        case CECommon.ActivityTypes.SelectZoneExternal:
                                            activityStateTranslated = GetTranslation("ModuleZoneSelection_Suspended");
                                            break;
                                        case CECommon.ActivityTypes.Validation:
                                        case CECommon.ActivityTypes.ValidationExternal:
                                            activityStateTranslated = GetTranslation("ModuleValidation");
                                            break;
                                        case CECommon.ActivityTypes.DocReview:
                                        case CECommon.ActivityTypes.DocReviewExternal:
                                            activityStateTranslated = GetTranslation("ModuleDocReview");
                                            break;
                                    }break;
                                case CECommon.ActivityStates.Error:
                                    activityStateTranslated = GetTranslation("Activity_Status_Error");
                                    break;
                                case CECommon.ActivityStates.Suspending:
                                    activityStateTranslated = GetTranslation("Activity_Status_Processing2");
                                    break;
                                case CECommon.ActivityStates.Rejected:
                                    activityStateTranslated = GetTranslation("Activity_Status_Rejected");
                                    break;
                                case CECommon.ActivityStates.Processing:
                                    // All three type pairs map to Processing3, and any other type
                                    // keeps the empty label.
                                    switch (item.ActivityType)
                                    {
                                        case CECommon.ActivityTypes.SelectZone:
                                        case CECommon.ActivityTypes.SelectZoneExternal:
                                            activityStateTranslated = GetTranslation("Activity_Status_Processing3");
                                            break;
                                        case CECommon.ActivityTypes.Validation:
                                        case CECommon.ActivityTypes.ValidationExternal:
                                            activityStateTranslated = GetTranslation("Activity_Status_Processing3");
                                            break;
                                        case CECommon.ActivityTypes.DocReview:
                                        case CECommon.ActivityTypes.DocReviewExternal:
                                            activityStateTranslated = GetTranslation("Activity_Status_Processing3");
                                            break;
                                    }
                                    break;
                                default:
                                    // Any other activity state in a suspended process shows
                                    // Processing1.
                                    activityStateTranslated = GetTranslation("Activity_Status_Processing1");
                                    break;
                            }
                            break;
                    }
                }
                item.ActivityStateTranslated = activityStateTranslated;
            }
            return processResult;
        }

        internal void DownloadBatchResult(ExternalProcessInfo item, IJSRuntime js)
        {
            // Nothing runs until the user accepts the popup. The callback then looks up the path
            // and downloads asynchronously.
            this.ModalService.ShowPopupConfirm(GetTranslation("Confirm_Download_Title"), GetTranslation("Confirm_Download"), async () =>
            {
                // A cancellation inside this try ends the download with no message. Other
                // exceptions are logged and reported as Error_Download with the process id.
                try
                {
                    // Captured before the path lookup and passed to LogProcessResultDownload as
                    // the start of the download.
                    DateTime startDownloadTime = DateTime.Now;
                    using (var serviceScope = this.ScopeFactory.CreateScope())
                    {

                        MonitorService? svc = serviceScope.ServiceProvider.GetService<MonitorService>();
                        string? path = await svc.GetProcessResultPath(this.ClaimsGroup, item.ProcessId);

                        // A blank path or a missing file reports Error_Download with the process
                        // id instead of downloading.
                        if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                        {
                            Log.Information(" [PID:{ProcessId}] Download BatchResult", item.ProcessId);
                            var fileSize = new FileInfo(path).Length;
                            // The limit is DownloadMaxSize in MiB. With a limit of 100, a 150 MiB
                            // file is split and a 100 MiB file is sent whole.
                            if (fileSize > CECommon.Global.DownloadMaxSize * 1024 *1024) {
                                ModalService.ShowPopupConfirm(GetTranslation("Confirm_LargeDownload_Title"), GetTranslation("Confirm_LargeDownload_Message"), async () =>
                                {
                                    try
                                    {
                                        // The part count shown is integer division plus one. For
                                        // example, 250 MiB with 100 MiB parts shows 3.
                                        this.SpinnerService.Show(String.Format(GetTranslation("Message_Spinner_Download_CreateParts"), ((fileSize / (CECommon.Global.DownloadPartSize*1024*1024))+1)));
                                        await Task.Delay(1000);
                                        this.SpinnerService.Update(String.Format(GetTranslation("Message_Spinner_Download_CreateParts"), ((fileSize / (CECommon.Global.DownloadPartSize*1024*1024))+1)));
                                        // Each part is DownloadPartSize MiB. The returned paths
                                        // are used in order for naming and for deletion.
                                        List<string> paths = await ZipHandlingService.SplitZipFile(path, CECommon.Global.DownloadPartSize*1024*1024);
                                        try
                                        {
                                        for (int i = 0; i < paths.Count; i++)
                                        {
                                            // Each part waits half a second before its spinner
                                            // text and stream start.
                                            await Task.Delay(500);
                                            this.SpinnerService.Show(String.Format(GetTranslation("Message_Spinner_Download_DownloadParts"), i+1, paths.Count));

                                            // Each part file is opened, streamed and closed before
                                            // the next one starts.
                                            using var downloadfileStreamRef = new FileStream(paths[i], FileMode.Open);
                                            using (var streamRef = new DotNetStreamReference(stream: downloadfileStreamRef))
                                            {
                                                // Parts share one base name with a three-digit
                                                // suffix after .zip, such as .zip000 and .zip001, so
                                                // they can be put back in order.
                                                await js.InvokeVoidAsync(
                                                    "downloadFileFromStream",
                                                    RemoveInvalidPathChars(item.ProcessTagDescription) + "_" + item.ProcessId.ToString("{00000000}") + ".zip" + ((i).ToString("D3")),
                                                streamRef);
                                            }
                                        }

                                        this.SpinnerService.Update(GetTranslation("Message_Spinner_Zip_Cleanup"));
                                        await Task.Delay(4000);
                                        }
                                        finally
                                        {
                                        // Part files are deleted whether streaming finished or
                                        // failed. LogProcessResultDownload below runs only if no
                                        // exception was thrown.
                                        for (int i = 0; i < paths.Count; i++)
                                        {
                                            if (File.Exists(paths[i]))
                                                File.Delete(paths[i]);
                                        }
                                        }

                                        await svc.LogProcessResultDownload(this.ClaimsGroup, item.ProcessId, startDownloadTime);
                                    }
                                    catch (Exception ex)
                                    {
                                        Log.Error(ex, "Error downloading batch result");
                                        // Split or stream failures in the large-file branch are
                                        // reported with the Message_Error_GeneratingPreview key.
                                        SendError("Message_Error_GeneratingPreview");
                                    }
                                    finally
                                    {
                                        // Hides the spinner on every exit from the large-file
                                        // callback.
                                        this.SpinnerService?.Hide();
                                    }

                                }, true, false, false);
                            }
                            else
                            {
                                // Files within the limit are streamed in one piece under the plain
                                // .zip name.
                                this.SpinnerService.Show(String.Format(GetTranslation("Message_Spinner_Downloading"), item.ProcessId));

                                using (var downloadfileStreamRef = new FileStream(path, FileMode.Open))
                                using (var streamRef = new DotNetStreamReference(stream: downloadfileStreamRef))
                                {
                                    await js.InvokeVoidAsync(
                                        "downloadFileFromStream",
                                        RemoveInvalidPathChars(item.ProcessTagDescription) + "_" + item.ProcessId.ToString("{00000000}") + ".zip",
                                        streamRef);
                                }

                                await svc.LogProcessResultDownload(this.ClaimsGroup, item.ProcessId, startDownloadTime);
                                // The spinner text is updated after the download is logged, and
                                // the outer finally then hides it.
                                this.SpinnerService.Update(GetTranslation("Message_Spinner_Files_Retry"));  
                            }

                        }
                        else
                            SendError("Error_Download", new string[] { item.ProcessId.ToString() });
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    Log.Error(ex, "Error DownloadBatchResult");
                    SendError("Error_Download", new string[] { item.ProcessId.ToString() });
                }
                finally
                {
                    // Runs after every path through the outer callback, including both error
                    // branches.
                    this.SpinnerService?.Hide();
                }
            }, true, false, false);
        }

        /// <summary>
        /// Drops each character in Path.GetInvalidFileNameChars, a set that depends on the
        /// platform. "a/b" becomes "ab" on every platform because '/' is always in the set.
        /// </summary>
        private string RemoveInvalidPathChars(string s)
        {
            string? ret = "";
            var invalidChars = Path.GetInvalidFileNameChars();
            foreach (var c in s)
            {
                if (invalidChars.Contains(c))
                    continue;
                ret += c.ToString();
            }
            return ret;
        }

        public string GetTranslation(string text)
        {
            // Without a localizer, for example before the page sets it or after Dispose, the key
            // itself is returned and shown as the label.
            if (Localize != null)
            {
                return Localize[text];
            }
            else
            {
                return text;
            }
        }

        internal void SendMessage(string message, string[] parameters = null, string title = "")
        {
            // Reorders the arguments to (title, message, parameters). It does nothing when no
            // action is set, such as after Dispose.
            SendMessageAction?.Invoke(title, message, parameters);
        }

        internal void SendError(string message, string[] parameters = null, string title = "")
        {
            SendErrorAction?.Invoke( title , message , parameters);
        }
        public void Dispose()
        {
            // Runs the managed cleanup with disposing true and suppresses finalization.
            Log.Information("Disposing Overview");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Information("Disposing Overview {disposing}", disposing);
            // The log line comes before this guard, so every call logs, but the cleanup runs only
            // once.
            if (isDisposed) return;

            if (disposing)
            {
                // Only the page-supplied callbacks and services are cleared. ScopeFactory,
                // ZipHandlingService and ClaimsGroup stay set.
                StateHasChanged = null;
                SendMessageAction = null;
                SendErrorAction = null;
                SpinnerService = null;
                ModalService = null;
                Localize = null;
            }

            isDisposed = true;
        }

    }

}
