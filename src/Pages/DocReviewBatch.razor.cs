/*
 * Drives a Blazor page for reviewing one batch of documents. On first render it loads the current
 * user's claims and builds a DocReviewBatchViewModel wired with callbacks into this component. It
 * then loads the batch named by ProcessId and starts the image canvas through JS interop. From
 * then on the view model requests redraws through its StateHasChanged callback, and UpdateView
 * turns each region into JS canvas calls or child component refreshes. Some regions only record an
 * AfterRenderAction on the view model, which OnAfterRenderAsync carries out after the next render
 * and then resets to None.
 */
using CEActValidation;
using CEStructures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.DocReview;
using CyteNix.Data.DocReview.ImageViewerViewModels;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Localization;
using CyteNix.Pages.DocReview.Components;
using CyteNix.Pages.Components;
using CyteNix.Services;
using Serilog;
using System.Net;
using static System.Net.WebRequestMethods;
using System.Runtime.CompilerServices;
using Telerik.Reporting.Processing;
using DocumentsContainer = CyteNix.Pages.Components.DocumentsContainer;
using System.Security.Claims;

namespace CyteNix.Pages;

/// <summary>
/// The child component properties below are null-checked before use in UpdateView, because they may
/// still be unassigned when the view model first asks for a redraw.
/// </summary>
public class DocReviewBatchModel : CompBase<ZoneSelectionBatch>
{
    [Inject]
    private IServiceScopeFactory ScopeFactory { get; set; }

    [Inject]
    protected IJSRuntime JSRuntime { get; set; }

    [Inject]
    private NavigationManager NavigationManager { get; set; }

    [Inject]
    private ModalService ModalService { get; set; }

    [Inject]
    private SpinnerService SpinnerService { get; set; }

    [Inject]
    private ProjectManager ProjectManager { get; set; }

    [Inject]
    private IDbContextFactory<SqlDbContext> SqlDbContextFactory { get; set; }

    /// <summary>
    /// Awaited once, on first render, to get the user whose claims are loaded and passed to the
    /// view model.
    /// </summary>
    [CascadingParameter]
    private Task<AuthenticationState> AuthenticationStateTask { get; set; }

    /// <summary>
    /// Parsed with int.Parse on first render. A non-numeric value throws, and the catch in
    /// OnAfterRenderAsync reports it as a view update error.
    /// </summary>
    [Parameter]
    public string ProcessId { get; set; }

    /// <summary>
    /// Passed to CleanBatchFilter to build the view model's filters. It is also the path used to
    /// navigate back: a Filter of "x" leads to "/x".
    /// </summary>
    [Parameter]
    public string Filter { get; set; }

    protected ActionsContainerD ActionsContainer { get; set; }

    protected ImageToolbarD ImageToolbar { get; set; }

    protected DocumentsContainer DocumentsContainer { get; set; }

    protected ImageOverlayD ImageOverlay { get; set; }

    protected PagesContainer PagesContainer { get; set; }

    private JsInteropDocReview JsInterop { get; set; }

    public IEnumerable<BaseViewModel> Documents { get; set; }

    protected DocReviewBatchViewModel ViewModel { get; set; }

    protected internal ImageViewerViewModelD ImgVm => ViewModel?.ImageViewerViewModel;

    private AfterRenderActions AfterRenderAction { get; set; }

    /// <summary>
    /// Flips the actions menu state and sets the CSS class to "collapsed" only when the menu is
    /// closed. It then asks the view model for a canvas size refresh, which OnAfterRenderAsync
    /// performs after the next render.
    /// </summary>
    public void ToggleActionsMenuCollapse()
    {
        ViewModel.IsActionsMenuExpanded = !ViewModel.IsActionsMenuExpanded;
        ClassCollapseActions = ViewModel.IsActionsMenuExpanded ? "" : "collapsed";
        ViewModel.AfterRenderAction = AfterRenderActions.ResizeCanvas;
    }

    protected async override Task OnAfterRenderAsync(bool firstRender)
    {
        try
        {
            if (firstRender)
            {

                {
                    // The user's claims are loaded through a ProjectManager taken from a fresh DI
                    // scope. The using declaration disposes that scope when this block ends.
                    var authState = await AuthenticationStateTask;
                    var user = authState.User;
                    using var scope = ScopeFactory.CreateScope();
                    var projectManager = scope.ServiceProvider.GetService<ProjectManager>();

                    var claimsGroup = await projectManager.LoadClaims(user);

                    // The view model is built only once. On a later first render with a view model
                    // already present, the code goes straight to StateHasChanged.
                    if (ViewModel == null)
                    {
                        // Without navigation nothing is built and no render is requested.
                        if (NavigationManager == null)
                        {
                            return;
                        }
                        List<FilterCondition> filters = CleanBatchFilter(Filter);

                        // Wrapping UpdateView in InvokeAsync marshals redraw requests onto the
                        // renderer's context, whatever thread they come from. The async lambda is
                        // fire-and-forget, so UpdateView catches its own errors.
                        Action<ViewRegions> stateHasChanged = async (region) => await InvokeAsync(() => UpdateView(region));
                        Action navigateToBatchCollection = () => { NavigationManager?.NavigateTo($"/{this.Filter}", false, false); };
                        Action<FieldBaseViewModel> moveToField = (field) => { MoveToField(field); };

                        ViewModel = new DocReviewBatchViewModel(claimsGroup, ModalService, SpinnerService, ScopeFactory, SqlDbContextFactory, ProjectManager, filters);
                        ViewModel.StateHasChanged = stateHasChanged;
                        ViewModel.MoveToField = moveToField;
                        ViewModel.NavigateToBatchCollection = navigateToBatchCollection;
                        ViewModel.SendMessageAction = (title, message, parameters) => { this.SendMessage(message, parameters, title); };
                        ViewModel.SendErrorAction = (title, message, parameters) => { this.SendError(message, parameters, title); };
                        ViewModel.Localize = Localize;

                        // The JS events and canvas are set up only when LoadBatch produced a
                        // DocProcess. Otherwise the page renders without a canvas.
                        await ViewModel.LoadBatch(int.Parse(ProcessId));
                        if (ViewModel.DocProcess != null)
                        {
                            JsInterop = new JsInteropDocReview(JSRuntime);
                            await JsInterop.CallLoadEventsHelper(ViewModel);
                            await JsInterop.CallInitalizeCanvasHelper(ViewModel);
                            // Requests the Image region, which draws the image and then its zones.
                            ViewModel.StateHasChanged(ViewRegions.Image);
                        }
                    }
                    // Renders the page now that the view model is loaded.
                    StateHasChanged();
                }
            }
            else
            {
                // A pending action is a one-shot request left by UpdateView or
                // ToggleActionsMenuCollapse. Each case resets it to None so it does not repeat on
                // later renders.
                switch (ViewModel.AfterRenderAction)
                {
                    case AfterRenderActions.FocusSelectedField:
                        {
                            if (ViewModel.FieldsViewModel.SelectedField != null)
                                await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", $"#{ViewModel.FieldsViewModel.SelectedField.Name}");
                            ViewModel.AfterRenderAction = AfterRenderActions.None;
                            break;
                        }
                    case AfterRenderActions.ResizeCanvas:
                        {
                            await JSRuntime.InvokeVoidAsync("refreshCanvasSize");
                            ViewModel.AfterRenderAction = AfterRenderActions.None;
                            break;
                        }
                    case AfterRenderActions.ActiveDocIntoView:
                        {
                            await JSRuntime.InvokeVoidAsync("scrollToSelectedItem");
                            ViewModel.AfterRenderAction = AfterRenderActions.None;
                            break;
                        }
                    default: break;
                }

                // Runs after every render except the first, whether or not an action was pending.
                await JSRuntime.InvokeVoidAsync("renderCanvas", null);
            }
        }
        catch (Exception ex)
        {
            // Errors are always logged, but the user sees a message only when the first render
            // fails, so failing later renders do not raise a message each time.
            this.LogError(ex, "Error initializing batch view");
            if (firstRender)
            {
                this.SendError(nameof(Localization.Lang.Message_Error_View_Update));
            }
        }
    }
    public enum FieldsLocations
    {
        Left,
        Top,
        Right,
        Bottom,
    }

    /// <summary>
    /// Always returns true. When there is no image viewer model, no region is updated.
    /// </summary>
    private async Task<bool> UpdateView(ViewRegions region)
    {
        try
        {
            ImageViewerViewModelD imgVm = ViewModel?.ImageViewerViewModel;
            if (imgVm == null)
                return true;

            switch (region)
            {
                case ViewRegions.Image:
                    {
                        // Sends the image with its size and zoom mode to the canvas. The zones are
                        // then redrawn by recursing into the Zones region.
                        await JSRuntime.InvokeVoidAsync("refreshCanvasImage", imgVm.CurrentImageBase64, imgVm.ImageWidth, imgVm.ImageHeight, imgVm.ZoomingMode.ToString());
                        await UpdateView(ViewRegions.Zones);
                        if (ImageToolbar is not null)
                            await ImageToolbar.NotifyStateHasChanged();
                        break;
                    }
                case ViewRegions.ActiveDocIntoView:
                    {
                        // Only records the request. The scroll happens in OnAfterRenderAsync once
                        // another render takes place.
                        ViewModel.AfterRenderAction = AfterRenderActions.ActiveDocIntoView;
                        break;
                    }
                case ViewRegions.Documents:
                    {
                        if (DocumentsContainer is not null)
                            await DocumentsContainer.NotifyStateHasChanged();
                        // A document list refresh also scrolls the active document into view after
                        // the next render.
                        ViewModel.AfterRenderAction = AfterRenderActions.ActiveDocIntoView;
                        break;
                    }
                case ViewRegions.Fields:
                    {
                        var actionContainer = ActionsContainer;
                        if (actionContainer != null)
                            actionContainer.NotifyStateHasChanged();
                        break;
                    }
                case ViewRegions.Dialogs:
                    {
                        StateHasChanged();
                        break;
                    }
                case ViewRegions.Zones:
                    {
                        // Sends the zones as a list together with the selection mode and high
                        // contrast flags, so the canvas can draw them in the matching style.
                        await JSRuntime.InvokeVoidAsync("refreshCanvasZones", new ZonesCollection() { Zones = imgVm.Zones.ToList(), IsModeSelection = imgVm.IsMouseSelection, IsHighContrast = ViewModel.IsEnableHighContrast });
                        break;
                    }
                case ViewRegions.ZoomToSelectedField:
                    {
                        {
                            await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomFocus");
                        }
                        break;
                    }
                case ViewRegions.All:
                    {
                        StateHasChanged();
                        break;
                    }
            }
        }
        catch (OperationCanceledException ex)
        {
        }
        catch (Exception ex)
        {
            // A failed redraw is logged and reported to the user. Cancelled operations fall into
            // the earlier empty catch and are ignored.
            this.LogError(ex, "Error updating view");
            this.SendError(nameof(Localization.Lang.Message_Error_View_Update));
        }
        return true;
    }

    /// <summary>
    /// This is async void, so nothing awaits it, and any error is swallowed by the empty catch.
    /// When the field sits on another tab, that tab is selected and a render requested before
    /// focusing the input found by the field's name.
    /// </summary>
    private async void MoveToField(FieldBaseViewModel field)
    {
        try
        {
            if (field != null && ViewModel != null)
            {
                if (ViewModel.FieldsViewModel.SelectedTabIndex != field.TabIndex)
                {
                    ViewModel.FieldsViewModel.SelectedTabIndex = field.TabIndex;
                    StateHasChanged();
                }
                
                await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", $"#{field.Name}");
            }
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Only Enter and NumpadEnter reach the view model. Every key returns true.
    /// </summary>
    public async Task<bool> HandleBtnEnterKey(KeyboardEventArgs e)
    {
        if (e.Code == "Enter" || e.Code == "NumpadEnter")
        {
            if (ViewModel != null)
                await ViewModel.EnterKeyPressed();
        }
        return true;
    }

    #region Dispose
    /// <summary>
    /// Guarded by isDisposed, so running this again does nothing. isDisposed is set only when
    /// disposing is true.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (isDisposed)
            return;

        LogInformation($"Dispose ValidationBatch {disposing}");

        base.Dispose(disposing);

        if (disposing)
        {
            Toaster?.Clear();
            // The disposeCanvas call is not awaited, so disposal goes on without waiting for the
            // JS side.
            JSRuntime?.InvokeVoidAsync("disposeCanvas");
            ImageToolbar = null;
            DocumentsContainer = null;
            Documents = null;
            JsInterop?.Dispose();
            ViewModel?.Dispose();
            ViewModel = null;
            // Clears injected services after the interop helper and view model are disposed,
            // because both use them.
            JSRuntime = null;
            ModalService = null;
            SpinnerService = null;
            NavigationManager = null;
            SqlDbContextFactory = null;
            isDisposed = true;
        }
    }
    #endregion

    /// <summary>
    /// Prefixes every message with the process id as a structured property, so log entries can be
    /// filtered per batch. A null exception logs the message alone.
    /// </summary>
    internal void LogError(Exception ex, string messageTemplate)
    {
        if (ex != null)
            Log.Error(ex, "[PID:{ProcessId}] " + messageTemplate, ProcessId);
        else
            Log.Error("[PID:{ProcessId}] " + messageTemplate, ProcessId);
    }

    internal void LogInformation(string messageTemplate) => Log.Information("[PID:{ProcessId}] " + messageTemplate, ProcessId);

    /// <summary>
    /// Empty while the actions menu is expanded and "collapsed" otherwise, as set by
    /// ToggleActionsMenuCollapse.
    /// </summary>
    protected string ClassCollapseActions = "";
}
