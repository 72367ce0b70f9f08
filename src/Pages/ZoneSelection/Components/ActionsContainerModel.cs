using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.ZoneSelection;
using CyteNix.Data.ZoneSelection.ImageViewerViewModels;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components
{
    /// <summary>
    /// Base of the actions panel: its view model, the zones grid, and the scroll requests the view model queues for
    /// after rendering (as ActionsContainerDModel does).
    /// </summary>
    public class ActionsContainerModel : ComponentBase
    {
        [Inject] protected IJSRuntime JSRuntime { get; set; }

        [Parameter] public ZoneSelectionBatchViewModel ViewModel { get; set; }

        protected TelerikGrid<SelectionZoneZ> GridRef { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            switch (ViewModel?.AfterRenderAction)
            {
                case AfterRenderActions.ActiveZoneIntoView:
                    await JSRuntime.InvokeVoidAsync("scrollActiveZoneIntoView");
                    ViewModel.AfterRenderAction = AfterRenderActions.None;
                    break;
                case AfterRenderActions.ActiveSearchResultIntoView:
                    await JSRuntime.InvokeVoidAsync("scrollActiveSearchResultIntoView");
                    ViewModel.AfterRenderAction = AfterRenderActions.None;
                    break;
            }
        }

        /// <summary>
        /// Enter in the search box starts the content search.
        /// </summary>
        protected async Task SearchKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "Enter")
            {
                await ViewModel.SearchContent();
            }
        }

        public void NotifyStateHasChanged()
        {
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// The arrow keys move the selection through the zones; the other keys reach the page through the canvas
        /// script's key handler.
        /// </summary>
        protected void HandleKeyDown(KeyboardEventArgs e)
        {
            if (e.Key == "ArrowUp")
            {
                ViewModel.ImageViewerViewModel.SelectPrevZone();
            }
            else if (e.Key == "ArrowDown")
            {
                ViewModel.ImageViewerViewModel.SelectNextZone();
            }
        }

        /// <summary>
        /// The rows keep the view model's order (grouped by confidence, then text): no sort or filter is kept.
        /// </summary>
        protected void OnStateInitHandler(GridStateEventArgs<SelectionZoneZ> args)
        {
            args.GridState.SortDescriptors.Clear();
            args.GridState.FilterDescriptors.Clear();
        }

        protected void OnStateChangedHandler(GridStateEventArgs<SelectionZoneZ> args)
        {
            OnStateInitHandler(args);
        }
    }
}
