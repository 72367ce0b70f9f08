/*
 * Renders a document list panel for zone selection by writing the Blazor render tree by hand, with
 * no Razor markup. BuildRenderTree emits a shared style block and a wrapper div, then hands off to
 * either the expanded or the collapsed view according to ViewModel.IsDocumentsMenuExpanded, and
 * always appends the collapse bar after the wrapper. Every button only calls into ViewModel or
 * into the clicked row's TreeDocumentViewModelZ, so all state (search text and tags, bulk
 * selection, current document, pager index) lives there and each render reflects it. Both list
 * views bind the same DocumentsPagerIndex, so paging survives a switch between the two views.
 * GetDocumentIconMarkup is shared by both row templates to pick a file-type icon coloured by
 * validity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data;
using CyteNix.Data.ZoneSelection.StructureViewModels;
using CyteNix.Pages.ZoneSelection.Classes;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.ZoneSelection.Components
{
    /// <summary>
    /// Panel component built on DocumentsContainerModel, which supplies ViewModel and
    /// SearchKeyDown, neither of which is declared in this class.
    /// </summary>
    [Authorize]
    public class DocumentsContainerZ : DocumentsContainerModel
    {
        /// <summary>
        /// Emitted as raw markup on every render. It hides the Telerik list view pager
        /// (.k-listview-pager), because the expanded view draws its own pager. It makes .docheader
        /// the positioning parent for the absolutely placed contrast icon and bulk checkbox. Rules
        /// for .docheader and .docview .k-listview-content appear twice and merge by normal CSS
        /// cascade order.
        /// </summary>
        private const string Styles = @"<style>
    .docdivwidth {
        width: 100%;
        display: flex;
        margin: 0px;
        padding: 16px;
    }

    .bgorange {
        background-color: var(--color-orangesearchresult);
    }

    .docbtndelete {
        margin-top: auto;
        padding-left: 3px;
        padding-right: 3px;
    }

    .docbtnrename {
        margin-top: auto;
        padding-left: 4px;
        padding-right: 4px;        
    }

    .docbtnnote {
        margin-top: auto;
        padding-left: 4px;
        padding-right: 4px;        
        color: #FFF;
    }    

    .docactions {
        display: flex;
        align-items: center;
        gap: 5px;
        margin-left: auto;
        flex-shrink: 0;
    }

        .docactions .iconbutton {
            width: 28px;
            height: 28px;
            margin-left: 0 !important;
            margin-right: 0;
        }

    .docview .k-listview-content {
        overflow-x: hidden;
        scrollbar-gutter: stable;
    }

    .docheader {
        box-sizing: border-box;
        min-width: 0;
    }

    .docrowcontent {
        display: flex;
        align-items: flex-start;
        flex: 1 1 auto;
        min-width: 0;
    }

    .docrowtext {
        flex: 1 1 auto;
        min-width: 0;
    }

        .docrowtext .doccaption1 {
            max-width: none;
        }

        .docrowtext .doccaption2,
        .docrowtext .doccaption3 {
            width: auto;
            min-width: 0;
        }

        .docrowtext .doccaption3 > span {
            min-width: 0;
        }

    .btnorange {
        color: var(--color-orangedark);
    }   

    .k-listview-pager
    {
        display: none;
        height: 0px;
    }

    .spanindex 
    {
        margin: 8px;
    }

    .docheader {
        position: relative;
    }

        .docheader .iconcontrast {
            position: absolute;
            left: 8px;
            top: 22px;
        }

        .docview .k-listview-content {
            height: 100px;
        }

    /*    ::-webkit-scrollbar {
    height: 12px;
    width: 12px;
    border: 1px solid red;
    z-index: 10000;
    background: #EBECF0;
}*/
::-webkit-scrollbar {
}

::-webkit-scrollbar-thumb {
    background: #FFF;
    -webkit-border-radius: 1ex;    
    -webkit-box-shadow: 0px 1px 2px rgba(0, 0, 0, 1);
}

/*::-webkit-scrollbar-corner {
    background: #000;
}*/

    /*We don't use the treeview selected item so don't highlight it*/
    /*.k-treeview .k-in.k-state-selected {
        background: transparent;
    }*/
    /*#listviewsmall .k-listview-pager {
        display: none;
    }*/

    .doccaptionbulk {
        font-size: 10px;
        margin-right: 2px;
        font-weight: 100;
        margin-left:auto;
        margin-right:2px;
    }

    /* START OLD SELECTION CSS */

    .select-deselect {
        color: #bbb;
        display: none;
        font-size: 14px;
        padding: 10px;
        text-align: center;
        width: 100%;
    }

        .select-deselect .action {
            cursor: pointer;
            display: inline-block;
            margin: 0 .25em;
            text-decoration: underline;
            transition: .1s;
        }

            .select-deselect .action:hover {
                color: var(--color-bluehover);
                text-decoration: none;
            }

    /* END OLD SELECTION CSS */

    .docselection {
        align-items: center;
        color: #aaa;
        display: flex;
        font-size: 13px;
        min-height: 44px;
        padding: 10px;
        width: 100%;
    }

        .docselection .all {
            cursor: pointer;
        }

            .docselection .all .link {
                text-decoration: underline;
                transition: .1s;
            }

            .docselection .all:hover .link {
                color: var(--color-bluehover);
                text-decoration: none;
            }

        .docselection .count {
            font-size: 10px;
            letter-spacing: 1px;
            margin-left: auto;
            text-transform: uppercase;
        }

    .custom-text {
        display: inline-block;
        margin-left: auto;
    }

    .rectangle {
        background-color:  var(--color-redlight);
        padding: 5px;
        border-radius: 5px;
        display: inline-flex;
        align-items: center;
    }

    .text {
        color: var(--color-reddark);
    }

    .rotate-45 {
        transform: rotate(-45deg);
        color: #BAC0C7;
    }

</style>

";

        /// <summary>
        /// Supplies every visible label and tooltip through its resource keys; each use reads
        /// .Value to pass a plain string into the tree.
        /// </summary>
        [Inject]
        private IStringLocalizer<ZoneSelectionBatch> L { get; set; }

        /// <summary>
        /// Sequence numbers in this class stay fixed per source position so Blazor's diff can match
        /// frames between renders; they jump (for example to 303 after 7) because other ranges
        /// belong to the helper methods. Changing a number on one call site is harmless, but
        /// reusing one for a different element in the same builder makes diffing less precise.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Style block goes first so it is present before any element that depends on its
            // classes.
            builder.AddMarkupContent(0, Styles);

            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "documentsView");
            // The conditional binds looser than ??, so this reads (IsDocumentsMenuExpanded ??
            // true) ? "" : "collapsed". With a null ViewModel the result is true and no class is
            // set; with false it becomes "collapsed".
            builder.AddAttribute(3, "class", ViewModel?.IsDocumentsMenuExpanded ?? true ? "" : "collapsed");
            // A null ViewModel still produces an empty documentsView div and an empty collapse
            // bar, so the outer layout keeps its shape until the model arrives.
            if (ViewModel != null)
            {
                if (ViewModel.IsDocumentsMenuExpanded)
                {
                    BuildExpandedView(builder);
                }
                else
                {
                    BuildCollapsedView(builder);
                }
            }
            builder.CloseElement();

            // Whitespace between the wrapper div and the collapse bar, as a Razor template would
            // produce between sibling elements.
            builder.AddMarkupContent(303, "\n");

            // The collapse bar sits outside documentsView, so it stays visible whether the list is
            // expanded or collapsed.
            BuildCollapseBar(builder);
        }

        /// <summary>
        /// Draws, top to bottom: a title row with the invalid-document count and an overview
        /// button, a search row, an optional search-result navigator, a bulk-selection row, a
        /// previous/index/next document navigator, the paged document list, and a custom page
        /// navigator. ViewModel must be non-null here; BuildRenderTree checks this before calling.
        /// </summary>
        private void BuildExpandedView(RenderTreeBuilder builder)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "colheader-doc");
            builder.AddContent(6, L["Documents_Title"].Value);
            builder.AddMarkupContent(7, " ");
            builder.OpenElement(8, "span");
            builder.AddAttribute(9, "class", "invalidDocuments");
            // Count is written as content, so a value of 0 still shows "0" next to the title.
            builder.AddContent(10, ViewModel.DocumentInvalidCount);
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "documentOverview");
            // The overview dialog is opened entirely by ViewModel; this span only forwards the
            // click.
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ShowBatchOverviewDialog(); }));
            builder.AddAttribute(15, "title", "Toon overzicht");
            builder.AddMarkupContent(16, "<svg class=\"icon\"><use xlink:href=\"#icon-openinnew\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(17, "<div class=\"hl\"></div>");

            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "docdivwidth");
            builder.AddAttribute(20, "style", "align-content: stretch;");

            // Chooses between the tag search (multi-select over AllDocumentTags) and the free-text
            // search; SwitchSearchDocument further down flips which one is shown. Both share the
            // same start button action, SearchDocument.
            if (ViewModel.IsTagSearch == true)
            {
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "class", "iconbutton icongrey");
                builder.AddAttribute(23, "title", L["Button_Search_Start_ToolTip"].Value);
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SearchDocument(); }));
                builder.AddMarkupContent(25, "<svg class=\"icon\"><use xlink:href=\"#icon-searchtag\"></use></svg>");
                builder.CloseElement();

                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "style", "flex-grow: 1;");
                // The key handler sits on the wrapper div, so key presses in the inner Telerik
                // input bubble up to SearchKeyDown without the component exposing its own key
                // event.
                builder.AddAttribute(28, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { SearchKeyDown(e); }));
                builder.OpenComponent<TelerikMultiSelect<string, string>>(29);
                builder.AddComponentParameter(30, "Id", "searchbox");
                builder.AddComponentParameter(31, "Width", "80%");
                builder.AddComponentParameter(32, "Data", ViewModel.AllDocumentTags);
                builder.AddComponentParameter(33, "Placeholder", L["Search_TagPlaceholder"].Value);
                // Value, ValueChanged and ValueExpression together are what @bind-Value would
                // generate: ValueChanged writes the selected tag list back to DocumentSearchTags,
                // and ValueExpression tells the component which property it is bound to.
                builder.AddComponentParameter(34, "Value", ViewModel.DocumentSearchTags);
                builder.AddComponentParameter(35, "ValueChanged", EventCallback.Factory.Create<List<string>>(this, (List<string> __value) => { ViewModel.DocumentSearchTags = __value; }));
                builder.AddComponentParameter(36, "ValueExpression", (Expression<Func<List<string>>>)(() => ViewModel.DocumentSearchTags));
                // Each tag is rendered as its own text; the item builder uses sequence 38 inside
                // its own fragment, separate from the outer tree.
                builder.AddComponentParameter(37, "ItemTemplate", (RenderFragment<string>)(context => itemBuilder => itemBuilder.AddContent(38, context)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(39, "button");
                builder.AddAttribute(40, "class", "iconbutton icongrey");
                builder.AddAttribute(41, "title", L["Button_Search_Start_ToolTip"].Value);
                builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SearchDocument(); }));
                builder.AddMarkupContent(43, "<svg class=\"icon\"><use xlink:href=\"#icon-search\"></use></svg>");
                builder.CloseElement();

                builder.OpenElement(44, "div");
                builder.AddAttribute(45, "style", "flex-grow: 1;");
                builder.AddAttribute(46, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { SearchKeyDown(e); }));
                builder.OpenComponent<TelerikTextBox>(47);
                builder.AddComponentParameter(48, "Placeholder", L["Search_TextPlaceholder"].Value);
                builder.AddComponentParameter(49, "Class", "searchbox");
                // Same manual two-way binding as the tag selector, this time to DocumentSearchText
                // as a single string.
                builder.AddComponentParameter(50, "Value", ViewModel.DocumentSearchText);
                builder.AddComponentParameter(51, "ValueChanged", EventCallback.Factory.Create<string>(this, (string __value) => { ViewModel.DocumentSearchText = __value; }));
                builder.AddComponentParameter(52, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.DocumentSearchText));
                builder.CloseComponent();
                builder.CloseElement();

                // The clear button appears only when there is non-whitespace search text; "   "
                // counts as empty and shows no button. Tag search has no clear button.
                if (!string.IsNullOrWhiteSpace(ViewModel.DocumentSearchText))
                {
                    builder.OpenElement(53, "button");
                    builder.AddAttribute(54, "class", "iconbutton icongrey");
                    builder.AddAttribute(55, "title", L["Button_Search_Clear_ToolTip"].Value);
                    builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ClearSearchDocument(); }));
                    builder.AddMarkupContent(57, "<svg class=\"icon\"><use xlink:href=\"#icon-clear\"></use></svg>");
                    builder.CloseElement();
                }
            }

            builder.OpenElement(58, "button");
            builder.AddAttribute(59, "class", "iconbutton icongrey");
            builder.AddAttribute(60, "title", L["Button_Search_Switch_ToolTip"].Value);
            builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SwitchSearchDocument(); }));
            builder.AddMarkupContent(62, "<svg class=\"icon\"><use xlink:href=\"#icon-searchwithtags\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // Result navigator, shown only while a search result is active. It displays
            // DocumentSearchIndexViewer / DocumentSearchCount, for example "2 / 7", and its arrows
            // step through matches with SelectPrevDocumentSearch and SelectNextDocumentSearch.
            if (ViewModel.DocumentSearchVisibility)
            {
                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "docdivwidth");
                builder.AddAttribute(65, "style", "justify-content:space-between; align-items:center; padding: 0px 16px 0px 16px; background-color: var(--color-orangesearchresult); margin: 2px;");

                builder.OpenElement(66, "button");
                builder.AddAttribute(67, "class", "iconbutton iconorange");
                builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocumentSearch(); }));
                builder.AddAttribute(69, "title", L["Button_Result_Previous_ToolTip"].Value);
                // The empty span after the arrow keeps the same spacing layout as the document
                // navigator buttons, which carry a label in that position.
                builder.AddMarkupContent(70, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowleft\"></use></svg><span style=\"color: var(--color-strong);font-size: 14px; margin-left: 8px;\"></span>");
                builder.CloseElement();

                builder.AddMarkupContent(71, " ");
                builder.OpenElement(72, "span");
                builder.AddContent(73, ViewModel.DocumentSearchIndexViewer);
                builder.AddContent(74, " / ");
                builder.AddContent(75, ViewModel.DocumentSearchCount);
                builder.CloseElement();
                builder.AddMarkupContent(76, " ");

                builder.OpenElement(77, "button");
                builder.AddAttribute(78, "class", "iconbutton iconorange");
                builder.AddAttribute(79, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocumentSearch(); }));
                builder.AddAttribute(80, "title", L["Button_Result_Next_ToolTip"].Value);
                builder.AddMarkupContent(81, "<span style=\"color: var(--color-strong); font-size: 14px; margin-right: 8px;\"></span>");
                builder.AddMarkupContent(82, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.AddMarkupContent(83, "<div class=\"hl\"></div>");

            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "docselection");
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, "class", "all");
            // The whole span is clickable; passing true asks ViewModel to mark every document for
            // bulk, and the label changes to say whether that means the search result or all
            // documents.
            builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ToggleAllDocumentsForBulk(true); }));
            if (ViewModel.DocumentSearchVisibility == true)
            {
                builder.AddContent(89, L["Bulk_SearchResult"].Value);
            }
            else
            {
                builder.AddContent(90, L["Bulk_AllDocuments"].Value);
            }
            // A space followed by a non-breaking space, so the gap before the link text cannot
            // collapse or wrap.
            builder.AddContent(91, " \u00A0");
            builder.OpenElement(92, "span");
            builder.AddAttribute(93, "class", "link");
            builder.AddContent(94, L["Bulk_Select"].Value);
            builder.CloseElement();
            builder.CloseElement();

            // The selected count and the clear-selection button exist only while HasBulkSelection
            // is true; with no selection the row shows just the select-all link.
            if (ViewModel.HasBulkSelection)
            {
                builder.OpenElement(95, "span");
                builder.AddAttribute(96, "class", "count");
                builder.AddContent(97, ViewModel.BulkSelectedCount);
                builder.CloseElement();
                builder.AddMarkupContent(98, " ");

                builder.OpenElement(99, "button");
                builder.AddAttribute(100, "class", "iconbutton icongrey");
                builder.AddAttribute(101, "title", L["Button_BulkClearSelection_ToolTip"].Value);
                builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ClearBulk(); }));
                builder.AddMarkupContent(103, "<svg class=\"icon\"><use xlink:href=\"#icon-close\"></use></svg>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.AddMarkupContent(104, "<div class=\"hl\"></div>");

            builder.OpenElement(105, "div");
            builder.AddAttribute(106, "class", "docdivwidth");
            builder.AddAttribute(107, "style", "justify-content:space-between; padding-left: 8px;");

            builder.OpenElement(108, "button");
            builder.AddAttribute(109, "class", "iconbutton iconblue spanindex");
            builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocument(); }));
            builder.AddAttribute(111, "title", L["Button_Document_Previous_ToolTip"].Value);
            builder.AddMarkupContent(112, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg>");
            builder.OpenElement(113, "span");
            builder.AddAttribute(114, "style", "color: var(--color-strong);font-size: 14px; margin-left: 8px;");
            builder.AddContent(115, L["Document_Previous"].Value);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(116, " ");

            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "style", "display: inline-flex");
            builder.OpenComponent<TelerikTextBox>(119);
            builder.AddComponentParameter(120, "Class", "indexbox");
            // The index box is one-way: Value is the current DocumentIndexViewer as text, and the
            // typed value comes back through OnChange rather than ValueChanged.
            builder.AddComponentParameter(121, "Value", ViewModel.DocumentIndexViewer.ToString());
            // OnChange hands the raw object value to SetDocumentIndexViewer through a cast to
            // Action<object>; turning that object into an index, and coping with non-numeric text,
            // is left to ViewModel.
            builder.AddComponentParameter(122, "OnChange", EventCallback.Factory.Create<object>(this, (Action<object>)ViewModel.SetDocumentIndexViewer));
            builder.CloseComponent();
            builder.AddMarkupContent(123, "<div class=\"spanindex\">/</div>");
            builder.OpenElement(124, "div");
            builder.AddAttribute(125, "class", "spanindex");
            builder.AddAttribute(126, "style", "width: 60px;");
            builder.AddContent(127, ViewModel.DocumentCount);
            builder.CloseElement();
            builder.CloseElement();

            builder.AddMarkupContent(128, " ");

            builder.OpenElement(129, "button");
            builder.AddAttribute(130, "class", "iconbutton iconblue");
            // Negative left margin pulls the next button back over the fixed 60px count box so the
            // navigator stays compact.
            builder.AddAttribute(131, "style", "margin-left: -24px");
            builder.AddAttribute(132, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocument(); }));
            builder.AddAttribute(133, "title", L["Button_Document_Next_ToolTip"].Value);
            builder.OpenElement(134, "span");
            builder.AddAttribute(135, "style", "color: var(--color-strong); font-size: 14px; margin-right: 8px;");
            builder.AddContent(136, L["Document_Next"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(137, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // Expanded list with a fixed page size of 15. Page and PageChanged keep the list page
            // in sync with DocumentsPagerIndex, the same index shown and changed by the custom
            // pager below, since the built-in pager is hidden by CSS.
            builder.OpenComponent<TelerikListView<TreeDocumentViewModelZ>>(138);
            builder.AddComponentParameter(139, "Data", ViewModel.Documents);
            builder.AddComponentParameter(140, "Class", "docview");
            builder.AddComponentParameter(141, "Width", "100%");
            builder.AddComponentParameter(142, "Height", "100%");
            builder.AddComponentParameter(143, "Pageable", true);
            builder.AddComponentParameter(144, "PageSize", 15);
            builder.AddComponentParameter(145, "Page", ViewModel.DocumentsPagerIndex);
            builder.AddComponentParameter(146, "PageChanged", EventCallback.Factory.Create<int>(this, (int __value) => { ViewModel.DocumentsPagerIndex = __value; }));
            // Each item is drawn by BuildDocumentRow into the item's own builder, which is why its
            // sequence numbers (148 to 231) fit between this call's and the pager's (232 onward).
            builder.AddComponentParameter(147, "Template", (RenderFragment<TreeDocumentViewModelZ>)(context => rowBuilder => BuildDocumentRow(rowBuilder, context)));
            builder.CloseComponent();

            // Custom pager: shows DocumentsPagerIndex / DocumentsPagerCount, for example "3 / 10",
            // and its arrows call ViewModel to move pages; the list view then follows through its
            // bound Page parameter.
            builder.OpenElement(232, "div");
            builder.AddAttribute(233, "class", "docdivwidth");
            builder.AddAttribute(234, "style", "justify-content:space-between; align-items:center;");

            builder.OpenElement(235, "button");
            builder.AddAttribute(236, "class", "iconbutton iconblue");
            builder.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocumentsPage(); }));
            builder.AddAttribute(238, "title", L["Button_Documents_Previous_Page_ToolTip"].Value);
            builder.AddMarkupContent(239, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();

            builder.AddMarkupContent(240, " ");
            builder.OpenElement(241, "span");
            builder.AddContent(242, ViewModel.DocumentsPagerIndex);
            builder.AddContent(243, " / ");
            builder.AddContent(244, ViewModel.DocumentsPagerCount);
            builder.CloseElement();
            builder.AddMarkupContent(245, " ");

            builder.OpenElement(246, "button");
            builder.AddAttribute(247, "class", "iconbutton iconblue");
            builder.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocumentsPage(); }));
            builder.AddAttribute(249, "title", L["Button_Documents_Next_Page_ToolTip"].Value);
            builder.AddMarkupContent(250, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Full-width row for one document: selection class, optional search-match bar, optional
        /// validity marker, file-type icon, bulk checkbox, indent marker for child rows, three
        /// caption lines and the action buttons. Clicking anywhere on the row makes it the current
        /// document in ViewModel.
        /// </summary>
        private void BuildDocumentRow(RenderTreeBuilder builder, TreeDocumentViewModelZ context)
        {
            builder.OpenElement(148, "div");
            // SelectedClass is prepended unchanged, so a null or empty value leaves just "
            // docheader".
            builder.AddAttribute(149, "class", context.SelectedClass + " docheader");
            builder.AddAttribute(150, "style", " width:100%; padding-right: 0px;");
            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.CurrentDocumentViewer = context; }));

            // Rows matching the current search get an orange vertical bar in front of their
            // content.
            if (context.IsSearchMatchVisibility)
            {
                builder.AddMarkupContent(152, "<div class=\"vlorange\"></div>");
            }

            // In high-contrast mode a separate valid/invalid circle is drawn, placed absolutely by
            // the .docheader .iconcontrast rule at left 8px, top 22px, on top of the file icon.
            if (ViewModel.IsEnableHighContrast)
            {
                builder.OpenElement(153, "svg");
                builder.AddAttribute(154, "class", "icon iconcontrast");
                if (context.Document.IsExternalProcessValid)
                {
                    builder.AddMarkupContent(155, "<use xlink:href=\"#icon-circlevalid\"></use>");
                }
                else
                {
                    builder.AddMarkupContent(156, "<use xlink:href=\"#icon-circleinvalid\"></use>");
                }
                builder.CloseElement();
            }

            builder.OpenElement(157, "svg");
            builder.AddAttribute(158, "style", "min-width: 56px; min-height: 56px;margin-left: 10px;");
            builder.AddAttribute(159, "class", "icon");
            // The icon colour already encodes validity; the markup string is a single use element
            // pointing at a sprite symbol.
            builder.AddMarkupContent(160, GetDocumentIconMarkup(context));
            builder.CloseElement();

            builder.AddMarkupContent(174, " ");

            // Absolutely placed in the row's bottom-left corner, relying on .docheader being
            // position: relative.
            builder.OpenElement(175, "input");
            builder.AddAttribute(176, "style", "position: absolute; bottom: 12px; left: 12px;");
            builder.AddAttribute(177, "type", "checkbox");
            builder.AddAttribute(178, "checked", context.IsSelectedForBulkOperation);
            builder.AddAttribute(179, "class", "k-checkbox");
            // For a checkbox, Blazor's ChangeEventArgs.Value carries the new checked state, which
            // is passed through untouched to SetBulkOperation.
            builder.AddAttribute(180, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs eventArgs) => { context.SetBulkOperation(eventArgs.Value); }));
            builder.CloseElement();

            builder.AddMarkupContent(181, " ");

            builder.OpenElement(182, "div");
            builder.AddAttribute(183, "class", "docrowcontent");

            builder.OpenElement(184, "div");
            // The wrapper div is always emitted, empty for top-level rows, so child and parent
            // rows have the same element structure; child rows get a rotated chevron.
            if (context.IsChild)
            {
                builder.AddMarkupContent(185, "<svg style=\"margin-left: 18px;\" class=\"icon rotate-45\"><use xlink:href=\"#icon-chevronleft\"></use></svg>");
            }
            builder.CloseElement();

            builder.AddMarkupContent(186, " ");

            builder.OpenElement(187, "div");
            builder.AddAttribute(188, "class", "docrowtext");
            // Text starts 8px after the chevron on child rows and 26px in on top-level rows.
            builder.AddAttribute(189, "style", "margin-left: " + (context.IsChild ? "8px" : "26px") + ";");

            builder.OpenElement(190, "div");
            builder.AddAttribute(191, "class", "doccaption1");
            builder.AddContent(192, context.DocumentCaption);
            builder.CloseElement();
            builder.AddMarkupContent(193, " ");

            builder.OpenElement(194, "div");
            builder.AddAttribute(195, "class", "doccaption2");
            builder.AddContent(196, context.DocumentCaption1);
            builder.CloseElement();
            builder.AddMarkupContent(197, " ");

            builder.OpenElement(198, "div");
            builder.AddAttribute(199, "class", "doccaption3");
            builder.OpenElement(200, "span");
            builder.AddContent(201, context.DocumentCaption2);
            builder.CloseElement();
            builder.AddMarkupContent(202, " ");

            builder.OpenElement(203, "div");
            builder.AddAttribute(204, "class", "docactions");

            // Delete is shown for active documents and also for excluded ones, where the orange
            // style marks the excluded state; it calls ToggleExcludeDocument(true). It is disabled
            // without the CanChangeDocuments claim.
            if (context.IsActive || context.IsExcluded)
            {
                builder.OpenElement(205, "button");
                builder.AddAttribute(206, "id", "imgDocMore");
                builder.AddAttribute(207, "class", "iconbutton docbtndelete " + (context.IsExcluded ? "btnorange" : ""));
                builder.AddAttribute(208, "disabled", !ViewModel.HasGeneralClaim(CECommon.ClaimTypesGeneral.CanChangeDocuments));
                builder.AddAttribute(209, "title", L["Button_Document_Delete_ToolTip"].Value);
                builder.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { context.ToggleExcludeDocument(true); }));
                builder.AddMarkupContent(211, "<svg class=\"icon\"><use xlink:href=\"#icon-delete\"></use></svg>");
                builder.CloseElement();
            }

            // Rename exists only for active documents and is disabled without the
            // CanChangeDocuments claim.
            if (context.IsActive)
            {
                builder.OpenElement(212, "button");
                builder.AddAttribute(213, "id", "imgDocMore");
                builder.AddAttribute(214, "class", "iconbutton docbtnrename");
                builder.AddAttribute(215, "disabled", !ViewModel.HasGeneralClaim(CECommon.ClaimTypesGeneral.CanChangeDocuments));
                builder.AddAttribute(216, "title", L["Button_Document_Rename_ToolTip"].Value);
                builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { context.RenameDocument(); }));
                builder.AddMarkupContent(218, "<svg class=\"icon\"><use xlink:href=\"#icon-editoutlined\"></use></svg>");
                builder.CloseElement();
            }

            // The note button is shown on active documents or on any document that already has a
            // note, turns orange when a note is present, and has no claim check, so notes can be
            // opened without CanChangeDocuments.
            if (context.IsActive || !string.IsNullOrWhiteSpace(context.Note))
            {
                builder.OpenElement(219, "button");
                builder.AddAttribute(220, "id", "imgDocMore");
                builder.AddAttribute(221, "class", "iconbutton docbtnnote " + (!string.IsNullOrWhiteSpace(context.Note) ? "btnorange" : ""));
                builder.AddAttribute(222, "title", L["Button_Document_Note_ToolTip"].Value);
                builder.AddAttribute(223, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { context.ShowDocumentNote(); }));
                builder.AddMarkupContent(224, "<svg class=\"icon\"><use xlink:href=\"#icon-documentnote\"></use></svg>");
                builder.CloseElement();
            }

            // Tags button is shown on active documents or on ones with tags, orange when at least
            // one tag exists, and disabled without the claim. DocumentTags is read with .Count
            // directly, so it must be non-null.
            if (context.IsActive || context.DocumentTags.Count > 0)
            {
                builder.OpenElement(225, "button");
                builder.AddAttribute(226, "id", "imgDocMore");
                builder.AddAttribute(227, "class", "iconbutton docbtnnote " + (context.DocumentTags.Count > 0 ? "btnorange" : ""));
                builder.AddAttribute(228, "disabled", !ViewModel.HasGeneralClaim(CECommon.ClaimTypesGeneral.CanChangeDocuments));
                builder.AddAttribute(229, "title", L["Button_Document_Tags_ToolTip"].Value);
                builder.AddAttribute(230, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { context.ShowDocumentTag(); }));
                builder.AddMarkupContent(231, "<svg class=\"icon\"><use xlink:href=\"#icon-documenttag\"></use></svg>");
                builder.CloseElement();
            }

            // Five closes, innermost first: docactions, doccaption3, docrowtext, docrowcontent,
            // then the outer docheader row.
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Narrow view: previous/next buttons above a compact list that shows only icons, limited
        /// to 95px high, with DocumentsPerPage items per page and the same DocumentsPagerIndex
        /// binding as the expanded list.
        /// </summary>
        private void BuildCollapsedView(RenderTreeBuilder builder)
        {
            builder.OpenElement(251, "div");
            builder.AddAttribute(252, "style", "width: 85px; display: flex; justify-content:space-between; margin: 16px; align-items:center;");

            builder.OpenElement(253, "button");
            builder.AddAttribute(254, "class", "iconbutton iconblue");
            builder.AddAttribute(255, "title", L["Button_Document_Previous_ToolTip"].Value);
            builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocument(); }));
            builder.AddAttribute(257, "style", "margin-left: 8px");
            builder.AddMarkupContent(258, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg>");
            builder.CloseElement();

            builder.AddMarkupContent(259, " ");

            builder.OpenElement(260, "button");
            builder.AddAttribute(261, "class", "iconbutton iconblue");
            builder.AddAttribute(262, "title", L["Button_Document_Next_ToolTip"].Value);
            builder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocument(); }));
            builder.AddMarkupContent(264, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(265, "div");
            builder.AddAttribute(266, "id", "listviewsmall");
            builder.AddAttribute(267, "style", "height:100%");
            builder.OpenComponent<TelerikListView<TreeDocumentViewModelZ>>(268);
            builder.AddComponentParameter(269, "Data", ViewModel.Documents);
            builder.AddComponentParameter(270, "Height", "100%");
            builder.AddComponentParameter(271, "MaxHeight", "95px");
            builder.AddComponentParameter(272, "Pageable", true);
            // Page size here comes from ViewModel, unlike the fixed 15 in the expanded view, so
            // the same pager index can point at different documents in the two views.
            builder.AddComponentParameter(273, "PageSize", ViewModel.DocumentsPerPage);
            builder.AddComponentParameter(274, "Page", ViewModel.DocumentsPagerIndex);
            builder.AddComponentParameter(275, "PageChanged", EventCallback.Factory.Create<int>(this, (int __value) => { ViewModel.DocumentsPagerIndex = __value; }));
            builder.AddComponentParameter(276, "Template", (RenderFragment<TreeDocumentViewModelZ>)(context => rowBuilder => BuildSmallDocumentRow(rowBuilder, context)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Icon-only row, 85px wide, for the collapsed list: clicking still selects the document,
        /// and the high-contrast validity marker is kept, but there are no captions, checkbox or
        /// actions.
        /// </summary>
        private void BuildSmallDocumentRow(RenderTreeBuilder builder, TreeDocumentViewModelZ context)
        {
            builder.OpenElement(277, "div");
            builder.OpenElement(278, "div");
            builder.AddAttribute(279, "class", context.SelectedClass + " docheader");
            builder.AddAttribute(280, "style", "width:85px;");
            builder.AddAttribute(281, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.CurrentDocumentViewer = context; }));

            if (ViewModel.IsEnableHighContrast)
            {
                builder.OpenElement(282, "svg");
                builder.AddAttribute(283, "class", "icon iconcontrast");
                if (context.Document.IsExternalProcessValid)
                {
                    builder.AddMarkupContent(284, "<use xlink:href=\"#icon-circlevalid\"></use>");
                }
                else
                {
                    builder.AddMarkupContent(285, "<use xlink:href=\"#icon-circleinvalid\"></use>");
                }
                builder.CloseElement();
            }

            builder.OpenElement(286, "svg");
            builder.AddAttribute(287, "style", "width: 56px; height: 56px; margin-left: 10px;");
            builder.AddAttribute(288, "class", "icon");
            builder.AddMarkupContent(289, GetDocumentIconMarkup(context));
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Shows a collapse button while expanded; while collapsed it shows a rotated label such as
        /// "PartA - 4 PartB 20" built from two resource strings, DocumentIndexViewer and
        /// DocumentCount, followed by an expand button. Both buttons call
        /// ToggleDocumentsMenuCollapse, and the next render picks the other branch.
        /// </summary>
        private void BuildCollapseBar(RenderTreeBuilder builder)
        {
            builder.OpenElement(304, "div");
            builder.AddAttribute(305, "class", "collapsebar");
            if (ViewModel != null)
            {
                if (ViewModel?.IsDocumentsMenuExpanded ?? false)
                {
                    builder.OpenElement(306, "button");
                    builder.AddAttribute(307, "class", "iconbutton iconblue");
                    builder.AddAttribute(308, "style", "margin:2px; padding: 0px; width:20px;");
                    builder.AddAttribute(309, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ToggleDocumentsMenuCollapse(); }));
                    builder.AddAttribute(310, "title", L["Button_Documents_Collapse_ToolTip"].Value);
                    builder.AddMarkupContent(311, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowexpandleft\"></use></svg>");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(312, "span");
                    builder.AddAttribute(313, "class", "rotateleft");
                    builder.AddAttribute(314, "style", "margin: 2px; margin-top: 38vh; padding: 0px; width:20px;");
                    builder.AddContent(315, L["Documents_PartA"].Value);
                    builder.AddContent(316, "  -  ");
                    builder.AddContent(317, ViewModel.DocumentIndexViewer);
                    builder.AddContent(318, "  ");
                    builder.AddContent(319, L["Documents_PartB"].Value);
                    builder.AddContent(320, "  ");
                    builder.AddContent(321, ViewModel.DocumentCount);
                    builder.CloseElement();

                    builder.AddMarkupContent(322, " ");

                    builder.OpenElement(323, "button");
                    builder.AddAttribute(324, "class", "iconbutton iconblue");
                    builder.AddAttribute(325, "style", "margin: 2px; padding: 0px; width:20px;");
                    builder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ToggleDocumentsMenuCollapse(); }));
                    builder.AddAttribute(327, "title", L["Button_Documents_Expand_ToolTip"].Value);
                    builder.AddMarkupContent(328, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowexpandright\"></use></svg>");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the use element for a document's sprite icon. Email origins (EmailBatch or
        /// EmailFile) always get the mail icon whatever the file name; any other document is
        /// classed by its lowercased extension, and a missing or unknown extension falls back to
        /// the generic document icon. The name ends in "green" when IsExternalProcessValid is true
        /// and "red" otherwise.
        /// </summary>
        private static string GetDocumentIconMarkup(TreeDocumentViewModelZ context)
        {
            bool ProcessIsValid = context.Document.IsExternalProcessValid;
            string icon;

            if (context.Document.OriginType == CECommon.OriginTypes.EmailBatch || context.Document.OriginType == CECommon.OriginTypes.EmailFile)
            {
                icon = "circlemail";
            }
            else
            {
                // OriginalFileName must be non-null here, since the extension is lowercased
                // without a check. For example "Scan.JPG" gives ".jpg", which maps to circleimage;
                // "data.tar.gz" gives ".gz" and falls to circledocument.
                switch (Path.GetExtension(context.Document.OriginalFileName).ToLower())
                {
                    case ".png":
                    case ".tif":
                    case ".gif":
                    case ".jpg":
                    case ".bmp":
                    case ".tiff":
                    case ".jpeg":
                        icon = "circleimage";
                        break;
                    case ".pdf":
                        icon = "circlepdf";
                        break;
                    case ".doc":
                    case ".txt":
                    case ".rtf":
                    case ".docx":
                        icon = "circleword";
                        break;
                    case ".ppt":
                    case ".pptx":
                        icon = "circleppt";
                        break;
                    case ".csv":
                    case ".xls":
                    case ".xlsx":
                        icon = "circleexcel";
                        break;
                    default:
                        icon = "circledocument";
                        break;
                }
            }

            // Example: a valid "report.pdf" produces a reference to #icon-circlepdfgreen, and an
            // invalid email document produces #icon-circlemailred.
            return "<use xlink:href=\"#icon-" + icon + (ProcessIsValid ? "green" : "red") + "\"></use>";
        }
    }
}
