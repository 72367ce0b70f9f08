/*
 * Renders a modal-style process history window whose visibility follows one piece of view-model
 * state: it shows while ViewModel.HistoryProcessSteps is non-null and is hidden otherwise. When
 * shown, the steps fill a sortable, paged Telerik grid whose columns come from a fixed table. The
 * header close icon and the footer button both call CloseDialog, which clears the steps. Since the
 * callbacks target this component, it then re-renders and the wrapper switches to display: none.
 */
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Reporting;
using CyteNix.Resources.Pages;
using Telerik.Blazor;
using Telerik.Blazor.Components;

#pragma warning disable 1591
namespace CyteNix.Pages.Reporting
{
	[Authorize]
	public class StatProcessDetailsDialog : ComponentBase
	{
		/// <summary>
		/// Each pair maps a StatsProcessStep property name to its column title, and the order here
		/// is the column order in the grid.
		/// </summary>
		private static readonly (string Field, string Title)[] HistoryColumns =
		{
			("ActivityName", "Activity"),
			("StartProcessTime", "Start"),
			("EndProcessTime", "End"),
			("User", "User"),
			("State", "State"),
			("Note", "Note")
		};

		[Parameter] public ReportingGeneralViewModel ViewModel { get; set; }
		[Inject] IStringLocalizer<ReportingGeneral> L { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "k-dialog-wrapper");
			// The wrapper is always rendered and only hidden through CSS, so the overlay, header
			// and footer stay in the tree while closed, and a null ViewModel also counts as
			// closed.
			builder.AddAttribute(2, "style", "display: " + (ViewModel?.HistoryProcessSteps != null ? "block" : "none") + ";");
			builder.AddMarkupContent(3, "<div class=\"k-overlay\"></div>");

			builder.OpenElement(4, "div");
			builder.AddAttribute(5, "class", "k-window k-centered");
			builder.AddAttribute(6, "style", "width: 90vw; max-height: 90vh");

			builder.OpenElement(7, "div");
			builder.AddAttribute(8, "class", "windowheader");
			builder.AddMarkupContent(9, "<div>Process History</div>");
			builder.OpenElement(10, "button");
			builder.AddAttribute(11, "class", "iconbutton btnwindowclose");
			builder.AddAttribute(12, "style", "margin-left:auto;");
			builder.AddAttribute(13, "title", (string)L["Button_Cancel_ToolTip"]);
			builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
			builder.AddMarkupContent(15, "<svg class=\"icon\" style=\"width: 36px; height: 36px;\"><use xlink:href=\"#icon-windowclose\"></use></svg>");
			builder.CloseElement();
			builder.CloseElement();

			builder.AddMarkupContent(16, "<div class=\"hl\"></div>");

			// The grid exists only while steps are present, so closing removes it and reopening
			// builds a new grid instance with its own paging and sorting state.
			if (ViewModel?.HistoryProcessSteps != null)
			{
				builder.OpenComponent<TelerikGrid<StatsProcessStep>>(17);
				builder.AddComponentParameter(18, "Data", ViewModel.HistoryProcessSteps);
				builder.AddComponentParameter(19, "SelectionMode", GridSelectionMode.Single);
				builder.AddComponentParameter(20, "Height", "65vh");
				builder.AddComponentParameter(21, "Class", "bottomBorder usergrid");
				builder.AddComponentParameter(22, "EditMode", GridEditMode.Incell);
				builder.AddComponentParameter(23, "Pageable", true);
				// At 15 rows per page, 40 steps give three pages of 15, 15 and 10 rows.
				builder.AddComponentParameter(24, "PageSize", 15);
				builder.AddComponentParameter(25, "Sortable", true);
				builder.AddComponentParameter(26, "GridColumns", (RenderFragment)(columns =>
				{
					foreach (var column in HistoryColumns)
					{
						// Reusing sequence numbers 27 to 30 on each pass is allowed inside a loop,
						// and the renderer then matches the columns by their order.
						columns.OpenComponent<GridColumn>(27);
						columns.AddComponentParameter(28, "Field", column.Field);
						columns.AddComponentParameter(29, "Title", column.Title);
						columns.AddComponentParameter(30, "Width", "auto");
						columns.CloseComponent();
					}
				}));
				builder.CloseComponent();
			}

			builder.AddMarkupContent(56, "<div class=\"hl\"></div>");

			builder.OpenElement(57, "div");
			builder.AddAttribute(58, "class", "windowfooter");
			builder.OpenElement(59, "button");
			builder.AddAttribute(60, "class", "btn btnsecondary");
			builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseDialog));
			builder.AddContent(62, "Sluiten");
			builder.CloseElement();
			builder.CloseElement();

			builder.CloseElement();
			builder.CloseElement();
		}

		private void CloseDialog()
		{
			// Clearing the steps is the whole close action, and it expects ViewModel to be set.
			ViewModel.HistoryProcessSteps = null;
		}
	}
}
#pragma warning restore 1591
