/*
 * Supplies the data and actions behind a paged list of processing batches. Each refresh creates a
 * service scope, fetches one page of process records from the monitor service and gives each
 * record a translated status label. For users without global admin rights, it also masks the
 * record's note. The search text does two jobs: it is sent as free text, and it is matched against
 * the same translated labels to pick a status filter. A download first asks for confirmation, then
 * streams the result archive to the browser through JS interop. Above a configured size, the
 * archive is split into numbered parts that are deleted afterwards. The UI callbacks, spinner and
 * localizer are set after construction and cleared on disposal.
 */
using CECommon;
using CECommon.Structures;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Pages;
using CyteNix.Services;
using Serilog;
using System.Text.RegularExpressions;
using Telerik.Blazor.Components;

namespace CyteNix.Data.ZoneSelection
{
    /// <summary>
    /// The constructor does not set SpinnerService, Localize or the message actions.
    /// DownloadBatchResult calls SpinnerService.Show without a null check, so the spinner must be
    /// assigned before a download is confirmed.
    /// </summary>
    public class ZoneSelectionListViewModel : IDisposable
    {
        internal SpinnerService SpinnerService { get; set; }
        private ModalService ModalService { get; set; }
        private ZipHandlingService ZipHandlingService { get; set; }
        private IServiceScopeFactory ScopeFactory { get; set; }

        internal Action StateHasChanged { get; set; }
        /// <summary>
        /// Invoked as (title, message key, parameters); SendMessage passes its arguments in that
        /// order.
        /// </summary>
        internal Action<string, string, string[]> SendMessageAction { get; set; }
        internal Action<string, string, string[]> SendErrorAction { get; set; }

        /// <summary>
        /// When this is null, GetTranslation returns each key unchanged, so both the labels and the
        /// search-filter matching work on raw keys.
        /// </summary>
        internal IStringLocalizer<Index> Localize { get; set; }

        /// <summary>
        /// Passed to every monitor service call. HasGlobalAdmin on it decides whether notes are
        /// masked in RefreshCollection.
        /// </summary>
        ClaimsGroup ClaimsGroup { get; set; }

        public string NumberOfBatches { get; set; }

        /// <summary>
        /// Sent to the monitor service as-is and also mapped to an OverviewStates filter by
        /// GetOverviewStateFromFilter.
        /// </summary>
        public string SearchText { get; set; }

        public ZoneSelectionListViewModel(ClaimsGroup cg, ModalService modalService, IServiceScopeFactory scopeFactory, ZipHandlingService zipHandlingService)
        {
            ClaimsGroup = cg;
            ScopeFactory = scopeFactory;
            ModalService = modalService;
            ZipHandlingService = zipHandlingService;
        }

        /// <summary>
        /// Returns an empty page once Dispose has cleared ScopeFactory. Otherwise it resolves a
        /// MonitorService from a new scope for this call only, fetches the page, and rewrites each
        /// item's note and translated state in place before returning the same result object.
        /// </summary>
        internal async Task<PagedResult<ExternalProcessInfo>> RefreshCollection(int page, int pageSize)
        {
            if (ScopeFactory == null)
            {
                return new PagedResult<ExternalProcessInfo>();
            }
            // The scope, and any scoped services resolved from it, is disposed when the method
            // returns, after the awaited fetch has completed.
            using var scope = ScopeFactory.CreateScope(); // Create a scope

            {
                var svc = scope.ServiceProvider.GetService<MonitorService>() ?? null;

                // An empty search gives Undefined; text equal to a known status label narrows the
                // query to that state.
                OverviewStates overviewStates = GetOverviewStateFromFilter(SearchText);
                var pagedResult = await svc.GetUserProcessOverview(ClaimsGroup, SearchText, overviewStates, page, pageSize);

                foreach (var item in pagedResult.Items)
                {
                    // Error items lose their note entirely, whatever the user's role; only
                    // non-error notes go through masking.
                    if (item.ActivityState == ActivityStates.Error)
                    {
                        item.ExternalProcessNote = "";
                    }
                    else
                    {
                        // Masking applies only when the user lacks global admin; for admins
                        // FilterLine returns the note unchanged.
                        item.ExternalProcessNote = FilterLine(item.ExternalProcessNote, !ClaimsGroup.HasGlobalAdmin());
                    }
                    string state = "";
                    // A downloadable item is labelled Completed regardless of its process or
                    // activity state.
                    if (item.IsDownloadable)
                    {
                        state = GetTranslation("Activity_Status_Completed");
                    }
                    else
                    {
                        // While the process is not completed, only an activity error gets its own
                        // label. Otherwise the label depends on whether the external activity is
                        // finished. For example, an Import activity that is Queued and not yet
                        // finished is shown as Imported.
                        if (item.ProcessState != ProcessStates.Completed)
                        {
                            switch (item.ActivityState)
                            {
                                case ActivityStates.Error: state = GetTranslation("Activity_Status_Error"); break;
                                default:
                                    if (item.IsExternalActivityFinished)
                                    {
                                        state = GetTranslation("Activity_Status_Processing2");
                                    }
                                    else
                                    {
                                        if (item.ActivityType == ActivityTypes.Import && item.ActivityState == ActivityStates.Queued)
                                        {
                                            state = GetTranslation("Activity_Status_Imported");
                                        }
                                        else
                                        {
                                            state = GetTranslation("Activity_Status_Processing1");
                                        }
                                    }
                                    break;
                            }
                        }
                        else
                        {
                            // Completed but not yet downloadable. For Queued, Parked and Finished,
                            // only the three module type pairs get a label; any other activity
                            // type leaves the state as an empty string.
                            switch (item.ActivityState)
                            {
                                case ActivityStates.Queued:
                                    switch (item.ActivityType)
                                    {
                                        case ActivityTypes.ZoneSelectionModule:
                                        case ActivityTypes.ManualZoneSelectionModule:
                                            state = GetTranslation("ModuleZoneSelection_Ready");
                                            break;

                                        case ActivityTypes.PageValidationModule:
                                        case ActivityTypes.ManualPageValidationModule:
                                            state = GetTranslation("ModuleValidation");
                                            break;

                                        case ActivityTypes.DocumentReviewModule:
                                        case ActivityTypes.ManualDocumentReviewModule:
                                            state = GetTranslation("ModuleDocReview");
                                            break;
                                    }
                                    break;

                                case ActivityStates.Parked:
                                    switch (item.ActivityType)
                                    {
                                        case ActivityTypes.ZoneSelectionModule:
                                        case ActivityTypes.ManualZoneSelectionModule:
                                            state = GetTranslation("ModuleZoneSelection_Suspended");
                                            break;

                                        case ActivityTypes.PageValidationModule:
                                        case ActivityTypes.ManualPageValidationModule:
                                            state = GetTranslation("ModuleValidation");
                                            break;

                                        case ActivityTypes.DocumentReviewModule:
                                        case ActivityTypes.ManualDocumentReviewModule:
                                            state = GetTranslation("ModuleDocReview");
                                            break;
                                    }
                                    break;

                                case ActivityStates.Error: state = GetTranslation("Activity_Status_Error"); break;
                                case ActivityStates.InUse: state = GetTranslation("Activity_Status_Processing2"); break;
                                case ActivityStates.Rejected: state = GetTranslation("Activity_Status_Rejected"); break;

                                // All three module pairs get the same Processing3 label here.
                                case ActivityStates.Finished:
                                    switch (item.ActivityType)
                                    {
                                        case ActivityTypes.ZoneSelectionModule:
                                        case ActivityTypes.ManualZoneSelectionModule:
                                            state = GetTranslation("Activity_Status_Processing3");
                                            break;

                                        case ActivityTypes.PageValidationModule:
                                        case ActivityTypes.ManualPageValidationModule:
                                            state = GetTranslation("Activity_Status_Processing3");
                                            break;

                                        case ActivityTypes.DocumentReviewModule:
                                        case ActivityTypes.ManualDocumentReviewModule:
                                            state = GetTranslation("Activity_Status_Processing3");
                                            break;
                                    }
                                    break;
                                // Any activity state not listed above falls back to the
                                // Processing1 label.
                                default: state = GetTranslation("Activity_Status_Processing1"); break;
                            }
                        }
                    }
                    // These labels are the same strings GetOverviewStateFromFilter compares the
                    // search text against.
                    item.ActivityStateTranslated = state;
                }
                return pagedResult;
            }
        }

        /// <summary>
        /// Compares the whole search text, case-insensitively, with each translated label in turn,
        /// and the first match wins. It does not match substrings. For example, typing the Error
        /// label in any casing yields OverviewStates.Error. Labels with no branch here, such as
        /// Rejected, ModuleValidation and ModuleDocReview, give Undefined.
        /// </summary>
        private OverviewStates GetOverviewStateFromFilter(string searchText)
        {
            string? s = searchText?.ToLower();

            if (string.IsNullOrWhiteSpace(s))
            {
                return OverviewStates.Undefined;
            }

            var comparison = StringComparison.OrdinalIgnoreCase;

            // Check Processing3
            if (s.Equals(GetTranslation("Activity_Status_Processing3"), comparison))
            {
                return OverviewStates.InUse;
            }
            // Check Processing2
            if (s.Equals(GetTranslation("Activity_Status_Processing2"), comparison))
            {
                return OverviewStates.Completing;
            }
            // Check Processing1
            if (s.Equals(GetTranslation("Activity_Status_Processing1"), comparison))
            {
                return OverviewStates.Processing;
            }
            // Check Error
            if (s.Equals(GetTranslation("Activity_Status_Error"), comparison))
            {
                return OverviewStates.Error;
            }
            // Check Imported
            if (s.Equals(GetTranslation("Activity_Status_Imported"), comparison))
            {
                return OverviewStates.Queue;
            }
            // Check Suspended
            if (s.Equals(GetTranslation("ModuleZoneSelection_Suspended"), comparison))
            {
                return OverviewStates.Suspended;
            }
            // Check Completed
            if (s.Equals(GetTranslation("Activity_Status_Completed"), comparison))
            {
                return OverviewStates.Downloadable;
            }
            // The Ready label of the zone selection module maps to a module-type filter rather
            // than to a status.
            if (s.Equals(GetTranslation("ModuleZoneSelection_Ready"), comparison))
            {
                return OverviewStates.ZoneSelectionModule;
            }

            // Fall back to Undefined
            return OverviewStates.Undefined;
        }

        /// <summary>
        /// Returns as soon as the confirmation popup is shown; all work runs in the confirm
        /// callback. The result path comes from the monitor service and must name an existing file.
        /// Files larger than DownloadMaxSize MiB take the split-part route; smaller files are
        /// streamed whole.
        /// </summary>
        internal void DownloadBatchResult(ExternalProcessInfo item, IJSRuntime js)
        {
            ModalService.ShowPopupConfirm(GetTranslation("Confirm_Download_Title"), GetTranslation("Confirm_Download"), async () =>
            {
                // Captured when the user confirms and passed to LogProcessResultDownload in both
                // branches.
                DateTime startDownloadTime = DateTime.Now;
                try
                {
                    string? path;
                    using var scope = ScopeFactory.CreateScope(); // Create a scope
                    {
                        var svc = scope.ServiceProvider.GetService<MonitorService>() ?? null;

                        if (svc != null)
                        {
                            path = await svc.GetProcessResultPath(ClaimsGroup, item.ProcessId);
                            // An empty path or a file missing from disk is reported as
                            // Error_Download with the process id.
                            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
                            {
                                Log.Information(" [PID:{ProcessId}] Download BatchResult", item.ProcessId);
                                
                                var fileSize = new FileInfo(path).Length;
                                // The limit is in MiB: with DownloadMaxSize 100, files over
                                // 104,857,600 bytes are split.
                                if (fileSize > CECommon.Global.DownloadMaxSize * 1024 * 1024)
                                {
                                    ModalService.ShowPopupConfirm(GetTranslation("Confirm_LargeDownload_Title"), GetTranslation("Confirm_LargeDownload_Message"), async () =>
                                    {
                                        try
                                        {
                                            // The displayed part count is an integer estimate: a
                                            // 250 MiB file with 100 MiB parts shows 250/100 + 1 =
                                            // 3. The loop below uses the count SplitZipFile
                                            // actually returns.
                                            await SpinnerService.Show(string.Format(GetTranslation("Message_Spinner_Download_CreateParts"), (fileSize / (CECommon.Global.DownloadPartSize * 1024 * 1024)) + 1));
                                            // Waits one second, then sends the same text again
                                            // through Update, before the split starts.
                                            await Task.Delay(1000);
                                            await SpinnerService.Update(string.Format(GetTranslation("Message_Spinner_Download_CreateParts"), (fileSize / (CECommon.Global.DownloadPartSize * 1024 * 1024)) + 1));

                                            // Returns the paths of the part files, which this
                                            // method deletes in the finally block below.
                                            var output_files = await ZipHandlingService.SplitZipFile(path, CECommon.Global.DownloadPartSize * 1024 * 1024);

                                            try
                                            {
                                            // Each part is pushed to the browser's
                                            // downloadFileFromStream function, one at a time.
                                            // Names use a zero-based three-digit suffix:
                                            // description "Batch A" with id 42 gives "Batch
                                            // A_00000042.zip000", then ".zip001", and so on.
                                            for (int i = 0; i < output_files.Count; i++)
                                            {
                                                await SpinnerService.Show(string.Format(GetTranslation("Message_Spinner_Download_DownloadParts"), i + 1, output_files.Count));
                                                await Task.Delay(500);
                                                // Each stream is disposed at the end of its loop
                                                // iteration, so no part is still open when the
                                                // finally block deletes it.
                                                using var fileStream = new FileStream(output_files[i], FileMode.Open);
                                                using var streamRef = new DotNetStreamReference(stream: fileStream);

                                                await js.InvokeVoidAsync(
                                                        "downloadFileFromStream",
                                                        default,
                                                        [$"{RemoveInvalidPathChars(item.ProcessTagDescription)}_{item.ProcessId:00000000}.zip{i:D3}", streamRef]
                                                    );
                                            }
                                            await SpinnerService.Update(GetTranslation("Message_Spinner_Zip_Cleanup"));
                                            // The part files stay on disk for these four seconds
                                            // before the finally block removes them.
                                            await Task.Delay(4000);
                                            }
                                            finally
                                            {
                                            // Runs even when a transfer throws, so every part file
                                            // that still exists is deleted.
                                            for (int i = 0; i < output_files.Count; i++)
                                            {
                                                if (File.Exists(output_files[i]))
                                                {
                                                    File.Delete(output_files[i]);
                                                }
                                            }
                                            }
                                            // Reached only when splitting and all transfers
                                            // succeeded; a failure skips the log entry and goes to
                                            // the catch below.
                                            await svc.LogProcessResultDownload(ClaimsGroup, item.ProcessId, startDownloadTime);
                                            output_files = null;
                                        }
                                        catch (Exception ex)
                                        {
                                            Log.Error(ex, "Error downloading Preview");
                                            SendError("Message_Error_GeneratingPreview");
                                        }
                                        finally
                                        {
                                            SpinnerService?.Hide();
                                        }
                                    }, true);
                                }
                                else
                                {
                                    // Small files go out in one stream, named like the parts but
                                    // without the numeric suffix.
                                    await SpinnerService.Show(string.Format(GetTranslation("Message_Spinner_Downloading"), item.ProcessId));
                                    using var fileStream = new FileStream(path, FileMode.Open);
                                    using var streamRef = new DotNetStreamReference(stream: fileStream);

                                    await js.InvokeVoidAsync(
                                            "downloadFileFromStream",
                                            default,
                                            [$"{RemoveInvalidPathChars(item.ProcessTagDescription)}_{item.ProcessId:00000000}.zip", streamRef]
                                        );

                                    await svc.LogProcessResultDownload(ClaimsGroup, item.ProcessId, startDownloadTime);
                                    // The spinner text is changed here; the outer finally hides
                                    // it.
                                    await SpinnerService.Update(GetTranslation("Message_Spinner_Files_Retry"));
                                }
                            }
                            else
                            {
                                SendError("Error_Download", [item.ProcessId.ToString()]);
                            }
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Cancellation is swallowed above with no message. Any other failure,
                    // including in the service call, is logged and reported with the process id.
                    Log.Error(ex, $"Error DownloadBatchResult");
                    SendError("Error_Download", [item.ProcessId.ToString()]);
                }
                finally
                {
                    SpinnerService?.Hide();
                }
            }, true);
        }
        /// <summary>
        /// Compresses the file at path into standalone archives named zipFileName.001, .002 and
        /// onwards. Numbering starts at segmentsCreated + 1, and the method returns the updated
        /// count. When a segment file grows past DownloadPartSize MiB, it is closed and a fresh
        /// archive continues with the remaining bytes. For example, with segmentsCreated 0, a file
        /// that never crosses the limit yields one file ".001" and returns 1.
        /// </summary>
        private static int CreateZipSegments(string path, string zipFileName, int segmentsCreated)
        {
            int maxBytesPerSegment = CECommon.Global.DownloadPartSize * 1024 * 1024;
            string segmentPath = $"{zipFileName}.{((segmentsCreated + 1).ToString("D3"))}";
            // Started as null so the finally block can tell whether the streams were ever opened.
            FileStream fileStream = null!;
            ZipOutputStream zipStream = null!;

            try
            {
                fileStream = new FileStream(segmentPath, FileMode.Create);
                zipStream = new ZipOutputStream(fileStream)
                {
                    UseZip64 = UseZip64.On
                };
                // Level 9 is the strongest deflate setting.
                zipStream.SetLevel(9); // High deflate

                using (FileStream file = File.OpenRead(path))
                {
                    string entryName = Path.GetFileName(path);
                    var entry = new ZipEntry(entryName)
                    {
                        DateTime = File.GetLastWriteTime(path)
                    };

                    zipStream.PutNextEntry(entry);

                    // Reads in 4096-byte chunks, so the size check below runs after every chunk.
                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    while ((bytesRead = file.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        zipStream.Write(buffer, 0, bytesRead);

                        // Fill-Until-Capacity check (After writing to ensure max utilization)
                        if (fileStream.Length > maxBytesPerSegment)
                        {
                            // Length counts only bytes the deflater has already flushed, so a
                            // segment can end somewhat above the limit. It is fully closed before
                            // the count moves on.
                            zipStream.CloseEntry();
                            zipStream.Finish();
                            zipStream.Close();
                            fileStream.Close();
                            // Counts each closed segment; the last open segment is counted after
                            // the loop.
                            segmentsCreated++;

                            // Start next segment immediately
                            segmentPath = $"{zipFileName}.{((segmentsCreated + 1).ToString("D3"))}";
                            fileStream = new FileStream(segmentPath, FileMode.Create);
                            zipStream = new ZipOutputStream(fileStream)
                            {
                                UseZip64 = UseZip64.On
                            };
                            zipStream.SetLevel(9);
                            // An entry of the same name is opened in the new segment. Each segment holds
                            // its own zip archive of the remaining bytes, not a standard
                            // multi-volume span.
                            entry = new ZipEntry(entryName) { DateTime = entry.DateTime };
                            zipStream.PutNextEntry(entry); // Start spanning within the new part
                        }
                    }

                    // Finish current chunk
                    zipStream.CloseEntry();
                }

                segmentsCreated++; // Account for the final segment
            }
            finally
            {
                // On both normal exit and exception, the current archive is finished and both
                // streams disposed, so a partial segment is still a complete archive.
                if (zipStream != null)
                {
                    zipStream.Finish();
                }
                zipStream?.Dispose();
                fileStream?.Dispose();
            }

            return segmentsCreated;
        }


        /// <summary>
        /// Drops every character the platform reports as invalid in file names. For example,
        /// "Q1/Q2" becomes "Q1Q2". An input made only of such characters gives an empty string, and
        /// a null input throws inside foreach.
        /// </summary>
        private String RemoveInvalidPathChars(string s)
        {
            String s2 = "";
            char[] inva = Path.GetInvalidFileNameChars();
            foreach (char c in s)
            {
                if (!inva.Contains(c)) { s2 = s2 + c; }
            }
            return s2;
        }

        private string FilterLine(string line, bool isFilter)
        {
            // A null note stays null; with isFilter false the note passes through untouched.
            if (line == null) return null;
            if (!isFilter) return line;

            // Any line containing a stack-frame marker is replaced as a whole, before any other
            // masking.
            if (line.Contains("  at "))
            {
                return "****";
            }
            // Three fixed product names are deleted, case-sensitively. The regex below then
            // replaces each drive-letter or UNC path that ends in a file with an extension. For
            // example, "failed C:\Data\in\a.pdf" becomes "failed [PATH]". A line left blank, such
            // as one that held only a removed name, comes back as "****".
            line = line.Replace("Aspose", "");
            line = line.Replace("Foxit", "");
            line = line.Replace("Abbyy", "");

            // 1. Regex to identify Windows and Network paths
            // Windows: [A-Za-z]:\\ (e.g., C:\ or D:\)
            // Network: \\ (e.g., \\Server\Share)
            // This pattern covers most common path structures followed by a filename.
            string pathPattern = @"(?:[A-Za-z]:\\|\\\\)(?:[\w\s\-.]+[\\/])*[\w\s\-.]+\.\w+";

            // 2. Perform the replacement
            string masked = Regex.Replace(line, pathPattern, "[PATH]");

            // 3. Fallback for generic messsages that don't fit the 'error structure'
            // If the string is entirely empty or just whitespace after processing
            return (string.IsNullOrWhiteSpace(masked)) ? "****" : masked;
        }

        /// <summary>
        /// With a localizer set, a key that has no resource entry comes back as the key itself, as
        /// IStringLocalizer does by default.
        /// </summary>
        public string GetTranslation(string text)
        {
            if (Localize != null)
            {
                return Localize[text];
            }
            else
            {
                return text;
            }
        }

        /// <summary>
        /// Does nothing when no action is assigned, which is also the case after Dispose.
        /// Parameters stay null unless given.
        /// </summary>
        internal void SendMessage(string message, string[] parameters = null!, string title = "")
        {
            SendMessageAction?.Invoke(title, message, parameters);
        }
        internal void SendError(string message, string[] parameters = null!, string title = "")
        {
            SendErrorAction?.Invoke(title, message, parameters);
        }

        /// <summary>
        /// Makes a repeated Dispose clear the references only once; the log lines still run on each
        /// call.
        /// </summary>
        private bool isDisposed;

        public void Dispose()
        {
            Log.Information("Disposing ZoneSelectionList");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the callbacks, spinner, scope factory, modal service and localizer. Afterwards
        /// RefreshCollection returns an empty page, and SendMessage and SendError do nothing.
        /// ZipHandlingService and ClaimsGroup are kept. With disposing false, only the flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Log.Information("Disposing ZoneSelectionList {disposing}", disposing);
            if (!isDisposed)
            {
                if (disposing)
                {
                    StateHasChanged = null;
                    SendMessageAction = null;
                    SendErrorAction = null;
                    SpinnerService = null;
                    ScopeFactory = null;
                    ModalService = null;
                    Localize = null;
                }
                isDisposed = true;
            }
        }
    }
}
