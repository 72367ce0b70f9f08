/*
 * Runs browser-side actions that the bound view model asks for after each render, and starts a
 * document search when Enter is pressed. The view model sets AfterRenderAction, and the next
 * OnAfterRenderAsync calls the matching JavaScript function and then resets the action to None, so
 * it runs once. Errors are logged through Serilog rather than thrown.
 */
using System;
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CyteNix.Data;
using Serilog;

namespace CyteNix.Pages.Components
{
  using System.Threading.Tasks;

  public class DocumentsContainerModel : ComponentBase, IDisposable
    {
        [Inject] protected IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public BaseBatchViewModel ViewModel { get; set; }


        private BrowserWindowSize browser = new BrowserWindowSize();

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (ViewModel != null)
            {
                try
                {
                    // The reset comes after the JavaScript call, so if the call throws, the action
                    // stays set and is tried again on a later render.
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
                catch (Exception ex)
                {
                    Log.Error(ex, "OnAfterRenderAsync error: {Exception}", ex.Message);
                    return;
                }
            }
        }

        public void SearchKeyDown(KeyboardEventArgs args)
        {
            try
            {
                // Only Enter triggers the search. StateHasChanged then re-renders with the view
                // model's updated results.
                if (args.Key.Equals("Enter"))
                {
                    ViewModel.SearchDocument();
                    StateHasChanged();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SearchKeyDown error: {Exception}", ex.Message);
            }
        }

        public async Task<bool> NotifyStateHasChanged()
        {
            // InvokeAsync runs the re-render on the renderer's context, so callers on other
            // threads can use it. The result is always true.
            await InvokeAsync(StateHasChanged);
            return true;
        }

        #region IDisposable Support
        void IDisposable.Dispose()
        {
        }
        #endregion
  }
}
