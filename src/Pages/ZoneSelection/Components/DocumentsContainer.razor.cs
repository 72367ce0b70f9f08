/*
 * Code-behind for a Blazor component showing a batch's documents. After each render it runs the
 * JavaScript action the shared view model has queued, then clears it, and it runs the view model's
 * search when Enter is pressed.
 */
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using Microsoft.JSInterop;
using CyteNix.Data.Enumerations;
using CyteNix.Data.ZoneSelection;
using System;
using System.Threading.Tasks;

namespace CyteNix.Pages.ZoneSelection.Components
{
    public class DocumentsContainerModel : ComponentBase, IDisposable
    {
        BrowserWindowSize browser = new BrowserWindowSize();

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public ZoneSelectionBatchViewModel ViewModel { get; set; }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (ViewModel != null)
            {
                // Each action runs once: resetting AfterRenderAction to None after the JS call
                // keeps later renders from resizing or scrolling again. None or a null ViewModel
                // does nothing.
                switch (ViewModel.AfterRenderAction)
                {
                    case AfterRenderActions.ResizeCanvas:
                        await JSRuntime.InvokeVoidAsync("refreshCanvasSize"); 
                        ViewModel.AfterRenderAction = AfterRenderActions.None;
                        break;
                    case AfterRenderActions.ActiveDocIntoView:
                        await JSRuntime.InvokeVoidAsync("scrollActiveDocIntoView");
                        ViewModel.AfterRenderAction = AfterRenderActions.None;
                        break;
                }
            }
        }

        public void SearchKeyDown(KeyboardEventArgs args)
        {
            // Only Enter starts a search; StateHasChanged then re-renders so the results show.
            if (args.Key.Equals("Enter"))
            {
                ViewModel.SearchDocument();
                StateHasChanged();
            }
        }

        public void NotifyStateHasChanged()
        {
            // InvokeAsync runs StateHasChanged on the component's dispatcher, so code outside the
            // render context can request a refresh.
            InvokeAsync(StateHasChanged);
        }

        void IDisposable.Dispose()
        {
        }
    }
}
