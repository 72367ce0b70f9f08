/*
 * Code-behind for the batch validation page. On the first render it loads the user's claims,
 * builds a ValidationBatchViewModel whose callbacks point back at this page (region updates, field
 * focus, navigation, messages, errors, localization), loads the batch named by ProcessId and sets
 * up the JavaScript canvas. From then on the view model asks for updates through UpdateView, which
 * turns each ViewRegions value into a canvas call, a child component refresh or a full render.
 * Some regions only set ViewModel.AfterRenderAction, which OnAfterRenderAsync carries out once
 * after the next render and then resets. Dispose tears down the canvas, the interop helper and the
 * view model.
 */
using CECommon;
using CECommon.Enums;
using CECommon.Structures;
using CEScriptObjects;
using CEStructures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Data.Validation.ImageViewerViewModels;
using CyteNix.Pages.Components;
using CyteNix.Pages.Validation.Components;
using CyteNix.Services;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyteNix.Pages
{
    public class ValidationBatchModel : CompBase<ZoneSelectionBatch>
    {
        #region Injects
        [Inject] IServiceScopeFactory ScopeFactory { get; set; }
        [Inject] protected IJSRuntime JSRuntime { get; set; }
        [Inject] NavigationManager NavigationManager { get; set; }
        [Inject] ModalService ModalService { get; set; }
        [Inject] SpinnerService SpinnerService { get; set; }
        [Inject] ProjectManager ProjectManager { get; set; }
        [Inject] IDbContextFactory<SqlDbContext> SqlDbContextFactory { get; set; }
        /// <summary>
        /// Awaited on the first render to get the user whose claims are loaded.
        /// </summary>
        [CascadingParameter] Task<AuthenticationState> AuthenticationStateTask { get; set; }
        #endregion

        #region Parameters
        /// <summary>
        /// Route value parsed as an Int32 to load the batch, and added as a property to every log
        /// line written by LogError and LogInformation.
        /// </summary>
        [Parameter] public string ProcessId { get; set; }

        /// <summary>
        /// Used twice: cleaned into the batch filter conditions and, unchanged, as the path the
        /// view model navigates back to.
        /// </summary>
        [Parameter] public string Filter { get; set; }

        #endregion

        #region child component references
        protected FieldsContainer FieldsContainer { get; set; }
        protected ImageToolbarV ImageToolbar { get; set; }
        protected DocumentsContainer DocumentsContainer { get; set; }
        protected ImageOverlayV ImageOverlay { get; set; }
        protected PagesContainer PagesContainer { get; set; }
        protected LookupDialog LookupDialog { get; set; }
        #endregion

        #region Component State & JS Helper
        /// <summary>
        /// Created only once a batch has loaded with a DocProcess; Dispose disposes it if present.
        /// </summary>
        JsInteropValidation JsInterop { get; set; }
        public IEnumerable<BaseViewModel> Documents { get; set; }
        protected internal ValidationBatchViewModel ViewModel { get; set; }
        protected internal ImageViewerViewModel ImgVm => ViewModel?.ImageViewerViewModel;

        /// <summary>
        /// Empty unless tabs exist, the actions menu is expanded and the selected tab is at least
        /// 300 pixels wide; a TabWidth of 420 gives "flex: 0 0 420px", while 250 gives an empty
        /// style.
        /// </summary>
        protected string FieldsWidthStyle
        {
            get
            {
                if (ViewModel?.FieldsViewModel?.Tabs == null || ViewModel.IsActionsMenuExpanded == false)
                {
                    return "";
                }

                var @field = ViewModel.FieldsViewModel.Tabs[ViewModel.FieldsViewModel.SelectedTabIndex];
                if (@field.TabWidth < 300)
                {
                    return "";
                }
                else
                {
                    return "flex: 0 0 " + @field.TabWidth + "px";
                }
            }
        }

        /// <summary>
        /// Kept in step with ViewModel.IsActionsMenuExpanded by ToggleActionsMenuCollapse: empty
        /// when expanded, "collapsed" otherwise.
        /// </summary>
        protected string ClassCollapseActions = "";
        public void ToggleActionsMenuCollapse()
        {
            ViewModel.IsActionsMenuExpanded = !ViewModel.IsActionsMenuExpanded;
            ClassCollapseActions = ViewModel.IsActionsMenuExpanded ? "" : "collapsed";
            // The layout change moves the canvas, so the next OnAfterRenderAsync calls
            // refreshCanvasSize.
            ViewModel.AfterRenderAction = AfterRenderActions.ResizeCanvas;
        }

        #region Actions & Events
        /// <summary>
        /// All JS work waits until after render because interop is not available before the first
        /// render has finished. Any exception here is logged, and on the first render an error
        /// message is also shown.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            try
            {
                if (firstRender)
                {
                    //Load data
                    var authState = await AuthenticationStateTask;
                    // Claims are loaded through a ProjectManager from a fresh scope that is
                    // disposed when this block ends, while the injected ProjectManager is the one
                    // handed to the view model.
                    using (var scope = ScopeFactory.CreateScope())
                    {
                        ProjectManager _projectManager = scope.ServiceProvider.GetService<ProjectManager>();

                        ClaimsGroup claims = await _projectManager.LoadClaims(authState.User);
                        // The view model is built only once; if it already exists, this render
                        // just re-renders.
                        if (ViewModel == null)
                        {
                            // Dispose sets NavigationManager to null, and in that case nothing is
                            // built.
                            if (NavigationManager is null)
                            {
                                return;
                            }

                            List<FilterCondition> batchFilter = CleanBatchFilter(Filter);
                            // The async lambda becomes an Action, so callers do not wait for
                            // UpdateView, which catches its own exceptions.
                            Action<ViewRegions> updateViewCallback = async (ViewRegions region) => await UpdateView(region);
                            // Navigation uses the null-conditional call, so after Dispose has
                            // cleared NavigationManager this does nothing.
                            Action navigateAction = () => NavigationManager?.NavigateTo("/" + Filter); //NavigateToBatchCollection
                            Action<FieldBaseViewModel> moveToFieldCallback = (FieldBaseViewModel field) => MoveToField(field); //MoveToField

                            ViewModel = new ValidationBatchViewModel(claims, ModalService, SpinnerService, ScopeFactory, SqlDbContextFactory, ProjectManager, batchFilter)
                            {
                                StateHasChanged = updateViewCallback,
                                MoveToField = moveToFieldCallback,
                                NavigateToBatchCollection = navigateAction,
                                SendMessageAction = (title, message, parameters) => SendMessage(message, parameters, title),
                                SendErrorAction = (title, message, parameters) => SendError(message, parameters, title),
                                Localize = Localize
                            };

                            // ProcessId comes from the route and must parse as an Int32, otherwise
                            // the exception is handled by the catch below.
                            await ViewModel.LoadBatch(Int32.Parse(ProcessId));
                            // Without a loaded DocProcess no JS helper is created and the canvas
                            // is not set up.
                            if (ViewModel?.DocProcess != null)
                            {
                                JsInterop = new JsInteropValidation(JSRuntime);
                                await JsInterop.CallLoadEventsHelper(ViewModel);
                                await JsInterop.CallInitalizeCanvasHelper(ViewModel);
                                // This goes through updateViewCallback to UpdateView(Image), which
                                // draws the image, then the zones, then refreshes the toolbar.
                                ViewModel.StateHasChanged(ViewRegions.Image);
                            }
                        }
                        // The first render ends here, so the after-render steps below only run on
                        // later renders.
                        StateHasChanged();
                        return;
                    }
                }
                // Each case resets AfterRenderAction to None, so a requested step runs once; if
                // the first render never built the view model, ViewModel is null here and the
                // exception is only logged.
                switch (ViewModel.AfterRenderAction)
                {
                    case AfterRenderActions.FocusSelectedField:
                        if (ViewModel.FieldsViewModel.SelectedField != null)
                        {
                            // The field's Name is used as the element id of its input.
                            await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", "#" + ViewModel.FieldsViewModel.SelectedField.Name);
                        }
                        ViewModel.AfterRenderAction = AfterRenderActions.None;
                        break;
                    case AfterRenderActions.ResizeCanvas:
                        await JSRuntime.InvokeVoidAsync("refreshCanvasSize");
                        ViewModel.AfterRenderAction = AfterRenderActions.None;
                        break;

                    case AfterRenderActions.ActiveDocIntoView:
                        await JSRuntime.InvokeVoidAsync("scrollToSelectedItem");
                        ViewModel.AfterRenderAction = AfterRenderActions.None;
                        break;
                }

                // Runs after every later render, whatever the requested action.
                await JSRuntime.InvokeVoidAsync("renderCanvas", null);//recalculate the size of the fields and doc canvas
            }
            catch (Exception ex)
            {
                LogError(ex, "Error after render");
                // Only first-render failures reach the user; later ones are only logged.
                if (firstRender)
                {
                    SendError("Message_Error_View_Update");
                }
            }
        }


        /// <summary>
        /// Nothing is done while there is no image viewer model, for any region.
        /// </summary>
        private async Task UpdateView(ViewRegions region)
        {
            try
            {
                ImageViewerViewModel imgVm = ViewModel?.ImageViewerViewModel;
                if (imgVm != null)
                {
                    switch (region)
                    {
                        // These regions need no work here.
                        case ViewRegions.Actions: break;
                        case ViewRegions.ActiveSearchResultIntoView: break;
                        case ViewRegions.ActiveZoneIntoView: break;
                        case ViewRegions.ImageOverlay: break;

                        case ViewRegions.All:
                            StateHasChanged();
                            break;

                        case ViewRegions.Zones:
                            // Zones are always sent with moving locked; the other flags come from
                            // the image viewer model and the high-contrast setting.
                            await JSRuntime.InvokeVoidAsync("refreshCanvasZones",
                                new ZonesCollection()
                                {
                                    Zones = imgVm.Zones,
                                    IsZoneMoveLocked = true,
                                    ZoneHeaderType = imgVm.ZoneHeaderType,
                                    IsModeSelection = imgVm.IsMouseSelection,
                                    IsHighContrast = ViewModel.IsEnableHighContrast,
                                });
                            break;

                        case ViewRegions.Image:
                            await JSRuntime.InvokeVoidAsync("refreshCanvasImage",
                                imgVm.CurrentImageBase64,
                                imgVm.ImageWidth,
                                imgVm.ImageHeight,
                                imgVm.ZoomingMode);

                            await UpdateView(ViewRegions.Zones);
                            await ImageToolbar?.NotifyStateHasChanged();
                            break;


                        // Only records the request; the scroll happens in OnAfterRenderAsync after
                        // whatever render comes next.
                        case ViewRegions.ActiveDocIntoView:
                            ViewModel.AfterRenderAction = AfterRenderActions.ActiveDocIntoView;
                            break;
                        case ViewRegions.Documents:
                            await DocumentsContainer?.NotifyStateHasChanged();
                            // After the documents list refreshes, the active document is scrolled
                            // into view on the next render.
                            ViewModel.AfterRenderAction = AfterRenderActions.ActiveDocIntoView;
                            break;
                        case ViewRegions.Fields:
                            try
                            {

                                if (FieldsContainer?.NotifyStateHasChanged() != null)
                                {
                                    await FieldsContainer?.NotifyStateHasChanged();
                                }
                            }
                            catch (Exception ex)
                            {
                                LogError(ex, "Error updating view");
                            }
                            break;

                        case ViewRegions.Dialogs:
                            StateHasChanged();
                            break;

                        case ViewRegions.LookupDialog:
                            await LookupDialog?.NotifyStateHasChanged();
                            break;

                        case ViewRegions.ZoomToSelectedField:
                            // Failures here are logged but not shown to the user.
                            try
                            {
                                await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomPageWidthToZone");
                            }
                            catch (Exception ex)
                            {
                                LogError(ex, "Error updating view");
                            }
                            break;
                    }

                }
            }
            catch (OperationCanceledException ex)
            {
                //ignore OperationCanceledException, this is thrown when the user cancels the operation
            }
            catch (Exception ex)
            {
                // Any other failure is logged and also reported to the user as a translated
                // message.
                LogError(ex, "Error updating view");
                SendError("Message_Error_View_Update");
            }
        }

        /// <summary>
        /// async void so it can serve as the Action callback; any exception, including a failed JS
        /// call, is swallowed.
        /// </summary>
        private async void MoveToField(FieldBaseViewModel field)
        {
            try
            {
                if (field != null && ViewModel != null)
                {
                    // Switching to the field's tab requests a render before the focus call.
                    if (ViewModel.FieldsViewModel.SelectedTabIndex != field.TabIndex)
                    {
                        ViewModel.FieldsViewModel.SelectedTabIndex = field.TabIndex;
                        StateHasChanged();
                    }

                    // Table cells are focused by IdName, other fields by Name.
                    var cField = field as FieldTableFieldViewModel;
                    if (cField != null)
                    {
                        await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", "#" + cField.IdName);
                    }
                    else
                    {
                        await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", "#" + field.Name);
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Only Enter and NumpadEnter reach the view model; the result is always true.
        /// </summary>
        public async Task<bool> HandleBtnEnterKey(KeyboardEventArgs e)
        {
            if (e.Code == "Enter" || e.Code == "NumpadEnter")
            {
                await ViewModel?.EnterKeyPressed();
            }
            return true;
        }

        /// <summary>
        /// Both menu handlers only re-render the page.
        /// </summary>
        protected void OnMenuItemDoc_Click()
        {
            StateHasChanged();
        }

        protected void OnMenuItemPage_Click()
        {
            StateHasChanged();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Returns early when already disposed; otherwise base disposal runs first, and the
        /// teardown below and the isDisposed flag are only applied when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }
            LogInformation($"Dispose ValidationBatch {disposing}");
            base.Dispose(disposing);

            if (disposing)
            {
                Toaster?.Clear();
                // The canvas disposal call is started but not awaited.
                JSRuntime?.InvokeVoidAsync("disposeCanvas");
                FieldsContainer = null;
                ImageToolbar = null;
                DocumentsContainer = null;
                Documents = null;
                JsInterop?.Dispose();
                ViewModel?.Dispose();
                ViewModel = null;

                JSRuntime = null;
                ModalService = null;
                SpinnerService = null;
                // Clearing NavigationManager turns the navigation callback into a no-op.
                NavigationManager = null;
                SqlDbContextFactory = null;

                isDisposed = true;
            }
        }
        #endregion

        #region Logger

        /// <summary>
        /// Writes ProcessId as a structured log property in front of the message; with a null
        /// exception the message is logged alone.
        /// </summary>
        internal void LogError(Exception ex, string messageTemplate)
        {
            if (ex != null)
            {
                Log.Error(ex, "[PID:{ProcessId}] " + messageTemplate, ProcessId);
            }
            else
            {
                Log.Error("[PID:{ProcessId}] " + messageTemplate, ProcessId);
            }

        }

        internal void LogInformation(string messageTemplate)
        {
            Log.Information("[PID:{ProcessId}] " + messageTemplate, ProcessId);
        }

        #endregion
    }
}
    #endregion
