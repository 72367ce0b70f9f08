/*
 * Code-behind for a Blazor page that lets a user work through one zone-selection batch, identified
 * by the ProcessId route value. On the first render it loads the user's claims, builds a
 * ZoneSelectionBatchViewModel, and hands it callbacks for view updates, navigation, messages and
 * localization. It then loads the batch and, if a document process was found, sets up JavaScript
 * canvas interop. The view model asks for screen updates by region through UpdateView, which
 * either calls canvas JavaScript, refreshes one child component, or sets a pending
 * AfterRenderAction. OnAfterRenderAsync runs that pending action once on the next render and
 * redraws the canvas.
 */
using CyteNix.Data;
using CyteNix.Data.ZoneSelection;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using CyteNix.Pages.Components;
using CyteNix.Pages.ZoneSelection.Components;
using CyteNix.Services;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Serilog;
using Telerik.Blazor.Components;
using CEStructures;

namespace CyteNix.Pages
{
    public class ZoneSelectionBatchModel : CompBase<ZoneSelectionBatch>
    {
        /// <summary>
        /// CSS class for the actions panel: empty while expanded, "collapsed" otherwise; only
        /// ToggleActionsMenuCollapse changes it.
        /// </summary>
        protected string ClassCollapseActions = "";
        [Inject] private IServiceScopeFactory ScopeFactory { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] private NavigationManager NavigationManager { get; set; }
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private ZipHandlingService ZipHandlingService { get; set; }
        [Inject] private SpinnerService SpinnerService { get; set; }
        [Inject] private ProjectManager ProjectManager { get; set; }
        [Inject] private IDbContextFactory<SqlDbContext> SqlDbContextFactory { get; set; }
        [CascadingParameter] private
        Task<AuthenticationState> AuthenticationStateTask
        { get; set; }
        /// <summary>
        /// Parsed with int.Parse on the first render and also used as the PID prefix in every log
        /// line written here.
        /// </summary>
        [Parameter] public string ProcessId { get; set; }

        // Components reference for direct interaction
        protected TelerikGrid<Data.ZoneSelection.StructureViewModels.TreeDocumentViewModelZ> OverviewGridReference;
        protected ActionsContainer ActionsContainer { get; set; }
        protected ImageToolbarZ ImageToolbar { get; set; }
        protected ImageOverlayZ ImageOverlay { get; set; }
        protected DocumentsContainer DocumentsContainer { get; set; }
        private JsInteropZoneSelection JsInterop { get; set; }

        // Variables
        public IEnumerable<BaseViewModel> Documents { get; set; }
        /// <summary>
        /// Created once, on the first render, and set back to null by Dispose, so members reached
        /// before or after that must allow for null.
        /// </summary>
        internal ZoneSelectionBatchViewModel ViewModel { get; set; }
        protected internal ImageViewerViewModelZ ImgVm => ViewModel?.ImageViewerViewModel;

        public void ToggleActionsMenuCollapse()
        {
            // Invert the current value and set collapsed
            ViewModel.IsActionsMenuExpanded = !ViewModel.IsActionsMenuExpanded;
            ClassCollapseActions = ViewModel.IsActionsMenuExpanded ? "" : "collapsed";
            ViewModel.ImageViewerViewModel.RefreshActions();
            // The resize is deferred to OnAfterRenderAsync so the canvas is measured only after
            // the collapsed or expanded layout has rendered.
            ViewModel.AfterRenderAction = AfterRenderActions.ResizeCanvas;
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Every exception from the first-render setup or the after-render JavaScript calls is
            // swallowed here. A non-numeric ProcessId therefore leaves ViewModel created but no
            // batch loaded.
            try
            {
                if (firstRender)
                {
                    // Load Claims applicable for user
                    var user = (await AuthenticationStateTask).User;
                    using var scope = ScopeFactory.CreateScope();
                    var projectManager = scope.ServiceProvider.GetService<ProjectManager>();
                    // Claims are loaded from a ProjectManager resolved in a new service scope,
                    // which stays open until the end of this block.
                    var claims = await projectManager.LoadClaims(user);

                    // Guards against building a second view model if a first render runs again for
                    // an already initialised component.
                    if (ViewModel != null)
                        return;

                    if (NavigationManager == null)
                        return;


                    // The view model calls this as a plain Action, so UpdateView runs without
                    // being awaited; UpdateView catches and handles its own exceptions.
                    Action<ViewRegions> stateHasChangedAction = async (ViewRegions region) =>
                    {
                        await UpdateView(region);
                    };
                    Action navigateToBatchCollection = () =>
                    {
                        // An empty relative URI navigates to the application's base address.
                        NavigationManager?.NavigateTo("", false, false);
                    };

                    // Get the viewModel to handle the IDR
                    ViewModel = new ZoneSelectionBatchViewModel(claims, ModalService, SpinnerService, ScopeFactory, SqlDbContextFactory, ProjectManager, ZipHandlingService);
                    ViewModel.StateHasChanged = stateHasChangedAction;
                    ViewModel.NavigateToBatchCollection = navigateToBatchCollection;
                    // Adapts the view model's (title, message, parameters) order to the named
                    // arguments of SendMessage; SendErrorAction below does the same for SendError.
                    ViewModel.SendMessageAction = (title, message, parameters) => SendMessage(message, parameters: parameters, title: title);
                    ViewModel.SendErrorAction = (title, message, parameters) => SendError(message, parameters: parameters, title: title);
                    ViewModel.Localize = Localize;

                    // Load the batchProcess
                    await ViewModel.LoadBatch(int.Parse(ProcessId));

                    // If batchProcess load viewModel, load the viewModel and handle statuses
                    if (ViewModel.DocProcess != null)
                    {
                        JsInterop = new JsInteropZoneSelection(JSRuntime);
                        // Events are registered before the canvas is initialised.
                        await JsInterop.CallLoadEventsHelper(ViewModel);
                        await JsInterop.CallInitalizeCanvasHelper(ViewModel);

                        // Refresh the screen
                        ViewModel.StateHasChanged(ViewRegions.Image);

                        // Runs only after the image has been pushed to the canvas, so the first
                        // field can be focused against a loaded image.
                        await ViewModel.FieldsViewModel.MoveToNextField();
                    }

                    // Needed because everything above ran after the first render had already been
                    // drawn.
                    StateHasChanged();
                }
                else
                {
                    // AfterRender actions when displaying View after any UI actions
                    switch (ViewModel.AfterRenderAction)
                    {
                        case AfterRenderActions.ResizeCanvas:
                            await JSRuntime.InvokeVoidAsync("refreshCanvasSize");
                            ViewModel.AfterRenderAction = AfterRenderActions.None;
                            break;
                        case AfterRenderActions.ActiveDocIntoView:
                            await JSRuntime.InvokeVoidAsync("scrollToSelectedItem");
                            ViewModel.AfterRenderAction = AfterRenderActions.None;
                            break;
                    }
                    // If we load a new document we need to rerender canvas - this will do it
                    await JSRuntime.InvokeVoidAsync("renderCanvas", (object[])null);
                }
            }
            catch (Exception)
            {
                // Ignore errors
            }
        }

        /// <summary>
        /// To update the view, so only the required region is updated
        /// </summary>
        /// <param name="region"></param>
        /// <returns></returns>
        private async Task UpdateView(ViewRegions region)
        {
            try
            {
                var imgVm = ViewModel?.ImageViewerViewModel;
                // Without an image view model there is no canvas state to push, so no region is
                // updated, including the component-only ones.
                if (imgVm == null)
                    return;

                // select the component we want to stateHasChanged on
                switch (region)
                {
                    case ViewRegions.Image:
                        // Sends the current image with its size, zoom mode and the current
                        // document's position in the document list.
                        await JSRuntime.InvokeVoidAsync("refreshCanvasImage",
                            imgVm.CurrentImageBase64, imgVm.ImageWidth, imgVm.ImageHeight, imgVm.ZoomingMode, ViewModel.Documents.IndexOf(ViewModel.CurrentDocument));
                        // After an image change the zones are redrawn as well, so overlays never
                        // show the previous document's zones.
                        await UpdateView(ViewRegions.Zones);
                        ImageToolbar?.NotifyStateHasChanged();
                        ImageOverlay?.NotifyStateHasChanged();
                        ActionsContainer?.NotifyStateHasChanged();
                        break;

                    case ViewRegions.Actions:
                        ActionsContainer?.NotifyStateHasChanged();
                        break;

                    // The three "IntoView" regions only record the request; the scrolling happens
                    // in OnAfterRenderAsync once the new markup exists.
                    case ViewRegions.ActiveDocIntoView:
                        ViewModel.AfterRenderAction = AfterRenderActions.ActiveDocIntoView;
                        break;

                    case ViewRegions.ActiveSearchResultIntoView:
                        ViewModel.AfterRenderAction = AfterRenderActions.ActiveSearchResultIntoView;
                        break;

                    case ViewRegions.ActiveZoneIntoView:
                        ViewModel.AfterRenderAction = AfterRenderActions.ActiveZoneIntoView;
                        break;

                    case ViewRegions.ImageOverlay:
                        await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", "#btnzoomfullpage");
                        ImageOverlay?.NotifyStateHasChanged();
                        break;

                    case ViewRegions.Documents:
                        if (DocumentsContainer != null)
                            await DocumentsContainer.NotifyStateHasChanged();
                        // After the document list refreshes, the selected document is scrolled
                        // into view on the next render.
                        ViewModel.AfterRenderAction = AfterRenderActions.ActiveDocIntoView;
                        break;

                    case ViewRegions.Dialogs:
                        StateHasChanged();
                        break;

                    // In Preview header mode only zones whose description value is visible are
                    // sent; in every other mode all zones are sent.
                    case ViewRegions.Zones:
                        // update all zones on image - important for search, to highlight hits on all zones
                        await JSRuntime.InvokeVoidAsync("refreshCanvasZones",
                            new ZonesCollection()
                            {
                                Zones =
                                    (imgVm.ZoneHeaderType == ZoneHeaderTypes.Preview)
                                        ? imgVm.Zones.Where(p => p.GetDescriptionValueVisibility())
                                        : imgVm.Zones.ToList(),
                                ZoneHeaderType = imgVm.ZoneHeaderType,
                                IsModeSelection = imgVm.IsMouseSelection,
                                IsHighContrast = ViewModel.IsEnableHighContrast
                            });
                        break;
                    case ViewRegions.ZoomToSelectedField:
                        await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomFocus");
                        break;
                    // Dialogs and All both re-render this whole page, not just one child
                    // component.
                    case ViewRegions.All:
                        StateHasChanged();
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore error as its called by update viewer
            }
            catch (Exception ex)
            {
                // Other failures are logged with the PID prefix, and the user is shown the error
                // message for this key.
                LogError(ex, "Error updating view");
                SendError("Message_Error_View_Update");
            }
        }

        /* Events methods */

        public void HandleBtnEnterKey(KeyboardEventArgs e)
        {
            // Code names the physical key, so both the main Enter key and the keypad Enter key
            // trigger the view model.
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
                ViewModel?.EnterKeyPressed();
        }

        protected override void Dispose(bool disposing)
        {
            // Prevents repeated disposal; the flag is set only at the end of a disposing call.
            if (isDisposed)
                return;

            LogInformation($"Dispose ValidationBatch {disposing}");

            base.Dispose(disposing);

            if (disposing)
            {
                Toaster?.Clear();
                // Dispose is synchronous, so the JavaScript canvas cleanup is started but not
                // awaited.
                JSRuntime?.InvokeVoidAsync("disposeCanvas");
                ActionsContainer = null;
                ImageToolbar = null;
                ImageOverlay = null;
                DocumentsContainer = null;
                Documents = null;
                // The interop object and the view model are disposed before their references are
                // dropped, so callbacks cannot reach a released view model through this component.
                JsInterop?.Dispose();

                ViewModel?.Dispose();
                ViewModel = null;
                JSRuntime = null;
                ModalService = null;
                SpinnerService = null;
                NavigationManager = null;
                SqlDbContextFactory = null;
                isDisposed = true;
            }
        }

#region Logging

        internal void LogError(Exception ex, string messageTemplate)
        {
            // ProcessId fills the {ProcessId} placeholder that is prepended to the template; when
            // ex is null, the message is logged without an exception.
            if(ex != null)
                Log.Error(ex, "[PID:{ProcessId}] " + messageTemplate, ProcessId);
            else
                Log.Error("[PID:{ProcessId}] " + messageTemplate, ProcessId);
        }

        internal void LogInformation(string messageTemplate)
        {
            // Uses the same PID prefix as LogError, so all log lines from one batch page can be
            // found together.
            Log.Information("[PID:{ProcessId}] " + messageTemplate, ProcessId);
        }
#endregion
    }
}
