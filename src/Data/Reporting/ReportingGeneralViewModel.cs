/*
 * Backs a reporting page that searches processing runs and acts on one chosen run. Each call opens
 * a new dependency-injection scope to resolve ReportingService, so no service instance outlives a
 * single operation. ProcessId is set from the search criteria or from a single grid selection, and
 * it is the run that DownloadLog, ShowHistory and EnableDownload target. The hosting component
 * must assign the internal delegates and the localizer before these calls; failures are logged and
 * shown through them, and Dispose clears them.
 */
using CECommon;
using CECommon.Exceptions;
using CECommon.Structures;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Monitor;
using CyteNix.Pages;
using CyteNix.Services;

namespace CyteNix.Data.Reporting
{
    public class ReportingGeneralViewModel : IDisposable
    {
        /// <summary>
        /// Bound to the search form; its ProcessId and the selected row are kept in step with the
        /// view model's ProcessId.
        /// </summary>
        public ReportingGeneralSearchCriteria SearchCriteria { get; } = new();

        public IEnumerable<ExternalProcessInfo> SelectedSearchResults { get; set; } = Enumerable.Empty<ExternalProcessInfo>();

        public ReportingGeneralViewModel(ClaimsGroup cg, ModalService modalService, IServiceScopeFactory scopeFactory)
        {
            ModalService = modalService;
            ScopeFactory = scopeFactory;
            claimsGroup = cg;
        }

        /// <summary>
        /// The run every action below targets; it keeps its last value until a search with a
        /// ProcessId filter or a single selection changes it.
        /// </summary>
        public int ProcessId { get; set; }

        private IServiceScopeFactory ScopeFactory { get; set; } = default!;

        private ModalService ModalService { get; set; } = default!;

        internal SpinnerService SpinnerService { get; set; } = default!;

        /// <summary>
        /// Delegates supplied by the page; LogError and StateHasChanged are called without a null
        /// check, while SendMessageAction and SendErrorAction are invoked only when set.
        /// </summary>
        internal Action StateHasChanged { get; set; } = default!;

        internal Action<string, string, string[]> SendMessageAction { get; set; } = default!;

        internal Action<string, string, string[]> SendErrorAction { get; set; } = default!;

        internal Action<string, string[]> LogInfo { get; set; } = default!;

        internal Action<string, string[]> LogDebug { get; set; } = default!;

        internal Action<string, string[], Exception> LogError { get; set; } = default!;

        internal IStringLocalizer<ReportingGeneral> Localize { get; set; } = default!;

        private ClaimsGroup claimsGroup { get; set; }

        internal bool IsHistoryDialogVisible { get; set; }

        internal IEnumerable<StatsProcessStep> HistoryProcessSteps { get; set; } = default!;

        /// <summary>
        ///     Search for process ids
        /// </summary>
        public async Task<PagedResult<ExternalProcessInfo>> SearchProcesses(int page, int pageSize)
        {
            try
            {
                using var scope = ScopeFactory.CreateScope();
                var svc = scope.ServiceProvider.GetService<ReportingService>() !;
                // An explicit ProcessId filter also becomes the target of the row actions, even
                // before any row is picked.
                if (SearchCriteria.ProcessId.HasValue)
                {
                    ProcessId = SearchCriteria.ProcessId.Value;
                }

                return await svc.SearchStatsProcesses(claimsGroup, SearchCriteria, page, pageSize);
            }
            catch (Exception ex)
            {
                LogError("Error SearchProcesses", null!, ex);
                SendError(GetTranslation("Error_SearchDescription"));
                // Any failure yields an empty page with zero totals, so the grid shows no rows and
                // the exception does not reach the caller.
                return new PagedResult<ExternalProcessInfo> { Items = new List<ExternalProcessInfo>(), TotalRecords = 0, TotalPages = 0 };
            }
        }

        public void OnSelectSearchResult(IEnumerable<ExternalProcessInfo> items)
        {
            // A null selection is stored as empty; Take(2) stops enumerating after two items,
            // which is enough to tell one row from several.
            SelectedSearchResults = items ?? Enumerable.Empty<ExternalProcessInfo>();
            // Only a single selection sets the process id. When more than one row is selected,
            // nothing is set.
            var selected = SelectedSearchResults.Take(2).Count() == 1 ? SelectedSearchResults.First() : null;
            if (selected == null)
            {
                return;
            }

            ProcessId = selected.ProcessId;
            SearchCriteria.ProcessId = selected.ProcessId;
        }

        /// <summary>
        ///     Downloads the log.
        /// </summary>
        public async Task<bool> DownloadLog(IJSRuntime js)
        {
            try
            {
                using var scope = ScopeFactory.CreateScope();
                var svc = scope.ServiceProvider.GetService<ReportingService>() !;
                // Steps come newest first, so reversing them gives chronological order for the
                // trace.
                var res = (await svc.GetAllStatsProcessStepsDesc(claimsGroup, ProcessId)).Reverse();

                string path = await svc.GetStatsProcessLogFolder(ProcessId);

                var traceDirs = new List<LogTracer.LogTraceFile>();

                foreach (var item in res)
                {
                    // Only steps run by a user whose name contains \service_, in any letter case,
                    // contribute, and each host, service and day is collected once. For example,
                    // two steps by HOST1\service_a on the same day add one entry with Host HOST1,
                    // Service service_a and that day as yyyyMMdd.
                    if (item.User != null &&
                        item.User.ToLower().Contains(@"\service_") &&
                        !traceDirs.Any(p =>
                            item.User.Equals(p.Host + @"\" + p.Service) && p.Date.Equals(item.StartProcessTime.Value.ToString("yyyyMMdd"))))
                    {
                        traceDirs.Add(new LogTracer.LogTraceFile { Host = item.User.Split('\\')[0], Service = item.User.Split('\\')[1], Date = item.StartProcessTime.Value.ToString("yyyyMMdd") });
                    }
                }

                // The trace text goes to the browser as a UTF-8 stream through the page's
                // downloadFileFromStream script, in a file named LogTrace_ plus the id.
                var traceData = new LogTracer(path).Trace(traceDirs, ProcessId);
                string fileName = "LogTrace_" + ProcessId + ".txt";
                using var fileStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(traceData));
                using var streamRef = new DotNetStreamReference(fileStream);

                await js.InvokeVoidAsync("downloadFileFromStream", Path.GetFileName(fileName), streamRef);
            }
            catch (AccessDeniedException ex)
            {
                LogError(ex.Message ?? "", null!, ex);
                // An int argument selects the object overload of SendError, which wraps it as a
                // one-element parameter array.
                SendError(GetTranslation("Error_AccessDenied"), ProcessId);
            }
            catch (ResourceNotFoundException ex)
            {
                LogError(ex.Message ?? "", null!, ex);
                SendError(GetTranslation("Error_ProcessNotFound"), ProcessId);
            }
            catch (Exception ex)
            {
                LogError("Error DownloadLog", null!, ex);
                SendError("Message_Error_DownloadLog", new string[] { ProcessId.ToString() });
            }

            // Returned both on success and after any handled error.
            return true;
        }

        /// <summary>
        ///     Shows the history for the selected process.
        /// </summary>
        public async Task<bool> ShowHistory()
        {
            try
            {
                using var scope = ScopeFactory.CreateScope();
                var svc = scope.ServiceProvider.GetService<ReportingService>() !;
                // Steps are kept newest first, as the service returns them, and the page is
                // redrawn to show them.
                HistoryProcessSteps = await svc.GetAllStatsProcessStepsDesc(claimsGroup, ProcessId);
                StateHasChanged();
            }
            catch (AccessDeniedException ex)
            {
                LogError(ex.Message ?? "", null!, ex);
                SendError(GetTranslation("Error_AccessDenied"), ProcessId);
            }
            catch (ResourceNotFoundException ex)
            {
                LogError(ex.Message ?? "", null!, ex);
                SendError(GetTranslation("Error_ProcessNotFound"), ProcessId);
            }
            catch (Exception ex)
            {
                LogError("Error ShowHistory", null!, ex);
                SendError("Message_Error_ShowHistory", new string[] { ProcessId.ToString() });
            }

            return true;
        }

        public async Task<bool> EnableDownload()
        {
            // The scope is created outside the try, so a failure while resolving the service is
            // not caught here.
            using var scope = ScopeFactory.CreateScope();
            var svc = scope.ServiceProvider.GetService<ReportingService>() !;
            try
            {
                var path = await svc.EnableDownload(claimsGroup, ProcessId);
                var outputFile = path;
                // False is returned only when the service gives no path or the file is no longer
                // on disk; every other path, including handled exceptions, returns true.
                if (string.IsNullOrWhiteSpace(outputFile))
                {
                    SendError(GetTranslation("Error_NoDownloadAvailable"), ProcessId);
                    return false;
                }

                if (!File.Exists(outputFile))
                {
                    SendError(GetTranslation("Error_DownloadNoLongerAvailable"), ProcessId);
                    return false;
                }

                SendMessage(GetTranslation("Message_ProcessAvailableForDownload"), new string[] { ProcessId.ToString() });
            }
            catch (AccessDeniedException ex)
            {
                LogError(ex.Message ?? "", null!, ex); SendError(GetTranslation("Error_AccessDenied"), ProcessId);
            }
            catch (ResourceNotFoundException ex)
            {
                LogError(ex.Message ?? "", null!, ex);
                SendError(GetTranslation("Error_ProcessNotFound"), ProcessId);
            }
            catch (Exception ex)
            {
                LogError($"Failed enabling download for process {ProcessId}", null!, ex);
                SendError(GetTranslation("Error_ReactivateDownload") + " " + ProcessId.ToString(), ProcessId);
            }

            return true;
        }

        public string GetTranslation(string text)
        {
            return Localize[text];
        }

        /// <summary>
        /// Both message overloads are no-ops when no delegate is set, including after Dispose.
        /// </summary>
        internal void SendMessage(string message, string[] parameters = null !, string title = "")
        {
            SendMessageAction?.Invoke(title, message, parameters);
        }

        internal void SendError(string message, string[] parameters = null !, string title = "")
        {
            SendErrorAction?.Invoke(title, message, parameters);
        }

        internal void SendError(string message, object param, string title = "")
        {
            // Wraps a single argument as a one-element parameter array.
            SendErrorAction?.Invoke(title, message, new string[] { param.ToString()! });
        }

        internal void SendMessage(string message, object param, string title = "")
        {
            SendMessageAction?.Invoke(title, message, new string[] { param.ToString()! });
        }

        private bool isDisposed = false;
        /// <summary>
        /// Releases all resources used by this <see cref="ReportingGeneralViewModel" />.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources for this
        /// <see cref="ReportingGeneralViewModel" />.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged
        /// resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing after the first.
            if (isDisposed)
            {
                return;
            }

            // Dropping the page's delegates and services releases the references back to the
            // component; afterwards SendMessage and SendError do nothing.
            if (disposing)
            {
                // dispose managed resources
                StateHasChanged = null!;
                SendMessageAction = null!;
                SendErrorAction = null!;
                ModalService = null!;
                SpinnerService = null!;
                Localize = null!;
                LogInfo = null!;
                LogDebug = null!;
                LogError = null!;
            }

            isDisposed = true;
        }
    }
}
