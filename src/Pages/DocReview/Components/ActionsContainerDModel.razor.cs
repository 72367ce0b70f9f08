/*
 * Holds the state behind a doc-review actions panel. It keeps four collapse flags, one per
 * section, that the toggle methods flip and the next render reads. After each render it consumes a
 * one-shot scroll request from the view model. It also gives outside callers a way to force a
 * re-render.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using CyteNix.Data.DocReview;

namespace CyteNix.Pages.DocReview.Components
{
	public class ActionsContainerDModel : ComponentBase
	{
		/// <summary>
		/// Every section starts expanded, and each flag is backed by the internal property of the
		/// same name.
		/// </summary>
		bool isDocTypesListExpanded = true;
		bool isFieldsClassExpanded = true;
		bool isFieldsMetaExpanded = true;
		bool isFieldsExtractionExpanded = true;

		[Inject]
		protected IJSRuntime JSRuntime { get; set; }

		[Parameter]
		public DocReviewBatchViewModel ViewModel { get; set; }

		internal FieldsContainerD FieldsContainer {  get; set; }

		internal bool IsDocTypesListExpanded
		{
			get { return isDocTypesListExpanded; }
			set { isDocTypesListExpanded = value; }
		}

		internal bool IsFieldsClassExpanded
		{
			get { return isFieldsClassExpanded; }
			set { isFieldsClassExpanded = value; }
		}

		internal bool IsFieldsMetaExpanded
		{
			get { return isFieldsMetaExpanded; }
			set { isFieldsMetaExpanded = value; }
		}

		internal bool IsFieldsExtractionExpanded
		{
			get { return isFieldsExtractionExpanded; }
			set { isFieldsExtractionExpanded = value; }
		}

		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			if (ViewModel != null)
			{
				// AfterRenderAction works as a one-shot request: it is reset to None after the
				// scroll script runs, so later renders do not scroll again, while any other value
				// is left as it is.
				switch (ViewModel.AfterRenderAction)
				{
					case AfterRenderActions.ActiveZoneIntoView:
						await JSRuntime.InvokeVoidAsync("scrollActiveZoneIntoView");
						ViewModel.AfterRenderAction = AfterRenderActions.None;
						break;

					case AfterRenderActions.ActiveSearchResultIntoView:
						await JSRuntime.InvokeVoidAsync("scrollActiveSearchResultIntoView");
						ViewModel.AfterRenderAction = AfterRenderActions.None;
						break;

					default:
						break;
				}
			}
		}

		public async void SearchKeyDown(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs args)
		{
			// Only the exact key name "Enter" triggers a re-render, since string Equals here is an
			// ordinal, case-sensitive comparison.
			if (args.Key.Equals("Enter"))
			{
				StateHasChanged();
			}
		}

		public void NotifyStateHasChanged()
		{
			// InvokeAsync moves the re-render onto the component's dispatcher, so code running
			// outside a render or event handler can call this.
			InvokeAsync(StateHasChanged);
		}

		internal void ToggleIsDocTypesListCollapse()
		{
			IsDocTypesListExpanded = !IsDocTypesListExpanded;
		}

		internal void ToggleIsFieldsClassCollapse()
		{
			IsFieldsClassExpanded = !IsFieldsClassExpanded;
		}

		internal void ToggleIsFieldsMetaCollapse()
		{
			IsFieldsMetaExpanded = !IsFieldsMetaExpanded;
		}

		internal void ToggleIsFieldsExtractionCollapse()
		{
			IsFieldsExtractionExpanded = !IsFieldsExtractionExpanded;
		}
	}
}
