/*
 * Authorized container component that recomputes ViewModel.ItemsPerPage from the browser width
 * each time WindowResized receives a new window size.
 */
using System;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data.Shared.PagesViewModels;
using BlazorPro.BlazorSize;

namespace CyteNix.Pages
{
    [Authorize]
    public partial class PagesContainer : IDisposable
    {
        [Parameter] public PagesViewModel ViewModel { get; set; }

        BrowserWindowSize browser = new BrowserWindowSize();

        int itemWidth = 36;
        private bool _isMediumUp = true;
        private bool _isLargeUp = true;

        protected override void OnAfterRender(bool firstRender)
        {
        }

        private async void WindowResized(object? a, BrowserWindowSize window)
        {
            browser = window;

            itemWidth = 120;

            // Content width is the window width minus 320 with the documents menu expanded and
            // minus 120 otherwise, divided by the 120-pixel item width. A 1000-pixel window gives
            // 680 / 120 = 5.67, which Convert.ToInt32 rounds to 6, or 880 / 120 = 7.33, which
            // rounds to 7.
            var contentWidth = ViewModel.Parent.IsDocumentsMenuExpanded ? browser.Width - 320 : browser.Width - 120;

            ViewModel.ItemsPerPage = Convert.ToInt32((double)contentWidth / (double)itemWidth);
            StateHasChanged();
        }

        void IDisposable.Dispose()
        {
        }
    }
}
