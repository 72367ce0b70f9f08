/*
 * Shows a full-screen import progress overlay made of a translucent backdrop, a spinning circle,
 * the view model's current spinner message and a localized Cancel button. The button asks the view
 * model to start cancelling the batch. The overlay's CSS is emitted inline with every render.
 */
using System;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using CyteNix.Data.ImportBatch;

namespace CyteNix.Pages.Import
{
	[Authorize]
	public class SpinnerImport : ComponentBase, IDisposable
	{
		/// <summary>
		/// The backdrop sits at z-index 10001 and the spinner container at 10002, so the message
		/// and button stay above the overlay and can still be clicked.
		/// </summary>
		private const string SpinnerStyles = "<style>\r\n    .spinner-container-imp {\r\n        display: flex;\r\n        flex-direction: column;\r\n        position: fixed;\r\n        z-index: 10002;\r\n        top: 430px;\r\n        left: 40px;\r\n        width: 450px;\r\n    }    \r\n\r\n    .spinneroverlay {\r\n        width: 100%;\r\n        height: 100%;\r\n        opacity: 0.5;\r\n        position: fixed;\r\n        top: 0;\r\n        left: 0;\r\n        z-index: 10001;\r\n    }\r\n\r\n    .spinnerglobal {\r\n        border: 16px solid silver;\r\n        border-top: 16px solid #337AB7;\r\n        border-radius: 50%;\r\n        width: 80px;\r\n        height: 80px;\r\n        animation: spin 700ms linear infinite;\r\n        align-self:center;\r\n        /*top: 40%;\r\n        left: 45%;*/\r\n        /*position: absolute;*/\r\n    }\r\n\r\n    .spinnertext-imp {\r\n        align-self: center;\r\n        margin-top: 24px;\r\n        color: var(--color-strong);\r\n    }\r\n\r\n    .spinnerbtncancel {\r\n        margin-top: 24px;\r\n        width: 200px;\r\n        margin-left: auto;\r\n        margin-right: auto;\r\n    }\r\n</style>";

		[Inject] private IStringLocalizer<Index> L { get; set; }

		[Parameter] public ImportBatchViewModel ViewModel { get; set;}

		protected override void OnInitialized()
		{
		}

		public void Dispose()
		{
			// After disposal ViewModel is null, and since BuildRenderTree reads it without a null
			// check, the component must not render again once disposed.
			ViewModel = null;
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.AddMarkupContent(0, SpinnerStyles);
			builder.AddMarkupContent(1, "<div class=\"spinneroverlay\"></div>");

			builder.OpenElement(2, "div");
			builder.AddAttribute(3, "class", "spinner-container-imp");
			builder.AddMarkupContent(4, "<div class=\"spinnerglobal\"></div>");

			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "class", "spinnertext-imp");
			// The message is read again on each render, so a new SpinnerMessage only appears after
			// this component re-renders.
			builder.AddContent(7, ViewModel.SpinnerMessage);
			builder.CloseElement();

			builder.OpenElement(9, "button");
			builder.AddAttribute(10, "class", "btn btnprimary below spinnerbtncancel");
			// Because the callback is created with this component as receiver, Blazor re-renders
			// the component after InitializeCancelBatch returns.
			builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.InitializeCancelBatch(); }));
			builder.OpenElement(12, "span");
			// The localizer is keyed by the Index type and looks up the "Cancel" resource.
			builder.AddContent(13, (string)L["Cancel"]);
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
		}
	}
}
