/*
 * Renders a Blazor documents side panel by hand with RenderTreeBuilder, drawing everything from
 * the inherited ViewModel. BuildRenderTree emits a style block, picks the expanded or collapsed
 * layout from IsDocumentsMenuExpanded, and then adds a collapse bar holding the toggle. The
 * expanded layout holds a header, the text or tag search, a result navigator, a bulk selection
 * bar, a document index navigator, a paged list and its page buttons. The collapsed layout keeps
 * only previous/next buttons and a small list. Each list item is built by a per-item template, and
 * its action buttons depend on the item's concrete type. Clicks only call model methods or set
 * model properties; the component re-renders through EventCallback, and helpers open regions so
 * their sequence numbers can start at zero.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using CECommon;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using CyteNix.Data.DocReview.StructureViewModels;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation.StructureViewModels;
using CyteNix.Data.ZoneSelection;
using CyteNix.Data.ZoneSelection.StructureViewModels;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Components
{
    /// <summary>
    /// Blazor applies this attribute only when the component is rendered as a page through an
    /// authorizing router; when nested as a child component it is not checked.
    /// </summary>
    [Authorize]
    public class DocumentsContainer : DocumentsContainerModel
    {
        /// <summary>
        /// Raw CSS emitted as markup at the top of every render. It styles the docdivwidth rows,
        /// the relatively positioned docheader with its absolutely placed iconcontrast badge, the
        /// docselection bar and the docview list height. The .k-listview-pager rule hides the
        /// Telerik list views' own pagers, so the page buttons built below are the only paging
        /// controls. Renaming a class in the builder methods needs the matching selector here
        /// changed too.
        /// </summary>
        private const string DocumentsStyle = "<style>\r\n    .docdivwidth {\r\n        width: 100%;\r\n        display: flex;\r\n        margin: 0px;\r\n        padding: 16px;\r\n    }\r\n\r\n    .bgorange {\r\n        background-color: var(--color-orangesearchresult);\r\n    }\r\n\r\n    .docbtndelete {\r\n        margin-top: auto;\r\n        padding-left: 3px;\r\n        padding-right: 3px;\r\n        margin-right: -4px;\r\n    }\r\n\r\n    .docbtnrename {\r\n        margin-top: auto;\r\n        padding-left: 4px;\r\n        padding-right: 4px;        \r\n    }\r\n\r\n    .docbtnnote {\r\n        margin-top: auto;\r\n        padding-left: 4px;\r\n        padding-right: 4px;        \r\n        margin-left: auto;\r\n        margin-right: -4px;\r\n        color: #FFF;\r\n    }    \r\n\r\n    .btnorange {\r\n        color: var(--color-orangedark);\r\n    }   \r\n\r\n    .k-listview-pager\r\n    {\r\n        display: none;\r\n        height: 0px;\r\n    }\r\n\r\n    .spanindex \r\n    {\r\n        margin: 8px;\r\n    }\r\n\r\n    .docheader {\r\n        position: relative;\r\n    }\r\n\r\n        .docheader .iconcontrast {\r\n            position: absolute;\r\n            left: 8px;\r\n            top: 22px;\r\n        }\r\n\r\n        .docview .k-listview-content {            \r\n            height: 100px;\r\n            overflow-y: auto;\r\n            overflow-x: clip;\r\n        }\r\n\r\n    /*    ::-webkit-scrollbar {\r\n    height: 12px;\r\n    width: 12px;\r\n    border: 1px solid red;\r\n    z-index: 10000;\r\n    background: #EBECF0;\r\n}*/\r\n::-webkit-scrollbar {\r\n}\r\n\r\n::-webkit-scrollbar-thumb {\r\n    background: #FFF;\r\n    -webkit-border-radius: 1ex;    \r\n    -webkit-box-shadow: 0px 1px 2px rgba(0, 0, 0, 1);\r\n}\r\n\r\n/*::-webkit-scrollbar-corner {\r\n    background: #000;\r\n}*/\r\n\r\n    /*We don't use the treeview selected item so don't highlight it*/\r\n    /*.k-treeview .k-in.k-state-selected {\r\n        background: transparent;\r\n    }*/\r\n    /*#listviewsmall .k-listview-pager {\r\n        display: none;\r\n    }*/\r\n\r\n\r\n    .doccaptionbulk {\r\n        font-size: 10px;\r\n        margin-right: 2px;\r\n        font-weight: 100;\r\n        margin-left: auto;\r\n        margin-right: 2px;\r\n    }\r\n\r\n    /* START OLD SELECTION CSS */\r\n\r\n    .select-deselect {\r\n        color: #bbb;\r\n        display: none;\r\n        font-size: 14px;\r\n        padding: 10px;\r\n        text-align: center;\r\n        width: 100%;\r\n    }\r\n\r\n        .select-deselect .action {\r\n            cursor: pointer;\r\n            display: inline-block;\r\n            margin: 0 .25em;\r\n            text-decoration: underline;\r\n            transition: .1s;\r\n        }\r\n\r\n            .select-deselect .action:hover {\r\n                color: var(--color-bluehover);\r\n                text-decoration: none;\r\n            }\r\n\r\n    /* END OLD SELECTION CSS */\r\n\r\n    .docselection {\r\n        align-items: center;\r\n        color: #aaa;\r\n        display: flex;\r\n        font-size: 13px;\r\n        min-height: 44px;\r\n        padding: 10px;\r\n        width: 100%;\r\n    }\r\n\r\n        .docselection .all {\r\n            cursor: pointer;\r\n        }\r\n\r\n            .docselection .all .link {\r\n                text-decoration: underline;\r\n                transition: .1s;\r\n            }\r\n\r\n            .docselection .all:hover .link {\r\n                color: var(--color-bluehover);\r\n                text-decoration: none;\r\n            }\r\n\r\n        .docselection .count {\r\n            font-size: 10px;\r\n            letter-spacing: 1px;\r\n            margin-left: auto;\r\n            text-transform: uppercase;\r\n        }\r\n\r\n    .custom-text {\r\n        display: inline-block;\r\n        margin-left: auto;\r\n    }\r\n\r\n    .rectangle {\r\n        background-color: var(--color-redlight);\r\n        padding: 5px;\r\n        border-radius: 5px;\r\n        display: inline-flex;\r\n        align-items: center;\r\n    }\r\n\r\n    .text {\r\n        color: var(--color-reddark);\r\n    }\r\n\r\n    .rotate-45 {\r\n        transform: rotate(-45deg);\r\n        color: #BAC0C7;\r\n    }\r\n</style>\r\n\r\n";

        /// <summary>
        /// Source of every visible label and tooltip, looked up by key and read through .Value.
        /// With IStringLocalizer a missing key yields the key name itself, so a typo shows the raw
        /// key in the UI instead of failing.
        /// </summary>
        [Inject] IStringLocalizer<ZoneSelectionBatch> L { get; set; } = default!;

        /// <summary>
        /// Sequence numbers here are constant literals so Blazor's diff can match frames between
        /// renders, and none may be reused within this method. The panel contents go inside region
        /// 4, so the expanded and collapsed builders can number their own frames from 0.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The style block takes sequence 0 outside any element, so it always precedes the
            // panel div.
            builder.AddMarkupContent(0, DocumentsStyle);
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "id", "documentsView");
            // A null ViewModel falls back to true through ??, which gives an empty class. The
            // panel is marked "collapsed" only when a model exists and reports the menu as
            // collapsed.
            builder.AddAttribute(3, "class", ViewModel?.IsDocumentsMenuExpanded ?? true ? "" : "collapsed");
            // Without a view model the panel div stays empty. Both layout builders read ViewModel
            // members without null checks, so this guard must stay in front of them.
            if (ViewModel != null)
            {
                // Both layouts share this region's sequence space starting at 0. Switching layout
                // therefore makes the diff meet different frames at the same numbers, and it
                // replaces them.
                builder.OpenRegion(4);
                if (ViewModel.IsDocumentsMenuExpanded)
                {
                    BuildExpandedDocuments(builder);
                }
                else
                {
                    BuildCollapsedDocuments(builder);
                }
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.AddMarkupContent(5, "\r\n\r\n            ");
            // The collapse bar sits beside the panel and is emitted even without a view model,
            // though it then holds no controls.
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "collapsebar");
            if (ViewModel != null)
            {
                if (ViewModel.IsDocumentsMenuExpanded)
                {
                    // When expanded the bar holds only the collapse button; when collapsed it
                    // shows the rotated position label before the expand button.
                    builder.OpenElement(8, "button");
                    builder.AddAttribute(9, "class", "iconbutton iconblue");
                    builder.AddAttribute(10, "style", "margin:2px; padding: 0px; width:20px;");
                    // The callback is created with this as receiver, so the component re-renders
                    // after the toggle and BuildRenderTree picks the other layout. Every handler
                    // in this class follows the same pattern.
                    builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ToggleDocumentsMenuCollapse(); }));
                    builder.AddAttribute(12, "title", L["Button_Documents_Collapse_ToolTip"].Value);
                    builder.AddMarkupContent(13, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowexpandleft\"></use></svg>");
                    builder.CloseElement();
                }
                else
                {
                    // The label is assembled from two localized fragments around the position.
                    // With fragments "Document" and "of", index 3 and count 12, it reads "Document
                    // - 3 of 12".
                    builder.OpenElement(14, "span");
                    builder.AddAttribute(15, "class", "rotateleft");
                    builder.AddAttribute(16, "style", "margin: 2px; margin-top: 38vh; padding: 0px; width:20px;");
                    builder.AddContent(17, L["Documents_PartA"].Value);
                    builder.AddContent(18, "  -  ");
                    builder.AddContent(19, ViewModel.DocumentIndexViewer);
                    builder.AddContent(20, "  ");
                    builder.AddContent(21, L["Documents_PartB"].Value);
                    builder.AddContent(22, "  ");
                    builder.AddContent(23, ViewModel.DocumentCount);
                    builder.CloseElement();
                    builder.AddMarkupContent(24, "\r\n                        ");
                    builder.OpenElement(25, "button");
                    builder.AddAttribute(26, "class", "iconbutton iconblue");
                    builder.AddAttribute(27, "style", "margin: 2px; padding: 0px; width:20px;");
                    builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ToggleDocumentsMenuCollapse(); }));
                    builder.AddAttribute(29, "title", L["Button_Documents_Expand_ToolTip"].Value);
                    builder.AddMarkupContent(30, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowexpandright\"></use></svg>");
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the full panel from top to bottom. Sequence numbers 0–155 share one space because
        /// this method runs inside region 4. A new element needs a number not used anywhere else in
        /// this method.
        /// </summary>
        private void BuildExpandedDocuments(RenderTreeBuilder builder)
        {
            // The header row shows the localized title, the invalid document count and, depending
            // on the model type, either the batch overview icon or the bulk controls.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "colheader-doc");
            builder.AddAttribute(2, "style", "width: 100%; min-height: 26px;");
            builder.AddContent(3, L["Documents_Title"].Value);
            builder.AddMarkupContent(4, "\r\n\r\n                ");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "invalidDocuments");
            builder.AddContent(7, ViewModel.DocumentInvalidCount);
            builder.CloseElement();
            // A zone selection batch model gets an icon that opens its batch overview dialog. Any
            // other model shows the bulk count and clear button only when bulk selection is both
            // allowed and non-empty. The branches are exclusive, so a batch model never shows the
            // header bulk count, even with a selection.
            if (ViewModel is ZoneSelectionBatchViewModel zoneSelectionBatch)
            {
                builder.OpenElement(8, "span");
                builder.AddAttribute(9, "class", "documentOverview");
                builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { zoneSelectionBatch.ShowBatchOverviewDialog(); }));
                builder.AddAttribute(11, "title", "Toon overzicht");
                builder.AddMarkupContent(12, "<svg class=\"icon\"><use xlink:href=\"#icon-openinnew\"></use></svg>");
                builder.CloseElement();
            }
            else if (ViewModel.AllowBulkSelection && ViewModel.HasBulkSelection)
            {
                builder.OpenElement(13, "span");
                builder.AddAttribute(14, "class", "label doccaptionbulk");
                builder.AddContent(15, ViewModel.BulkSelectedCount);
                builder.CloseElement();
                builder.AddMarkupContent(16, "\r\n                        ");
                // The helper opens its own region at 17, so its internal numbers 0–4 do not
                // collide with this method's.
                AddClearBulkButton(builder, 17);
            }
            builder.CloseElement();
            builder.AddMarkupContent(18, "<div class=\"hl\"></div>");

            // The search row holds the search button, the active search box, an optional clear
            // button and the mode switch, laid out by the docdivwidth flex rule.
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "docdivwidth");
            builder.AddAttribute(21, "style", "align-content: stretch;");
            // Both search modes share one layout but bind different properties: DocumentSearchTags
            // in tag mode and DocumentSearchText in text mode. The switch button after this if
            // flips between them through SwitchSearchDocument.
            if (ViewModel.IsTagSearch)
            {
                AddSearchButton(builder, 22, "icon-searchtag");
                builder.OpenElement(23, "div");
                builder.AddAttribute(24, "style", "flex-grow: 1;");
                // Keydown is handled on the wrapping div because key events from the input inside
                // bubble up to it. SearchKeyDown receives every key and decides what to do with
                // it.
                builder.AddAttribute(25, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { SearchKeyDown(e); }));
                builder.OpenComponent<TelerikMultiSelect<string, string>>(26);
                builder.AddComponentParameter(27, "Class", "searchbox");
                builder.AddComponentParameter(28, "Width", "80%");
                // AllDocumentTags supplies the pick list, and ValueChanged assigns the chosen list
                // to the model.
                builder.AddComponentParameter(29, "Data", ViewModel.AllDocumentTags);
                builder.AddComponentParameter(30, "Placeholder", L["Search_TagPlaceholder"].Value);
                builder.AddComponentParameter(31, "Value", ViewModel.DocumentSearchTags);
                builder.AddComponentParameter(32, "ValueChanged", EventCallback.Factory.Create<List<string>>(this, (List<string> value) => { ViewModel.DocumentSearchTags = value; }));
                // ValueExpression names the bound property for Blazor's edit-context handling,
                // which inputs bound through Value and ValueChanged expect. It must point at the
                // same property as Value.
                builder.AddComponentParameter(33, "ValueExpression", (Expression<Func<List<string>>>)(() => ViewModel.DocumentSearchTags));
                // Each tag in the dropdown is rendered as plain text.
                builder.AddComponentParameter(34, "ItemTemplate", (RenderFragment<string>)(tag => tagBuilder => tagBuilder.AddContent(0, tag)));
                builder.CloseComponent();
                builder.CloseElement();
            }
            else
            {
                AddSearchButton(builder, 35, "icon-search");
                builder.AddMarkupContent(36, "\r\n                    ");
                builder.OpenElement(37, "div");
                builder.AddAttribute(38, "style", "flex-grow: 1;");
                builder.AddAttribute(39, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => { SearchKeyDown(e); }));
                builder.OpenComponent<TelerikTextBox>(40);
                builder.AddComponentParameter(41, "Placeholder", L["Search_TextPlaceholder"].Value);
                builder.AddComponentParameter(42, "Class", "searchbox");
                builder.AddComponentParameter(43, "Value", ViewModel.DocumentSearchText);
                builder.AddComponentParameter(44, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { ViewModel.DocumentSearchText = value; }));
                builder.AddComponentParameter(45, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.DocumentSearchText));
                builder.CloseComponent();
                builder.CloseElement();
                // The clear button appears only once the search text holds a non-whitespace
                // character, so text made only of spaces shows no clear button.
                if (!string.IsNullOrWhiteSpace(ViewModel.DocumentSearchText))
                {
                    builder.OpenElement(46, "button");
                    builder.AddAttribute(47, "class", "iconbutton icongrey");
                    builder.AddAttribute(48, "title", L["Button_Search_Clear_ToolTip"].Value);
                    builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ClearSearchDocument(); }));
                    builder.AddMarkupContent(50, "<svg class=\"icon\"><use xlink:href=\"#icon-clear\"></use></svg>");
                    builder.CloseElement();
                }
            }
            // The switch button is rendered in both search modes, after whichever box is shown.
            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "iconbutton icongrey");
            builder.AddAttribute(53, "title", L["Button_Search_Switch_ToolTip"].Value);
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SwitchSearchDocument(); }));
            builder.AddMarkupContent(55, "<svg class=\"icon\"><use xlink:href=\"#icon-searchwithtags\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // The result navigator appears only while the model reports visible search results. It
            // shows the current hit against DocumentSearchCount, e.g. "2 / 7", and its buttons
            // step backwards and forwards through the hits.
            if (ViewModel.DocumentSearchVisibility)
            {
                builder.OpenElement(56, "div");
                builder.AddAttribute(57, "class", "docdivwidth");
                builder.AddAttribute(58, "style", "justify-content:space-between; align-items:center; padding: 0px 16px 0px 16px; background-color: var(--color-orangesearchresult); margin: 2px;");
                builder.OpenElement(59, "button");
                builder.AddAttribute(60, "class", "iconbutton iconorange");
                builder.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocumentSearch(); }));
                builder.AddAttribute(62, "title", L["Button_Result_Previous_ToolTip"].Value);
                builder.AddMarkupContent(63, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowleft\"></use></svg><span style=\"color: var(--color-strong);font-size: 14px; margin-left: 8px;\"></span>");
                builder.CloseElement();
                builder.AddMarkupContent(64, "\r\n\r\n                    ");
                builder.OpenElement(65, "span");
                builder.AddContent(66, ViewModel.DocumentSearchIndexViewer);
                builder.AddContent(67, " / ");
                builder.AddContent(68, ViewModel.DocumentSearchCount);
                builder.CloseElement();
                builder.AddMarkupContent(69, "\r\n\r\n                    ");
                builder.OpenElement(70, "button");
                builder.AddAttribute(71, "class", "iconbutton iconorange");
                builder.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocumentSearch(); }));
                builder.AddAttribute(73, "title", L["Button_Result_Next_ToolTip"].Value);
                builder.AddMarkupContent(74, "<span style=\"color: var(--color-strong); font-size: 14px; margin-right: 8px;\"></span>");
                builder.AddMarkupContent(75, "<svg class=\"icon\" style=\"width: 18px;\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
                builder.CloseElement();
                builder.CloseElement();
            }

            // The bulk bar appears whenever bulk selection is allowed, even with nothing selected.
            // The count and clear button inside it appear only once a selection exists.
            if (ViewModel.AllowBulkSelection)
            {
                builder.AddMarkupContent(76, "<div class=\"hl\"></div>");
                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "docselection");
                builder.OpenElement(79, "span");
                builder.AddAttribute(80, "class", "all");
                // Clicking anywhere on the label, not only the underlined link, calls
                // ToggleAllDocumentsForBulk(true). The text reads as search-result or
                // all-documents depending on DocumentSearchVisibility.
                builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ToggleAllDocumentsForBulk(true); }));
                if (ViewModel.DocumentSearchVisibility)
                {
                    builder.AddContent(82, L["Bulk_SearchResult"].Value);
                }
                else
                {
                    builder.AddContent(83, L["Bulk_AllDocuments"].Value);
                }
                // The leading spaces collapse in HTML; the trailing U+00A0 is a non-breaking space
                // that keeps a visible gap before the link.
                builder.AddContent(84, "                        \u00A0");
                builder.OpenElement(85, "span");
                builder.AddAttribute(86, "class", "link");
                builder.AddContent(87, L["Bulk_Select"].Value);
                builder.CloseElement();
                builder.CloseElement();
                if (ViewModel.HasBulkSelection)
                {
                    builder.OpenElement(88, "span");
                    builder.AddAttribute(89, "class", "count");
                    builder.AddContent(90, ViewModel.BulkSelectedCount);
                    builder.CloseElement();
                    builder.AddMarkupContent(91, "\r\n                        ");
                    AddClearBulkButton(builder, 92);
                }
                builder.CloseElement();
            }

            // The document navigator holds a previous button, an editable index box, "/" with the
            // total count, and a next button.
            builder.AddMarkupContent(93, "<div class=\"hl\"></div>");
            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "docdivwidth");
            builder.AddAttribute(96, "style", "justify-content:space-between; padding-left: 8px;");
            builder.OpenElement(97, "button");
            builder.AddAttribute(98, "class", "iconbutton iconblue spanindex");
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocument(); }));
            builder.AddAttribute(100, "title", L["Button_Document_Previous_ToolTip"].Value);
            builder.AddMarkupContent(101, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg>");
            builder.OpenElement(102, "span");
            builder.AddAttribute(103, "style", "color: var(--color-strong);font-size: 14px; margin-left: 8px;");
            builder.AddContent(104, L["Document_Previous"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(105, "\r\n\r\n                ");
            builder.OpenElement(106, "div");
            builder.AddAttribute(107, "style", "display: inline-flex");
            builder.OpenComponent<TelerikTextBox>(108);
            builder.AddComponentParameter(109, "Class", "indexbox");
            // The box is not two-way bound. It displays DocumentIndexViewer as text, and only
            // OnChange hands the entered value, typed as object, to SetDocumentIndexViewer. Typing
            // alone does not move the current document until the textbox raises OnChange.
            builder.AddComponentParameter(110, "Value", ViewModel.DocumentIndexViewer.ToString());
            builder.AddComponentParameter(111, "OnChange", EventCallback.Factory.Create<object>(this, ViewModel.SetDocumentIndexViewer));
            builder.CloseComponent();
            builder.AddMarkupContent(112, "<div class=\"spanindex\">/</div>");
            builder.OpenElement(113, "div");
            builder.AddAttribute(114, "class", "spanindex");
            builder.AddAttribute(115, "style", "width: 60px;");
            builder.AddContent(116, ViewModel.DocumentCount);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(117, "\r\n\r\n                    ");
            builder.OpenElement(118, "button");
            builder.AddAttribute(119, "class", "iconbutton iconblue");
            // The negative left margin pulls the next button towards the index block.
            builder.AddAttribute(120, "style", "margin-left: -24px");
            builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocument(); }));
            builder.AddAttribute(122, "title", L["Button_Document_Next_ToolTip"].Value);
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "style", "color: var(--color-strong); font-size: 14px; margin-right: 8px;");
            builder.AddContent(125, L["Document_Next"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(126, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            // The expanded list uses a fixed page size of 15 and binds Page to
            // DocumentsPagerIndex. Its own pager is hidden by the style block, so page changes
            // come from the buttons below. PageChanged keeps the model in step if the list changes
            // page itself.
            builder.OpenComponent<TelerikListView<TreeDocumentViewModel>>(127);
            builder.AddComponentParameter(128, "Data", ViewModel.Documents);
            builder.AddComponentParameter(129, "Class", "docview");
            builder.AddComponentParameter(130, "Width", "100%");
            builder.AddComponentParameter(131, "Height", "100%");
            builder.AddComponentParameter(132, "Pageable", true);
            builder.AddComponentParameter(133, "PageSize", 15);
            builder.AddComponentParameter(134, "Page", ViewModel.DocumentsPagerIndex);
            builder.AddComponentParameter(135, "PageChanged", EventCallback.Factory.Create<int>(this, (int value) => { ViewModel.DocumentsPagerIndex = value; }));
            // Each item is rendered through its own builder, so BuildDocumentItem numbers its
            // frames from 0.
            builder.AddComponentParameter(136, "Template", (RenderFragment<TreeDocumentViewModel>)(context => itemBuilder => BuildDocumentItem(itemBuilder, context)));
            builder.CloseComponent();

            // This custom pager replaces the hidden one. The buttons ask the model for the
            // previous or next page, and the span shows DocumentsPagerIndex / DocumentsPagerCount,
            // e.g. "2 / 4".
            builder.OpenElement(137, "div");
            builder.AddAttribute(138, "class", "docdivwidth");
            builder.AddAttribute(139, "style", "justify-content:space-between; align-items:center;");
            builder.OpenElement(140, "button");
            builder.AddAttribute(141, "class", "iconbutton iconblue");
            builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocumentsPage(); }));
            builder.AddAttribute(143, "title", L["Button_Documents_Previous_Page_ToolTip"].Value);
            builder.AddMarkupContent(144, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(145, "                \r\n\r\n                ");
            builder.OpenElement(146, "span");
            builder.AddContent(147, ViewModel.DocumentsPagerIndex);
            builder.AddContent(148, " / ");
            builder.AddContent(149, ViewModel.DocumentsPagerCount);
            builder.CloseElement();
            builder.AddMarkupContent(150, "\r\n                \r\n                ");
            builder.OpenElement(151, "button");
            builder.AddAttribute(152, "class", "iconbutton iconblue");
            builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocumentsPage(); }));
            builder.AddAttribute(154, "title", L["Button_Documents_Next_Page_ToolTip"].Value);
            builder.AddMarkupContent(155, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Builds the narrow layout: previous and next document buttons plus a small list whose
        /// page size comes from DocumentsPerPage instead of the fixed 15. Both list views bind
        /// DocumentsPagerIndex, so the page number is shared between layouts even though their page
        /// sizes may differ.
        /// </summary>
        private void BuildCollapsedDocuments(RenderTreeBuilder builder)
        {
            // These buttons make the same SelectPrevDocument and SelectNextDocument calls as the
            // expanded navigator, without the index box.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "style", "width: 85px; display: flex; justify-content:space-between; margin: 16px; align-items:center;");
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "iconbutton iconblue");
            builder.AddAttribute(4, "title", L["Button_Document_Previous_ToolTip"].Value);
            builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectPrevDocument(); }));
            builder.AddAttribute(6, "style", "margin-left: 8px");
            builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleleft\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(8, "\r\n\r\n                ");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "iconbutton iconblue");
            builder.AddAttribute(11, "title", L["Button_Document_Next_ToolTip"].Value);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SelectNextDocument(); }));
            builder.AddMarkupContent(13, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowcircleright\"></use></svg>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "id", "listviewsmall");
            builder.AddAttribute(16, "style", "height:100%");
            builder.OpenComponent<TelerikListView<TreeDocumentViewModel>>(17);
            builder.AddComponentParameter(18, "Data", ViewModel.Documents);
            builder.AddComponentParameter(19, "Width", "100%");
            builder.AddComponentParameter(20, "Height", "95px");
            builder.AddComponentParameter(21, "Pageable", true);
            builder.AddComponentParameter(22, "PageSize", ViewModel.DocumentsPerPage);
            builder.AddComponentParameter(23, "Page", ViewModel.DocumentsPagerIndex);
            builder.AddComponentParameter(24, "PageChanged", EventCallback.Factory.Create<int>(this, (int value) => { ViewModel.DocumentsPagerIndex = value; }));
            builder.AddComponentParameter(25, "Template", (RenderFragment<TreeDocumentViewModel>)(context => itemBuilder => BuildSmallDocumentItem(itemBuilder, context)));
            builder.CloseComponent();
            builder.CloseElement();
        }

        /// <summary>
        /// Renders one document row. Clicking anywhere in the row makes it CurrentDocumentViewer,
        /// and SelectedClass adds whatever class the item reports alongside docheader. The action
        /// buttons sit in region 34 because AddDocumentActions uses its own numbers 0–13.
        /// </summary>
        private void BuildDocumentItem(RenderTreeBuilder builder, TreeDocumentViewModel context)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", context.SelectedClass + " docheader");
            builder.AddAttribute(2, "style", " width:100%; padding-right: 0px;");
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.CurrentDocumentViewer = context; }));
            // Search hits get an orange vertical bar at the row's left edge.
            if (context.IsSearchMatchVisibility)
            {
                builder.AddMarkupContent(4, "<div class=\"vlorange\"></div>");
            }
            // The contrast badge is placed by the .docheader .iconcontrast rule, which relies on
            // docheader being position: relative.
            if (ViewModel.IsEnableHighContrast)
            {
                AddHighContrastIcon(builder, 5, context);
            }
            builder.OpenElement(6, "svg");
            builder.AddAttribute(7, "style", "min-width: 56px; min-height: 56px;margin-left: 10px;");
            builder.AddAttribute(8, "class", "icon");
            // GetDocumentIcon builds the symbol id from the file type and its validity.
            builder.AddMarkupContent(9, "<use xlink:href=\"#" + GetDocumentIcon(context) + "\"></use>");
            builder.CloseElement();
            // The checkbox is pinned to the row's bottom-left by absolute positioning, and its
            // checked state comes from the item. On change it passes the raw
            // ChangeEventArgs.Value, which Blazor sets to a bool for checkboxes, to
            // SetBulkOperation.
            if (ViewModel.AllowBulkSelection)
            {
                builder.OpenElement(10, "input");
                builder.AddAttribute(11, "style", "position: absolute; bottom: 12px; left: 12px;");
                builder.AddAttribute(12, "type", "checkbox");
                builder.AddAttribute(13, "checked", context.IsSelectedForBulkOperation);
                builder.AddAttribute(14, "class", "k-checkbox");
                builder.AddAttribute(15, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs eventArgs) => { context.SetBulkOperation(eventArgs.Value); }));
                builder.CloseElement();
            }
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "style", "display: flex; align-items: flex-start;");
            builder.OpenElement(18, "div");
            // Child documents get a rotated chevron and an 8px caption margin. Top-level documents
            // get an empty div and a 26px margin instead.
            if (context.IsChild)
            {
                builder.AddMarkupContent(19, "<svg style=\"margin-left: 18px;\" class=\"icon rotate-45\"><use xlink:href=\"#icon-chevronleft\"></use></svg>");
            }
            builder.CloseElement();
            builder.AddMarkupContent(20, "\r\n\r\n                            ");
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "style", "margin-left: " + (context.IsChild ? "8px" : "26px") + ";");
            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "doccaption1");
            builder.AddContent(25, context.DocumentCaption1);
            builder.CloseElement();
            builder.AddMarkupContent(26, "\r\n                            ");
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "doccaption2");
            builder.AddContent(29, context.DocumentCaption2);
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n                            ");
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "doccaption3");
            builder.AddContent(33, context.DocumentCaption3);
            // The region keeps AddDocumentActions' sequence numbers apart from this method's. The
            // buttons render inside the third caption div, after its text.
            builder.OpenRegion(34);
            AddDocumentActions(builder, context);
            builder.CloseRegion();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// Type tests run in order: TreeDocumentViewModelZ, then TreeDocumentViewModelD, then
        /// TreeDocumentViewModelV. An item matching none of them gets no buttons. Each branch has
        /// its own sequence numbers (0–3, 4–7, 8–13), so buttons of different kinds never share a
        /// number.
        /// </summary>
        private void AddDocumentActions(RenderTreeBuilder builder, TreeDocumentViewModel context)
        {
            if (context is TreeDocumentViewModelZ zoneDocument)
            {
                // In this branch delete calls ToggleExcludeDocument(true). It shows for active or
                // already excluded documents, and an excluded one gets the orange style.
                if (context.IsActive || context.IsExcluded)
                {
                    AddDocumentButton(builder, 0, "iconbutton docbtndelete " + (context.IsExcluded ? "btnorange" : ""),
                        L["Button_Document_Delete_ToolTip"].Value, () => context.ToggleExcludeDocument(true),
                        "margin-left: auto; width: 28px; height: 28px;", "icon-delete");
                }
                if (context.IsActive)
                {
                    AddDocumentButton(builder, 1, "iconbutton docbtnrename",
                        L["Button_Document_Rename_ToolTip"].Value, () => zoneDocument.RenameDocument(),
                        "width: 28px; height: 28px;", "icon-editoutlined");
                }
                // The note button shows for active documents or any with a non-blank note, and
                // turns orange when a note exists. Its left margin is 5px when a delete button
                // precedes it and auto otherwise. For example, an inactive, non-excluded document
                // with a note has no delete button, so margin auto pushes the note button to the
                // right edge.
                if (context.IsActive || !string.IsNullOrWhiteSpace(context.Note))
                {
                    AddDocumentButton(builder, 2, "iconbutton docbtnnote " + (!string.IsNullOrWhiteSpace(context.Note) ? "btnorange" : ""),
                        L["Button_Document_Note_ToolTip"].Value, () => context.ShowDocumentNote(),
                        "width: 28px; height: 28px; margin-left: " + (context.IsActive || context.IsExcluded ? "5px" : "auto"), "icon-documentnote");
                }
                // The tags button follows the same rule using the tag count: shown when active or
                // when at least one tag exists, and orange when tags exist.
                if (context.IsActive || context.DocumentTags.Count > 0)
                {
                    AddDocumentButton(builder, 3, "iconbutton docbtnnote " + (context.DocumentTags.Count > 0 ? "btnorange" : ""),
                        L["Button_Document_Tags_ToolTip"].Value, () => zoneDocument.ShowDocumentTag(),
                        "width: 28px; height: 28px; margin-left:5px", "icon-documenttag");
                }
            }
            else if (context is TreeDocumentViewModelD)
            {
                // For this kind every button appears only for an active document, and delete calls
                // RemoveDocument.
                if (context.IsActive)
                {
                    AddDocumentButton(builder, 4, "iconbutton docbtndelete",
                        L["Button_Document_Delete_ToolTip"].Value, () => context.RemoveDocument(),
                        "margin-left: auto; width: 28px; height: 28px;", "icon-delete");
                    // IsActive is always true inside this branch, so the margin expression always
                    // yields "0".
                    AddDocumentButton(builder, 5, "iconbutton",
                        L["Button_Document_Duplicate_ToolTip"].Value, () => context.DuplicateDocument(),
                        "width: 32px; height: 28px; margin-left: " + (context.IsActive || context.IsExcluded ? "0" : "auto"), "icon-duplicate");
                    builder.AddMarkupContent(6, "\r\n                                            ");
                    // The merge button follows duplicate and is wrapped so its click does not
                    // reach the row.
                    AddMergeToPreviousButton(builder, 7, context);
                }
            }
            else if (context is TreeDocumentViewModelV validationDocument)
            {
                if (context.IsActive)
                {
                    AddDocumentButton(builder, 8, "iconbutton docbtndelete",
                        L["Button_Document_Delete_ToolTip"].Value, () => context.RemoveDocument(),
                        "margin-left: auto; width: 28px; height: 28px;", "icon-delete");
                    // IsActive is true inside this branch, so this margin expression yields "5px"
                    // and the duplicate button's yields "0".
                    AddDocumentButton(builder, 9, "iconbutton",
                        L["Button_Document_Properties_ToolTip"].Value, () => context.ShowDocumentProps(),
                        "width: 32px; height: 28px; margin-left: " + (context.IsActive || context.IsExcluded ? "5px" : "auto"), "icon-editoutlined");
                    builder.AddMarkupContent(10, "\r\n                                            ");
                    AddDocumentButton(builder, 11, "iconbutton",
                        L["Button_Document_Duplicate_ToolTip"].Value, () => validationDocument.DuplicateDocument(),
                        "width: 32px; height: 28px; margin-left: " + (context.IsActive || context.IsExcluded ? "0" : "auto"), "icon-duplicate");
                    builder.AddMarkupContent(12, "\r\n                                            ");
                    AddMergeToPreviousButton(builder, 13, context);
                }
            }
        }

        /// <summary>
        /// Wraps the merge button in a div that stops propagation and prevents default for click.
        /// Merging therefore does not also run the row's onclick and make the document current. The
        /// region isolates the inner numbers 0–3.
        /// </summary>
        private void AddMergeToPreviousButton(RenderTreeBuilder builder, int sequence, TreeDocumentViewModel context)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddEventStopPropagationAttribute(1, "onclick", true);
            builder.AddEventPreventDefaultAttribute(2, "onclick", true);
            AddDocumentButton(builder, 3, "iconbutton",
                L["Button_Document_MergeToPrevious_ToolTip"].Value, () => context.MergeToPrevious(),
                "width: 34px; height: 28px; margin-right: -16px; margin-left: " + (context.IsActive || context.IsExcluded ? "-3px" : "auto"), "icon-merge");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Shared button builder: class, tooltip, style and icon id are passed in. onClick is
        /// wrapped in an EventCallback with this as receiver, so the component re-renders after the
        /// action. The region lets every call reuse the fixed numbers 0–6.
        /// </summary>
        private void AddDocumentButton(RenderTreeBuilder builder, int sequence, string cssClass, string title, Action onClick, string style, string icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "id", "imgDocMore");
            builder.AddAttribute(2, "class", cssClass);
            builder.AddAttribute(3, "title", title);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
            builder.AddAttribute(5, "style", style);
            builder.AddMarkupContent(6, "<svg class=\"icon\"><use xlink:href=\"#" + icon + "\"></use></svg>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Builds the collapsed-layout item: only the type icon and the optional contrast badge in
        /// a fixed 85px block. Clicking it makes the document current, and it shows no captions,
        /// checkbox or action buttons.
        /// </summary>
        private void BuildSmallDocumentItem(RenderTreeBuilder builder, TreeDocumentViewModel context)
        {
            builder.OpenElement(0, "div");
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", context.SelectedClass + " docheader");
            builder.AddAttribute(3, "style", "width:85px;");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.CurrentDocumentViewer = context; }));
            if (ViewModel.IsEnableHighContrast)
            {
                AddHighContrastIcon(builder, 5, context);
            }
            builder.OpenElement(6, "svg");
            builder.AddAttribute(7, "style", "width: 56px; height: 56px; margin-left: 10px;");
            builder.AddAttribute(8, "class", "icon");
            builder.AddMarkupContent(9, "<use xlink:href=\"#" + GetDocumentIcon(context) + "\"></use>");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The search start button is shared by tag and text mode. Only the icon id differs, and
        /// both call SearchDocument.
        /// </summary>
        private void AddSearchButton(RenderTreeBuilder builder, int sequence, string icon)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "iconbutton icongrey");
            builder.AddAttribute(2, "title", L["Button_Search_Start_ToolTip"].Value);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.SearchDocument(); }));
            builder.AddMarkupContent(4, "<svg class=\"icon\"><use xlink:href=\"#" + icon + "\"></use></svg>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Clears the bulk selection through ClearBulk. It is used in the header at sequence 17 and
        /// in the bulk bar at 92.
        /// </summary>
        private void AddClearBulkButton(RenderTreeBuilder builder, int sequence)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "class", "iconbutton icongrey");
            builder.AddAttribute(2, "title", L["Button_BulkClearSelection_ToolTip"].Value);
            builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ViewModel.ClearBulk(); }));
            builder.AddMarkupContent(4, "<svg class=\"icon\"><use xlink:href=\"#icon-close\"></use></svg>");
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Static because it only reads the item. Valid and invalid use different sequence numbers,
        /// 2 and 3, so a change in validity makes the diff replace the use element rather than
        /// patch it.
        /// </summary>
        private static void AddHighContrastIcon(RenderTreeBuilder builder, int sequence, TreeDocumentViewModel context)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "svg");
            builder.AddAttribute(1, "class", "icon iconcontrast");
            if (context.Document.IsExternalProcessValid)
            {
                builder.AddMarkupContent(2, "<use xlink:href=\"#icon-circlevalid\"></use>");
            }
            else
            {
                builder.AddMarkupContent(3, "<use xlink:href=\"#icon-circleinvalid\"></use>");
            }
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// Returns an SVG symbol id made of a type prefix plus "green" when IsExternalProcessValid
        /// is true, else "red". An email origin is checked before the file extension and takes
        /// precedence over it.
        /// </summary>
        private static string GetDocumentIcon(TreeDocumentViewModel context)
        {
            string state = context.Document.IsExternalProcessValid ? "green" : "red";
            // Email and EmailMessage origins use the mail icon whatever the file name, so a valid
            // message gives "icon-circlemailgreen".
            if (context.Document.OriginType == OriginTypes.Email || context.Document.OriginType == OriginTypes.EmailMessage)
            {
                return "icon-circlemail" + state;
            }
            // The extension keeps its dot and is lower-cased, so an invalid "Scan.PDF" gives
            // ".pdf" and "icon-circlepdfred". A name without an extension yields an empty string
            // and falls to the default document icon, as does any unlisted type such as ".zip".
            switch (Path.GetExtension(context.Document.OriginalFileName).ToLower())
            {
                case ".png":
                case ".tif":
                case ".gif":
                case ".jpg":
                case ".bmp":
                case ".tiff":
                case ".jpeg":
                    return "icon-circleimage" + state;
                case ".pdf":
                    return "icon-circlepdf" + state;
                case ".doc":
                case ".txt":
                case ".rtf":
                case ".docx":
                    return "icon-circleword" + state;
                case ".ppt":
                case ".pptx":
                    return "icon-circleppt" + state;
                case ".csv":
                case ".xls":
                case ".xlsx":
                    return "icon-circleexcel" + state;
                default:
                    return "icon-circledocument" + state;
            }
        }
    }
}
