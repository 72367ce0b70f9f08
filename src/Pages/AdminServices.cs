/*
 * Renders the admin page at /adminservices, which lists service configurations in a Telerik list
 * view. Each card switches between two templates: a read-only one with runtime state and
 * start/stop/restart/abort buttons, and an edit one with Cancel and Save. BuildRenderTree first
 * draws the page chrome: an SVG icon sprite, a stylesheet link, a submenu and a title. It then
 * hands this.Services, UpdateHandler and both item templates to the TypeInference helpers. Those
 * helpers open the generic Telerik components, taking type arguments from the bound values. Every
 * input binds two-way to a property of the ServiceViewModel item. Saving goes through the list
 * view's OnUpdate to UpdateHandler, and action buttons call ConfirmServiceAction with the item and
 * a ServiceAction.
 */
namespace CyteNix.Pages {
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Telerik.Blazor.Components;
    /// <summary>
    /// Both attributes apply together. A caller must be authenticated and must also satisfy the
    /// "AppAdmin" authorization policy before the /adminservices route renders. Dropping the policy
    /// attribute would leave any signed-in user able to open the page.
    /// </summary>
    [global::Microsoft.AspNetCore.Authorization.Authorize]
    [global::Microsoft.AspNetCore.Authorization.Authorize(Policy="AppAdmin")]
    [global::Microsoft.AspNetCore.Components.RouteAttribute(@"/adminservices")]
    public class AdminServices : AdminServicesModel
    {
        #pragma warning disable 1998
        /// <summary>
        /// Blazor calls this on every render of the page. Each Open, Add and Close call carries a
        /// constant sequence number tied to its position in the method, and the renderer diffs
        /// trees by those numbers. Keep each number fixed to its spot and increasing down the
        /// method. Nested builders (__builder2, __builder3) are the same mechanism inside render
        /// fragments.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // The outer content div stays open until the final CloseElement at the end of the
            // method. The 66px top padding keeps the page content below whatever sits at the top
            // of the layout.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "content");
            __builder.AddAttribute(2, "style", "padding-top: 66px;");
            // Emits one raw markup block: a hidden SVG sprite, with zero width and height and
            // aria-hidden, holding reusable symbols, followed by the Admin.css stylesheet link.
            // The Cancel, Save and Edit buttons further down draw their icons with use elements
            // pointing at the ids icon-cancel, icon-save and icon-edit. Renaming a symbol id here
            // without updating those references leaves the buttons without an icon.
            __builder.AddMarkupContent(3, "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><symbol id=\"icon-edit\" viewBox=\"0 0 32 32\"><path d=\"M4 23v5h5l14.747-14.747-5-5-14.747 14.747zM27.613 9.387c0.52-0.52 0.52-1.36 0-1.88l-3.12-3.12c-0.52-0.52-1.36-0.52-1.88 0l-2.44 2.44 5 5 2.44-2.44z\"></path></symbol>\r\n            <symbol id=\"icon-delete\" viewBox=\"0 0 32 32\"><path d=\"M8 25.333c0 1.467 1.2 2.667 2.667 2.667h10.667c1.467 0 2.667-1.2 2.667-2.667v-16h-16v16zM25.333 5.333h-4.667l-1.333-1.333h-6.667l-1.333 1.333h-4.667v2.667h18.667v-2.667z\"></path></symbol>\r\n            <symbol id=\"icon-save\" viewBox=\"0 0 32 32\"><path d=\"M22.667 4h-16c-1.48 0-2.667 1.2-2.667 2.667v18.667c0 1.467 1.187 2.667 2.667 2.667h18.667c1.467 0 2.667-1.2 2.667-2.667v-16l-5.333-5.333zM16 25.333c-2.213 0-4-1.787-4-4s1.787-4 4-4 4 1.787 4 4-1.787 4-4 4zM20 12h-13.333v-5.333h13.333v5.333z\"></path></symbol>\r\n            <symbol id=\"icon-cancel\" viewBox=\"0 0 32 32\"><path d=\"M16 2.667c-7.373 0-13.333 5.96-13.333 13.333s5.96 13.333 13.333 13.333 13.333-5.96 13.333-13.333-5.96-13.333-13.333-13.333zM22.667 20.787l-1.88 1.88-4.787-4.787-4.787 4.787-1.88-1.880 4.787-4.787-4.787-4.787 1.88-1.88 4.787 4.787 4.787-4.787 1.88 1.88-4.787 4.787 4.787 4.787z\"></path></symbol>\r\n            <symbol id=\"icon-add_circle_outline\" viewBox=\"0 0 32 32\"><path d=\"M17.333 9.333h-2.667v5.333h-5.333v2.667h5.333v5.333h2.667v-5.333h5.333v-2.667h-5.333v-5.333zM16 2.667c-7.36 0-13.333 5.973-13.333 13.333s5.973 13.333 13.333 13.333 13.333-5.973 13.333-13.333-5.973-13.333-13.333-13.333zM16 26.667c-5.88 0-10.667-4.787-10.667-10.667s4.787-10.667 10.667-10.667 10.667 4.787 10.667 10.667-4.787 10.667-10.667 10.667z\"></path></symbol></defs></svg>\r\n\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"css/Admin.css\">\r\n\r\n    ");
            // Submenu linking the sibling admin pages. Every entry is a plain anchor whose label
            // comes from the localizer L, so the visible text depends on the resource entries for
            // Users, Groups, Roles and so on.
            __builder.OpenElement(4, "nav");
            __builder.AddAttribute(5, "class", "submenu");
            __builder.AddAttribute(6, "aria-label", "Sub navigation");
            __builder.OpenElement(7, "ul");
            __builder.OpenElement(8, "li");
            __builder.OpenElement(9, "a");
            __builder.AddAttribute(10, "href", "/adminusers");
            __builder.AddContent(11, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Users"]);
            __builder.CloseElement();
            __builder.CloseElement();
            // The Groups link appears only when the global authentication type is Internal or
            // Combined; any other type omits the whole list item. Because sequence numbers 12 to
            // 15 sit inside this branch, the renderer can add or drop just this item if the
            // setting differs between renders, leaving the neighbouring links untouched.
            if ((global::CECommon.Global.AuthenticationType == global::CECommon.AuthenticationTypes.Internal) || (global::CECommon.Global.AuthenticationType == global::CECommon.AuthenticationTypes.Combined)) {
                __builder.OpenElement(12, "li");
                __builder.OpenElement(13, "a");
                __builder.AddAttribute(14, "href", "/admingroups");
                __builder.AddContent(15, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Groups"]);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(16, "li");
            __builder.OpenElement(17, "a");
            __builder.AddAttribute(18, "href", "/adminroles");
            __builder.AddContent(19, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Roles"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(20, "\r\n            ");
            __builder.OpenElement(21, "li");
            __builder.OpenElement(22, "a");
            __builder.AddAttribute(23, "href", "/admindeps");
            __builder.AddContent(24, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Departments"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(25, "\r\n            ");
            __builder.OpenElement(26, "li");
            __builder.OpenElement(27, "a");
            __builder.AddAttribute(28, "href", "/adminprojects");
            __builder.AddContent(29, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Projects"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(30, "\r\n            ");
            __builder.OpenElement(31, "li");
            __builder.OpenElement(32, "a");
            __builder.AddAttribute(33, "href", "/adminaccounts");
            __builder.AddContent(34, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Accounts"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\r\n            ");
            __builder.OpenElement(36, "li");
            __builder.OpenElement(37, "a");
            __builder.AddAttribute(38, "href", "/adminworkflows");
            __builder.AddContent(39, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Workflows"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\r\n            ");
            // This is the only submenu item given the active class, which marks Services as the
            // current page among the admin links.
            __builder.OpenElement(41, "li");
            __builder.AddAttribute(42, "class", "active");
            __builder.OpenElement(43, "a");
            __builder.AddAttribute(44, "href", "/adminservices");
            __builder.AddContent(45, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Services"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n\r\n    ");
            // Title band for the page, with its text taken from the Services_Title resource key.
            __builder.OpenElement(47, "div");
            __builder.AddAttribute(48, "class", "outer");
            __builder.OpenElement(49, "div");
            __builder.AddAttribute(50, "class", "first title");
            __builder.AddContent(51, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Services_Title"]);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(52, "\r\n\r\n    ");
            // Container with id services that holds the list view. Its div is closed just before
            // the outer content div, at the end of the method.
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "id", "services");
            // Argument trace: component at 55, Data = this.Services at 56, Width "100%" at 57,
            // Height "100%" at 58, Pageable false at 59, OnUpdate = UpdateHandler at 60. The first
            // lambda is the EditTemplate at 61 and the second is the Template at 232. Paging is
            // off, so every item in Services is rendered at once. TItem is inferred as
            // ServiceViewModel from the typed lambdas, so Services must be an enumerable of that
            // type.
            __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikListView_0(__builder, 55, 56, this.Services, 57, "100%", 58, "100%", 59, false, 60, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Telerik.Blazor.Components.ListViewCommandEventArgs>(this, UpdateHandler), 61, ((global::CyteNix.Data.Admin.ServiceViewModel context) => (__builder2) => {
                // Start of the edit template: the card shown for an item after its Edit command
                // button is pressed in the display template. The context parameter is the item the
                // list view passes in, and every binding below reads and writes its properties.
                __builder2.OpenElement(62, "div");
                __builder2.AddAttribute(63, "class", "service-block");
                __builder2.OpenElement(64, "header");
                __builder2.OpenElement(65, "span");
                __builder2.AddAttribute(66, "class", "title");
                // The header title concatenates three parts. For a Monitor service the text reads
                // "Monitor Service - " followed by the item's Name. ServiceType renders through
                // its ToString, so the enum member name appears as is.
                __builder2.AddContent(67, context.ServiceType);
                __builder2.AddContent(68, " Service - ");
                __builder2.AddContent(69, context.Name);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(70, "\r\n\r\n                        ");
                __builder2.OpenElement(71, "span");
                __builder2.AddAttribute(72, "class", "options");
                __builder2.AddAttribute(73, "style", "display: inline-flex;");
                // Cancel command button of the Telerik list view. It leaves edit mode without
                // raising OnUpdate, so UpdateHandler is not called. Its tooltip comes from
                // Button_Service_Discard, and its icon is the icon-cancel symbol from the sprite.
                __builder2.OpenComponent<global::Telerik.Blazor.Components.ListViewCommandButton>(74);
                __builder2.AddComponentParameter(75, "Command", "Cancel");
                __builder2.AddComponentParameter(76, "Class", "iconbutton");
                __builder2.AddComponentParameter(77, "Title", ((string)L["Button_Service_Discard"]));
                __builder2.AddAttribute(78, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(79, "<svg class=\"icon\"><use xlink:href=\"#icon-cancel\"></use></svg>");
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(80, "\r\n                            ");
                // Save command button. The list view raises OnUpdate for it, which reaches
                // UpdateHandler with a ListViewCommandEventArgs for this item. This is the only
                // path from the edit template to saving.
                __builder2.OpenComponent<global::Telerik.Blazor.Components.ListViewCommandButton>(81);
                __builder2.AddComponentParameter(82, "Command", "Save");
                __builder2.AddComponentParameter(83, "Class", "iconbutton");
                __builder2.AddComponentParameter(84, "Title", ((string)L["Button_Service_Save"]));
                __builder2.AddAttribute(85, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(86, "<svg class=\"icon\"><use xlink:href=\"#icon-save\"></use></svg>");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(87, "\r\n\r\n                    ");
                __builder2.OpenElement(88, "div");
                __builder2.AddAttribute(89, "class", "service-content");
                __builder2.OpenElement(90, "div");
                __builder2.AddAttribute(91, "class", "column");
                __builder2.OpenElement(92, "div");
                __builder2.AddAttribute(93, "class", "field");
                __builder2.OpenElement(94, "label");
                __builder2.AddContent(95, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Display_Name"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(96, "\r\n                                ");
                // Display name is editable here, unlike the display template where the same text
                // box is always disabled. The binding writes each change back into
                // context.DisplayName.
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikTextBox>(97);
                __builder2.AddComponentParameter(98, "Value", context.DisplayName);
                // ValueChanged is a callback that assigns the new text into context.DisplayName,
                // giving a two-way binding without a separate field on the page. ValueExpression
                // names the same property so Blazor forms validation can identify the field.
                __builder2.AddComponentParameter(99, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.DisplayName = __value, context.DisplayName))));
                __builder2.AddComponentParameter(100, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<System.Func<string>>>(() => context.DisplayName));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                // Gateway services have no project selection, so the whole Project field is left
                // out for them. Every other service type shows it.
                if (context.ServiceType != global::CECommon.Structures.ServiceTypes.Gateway) {
                    __builder2.OpenElement(101, "div");
                    __builder2.AddAttribute(102, "class", "field");
                    __builder2.OpenElement(103, "label");
                    __builder2.AddContent(104, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Project"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(105, "\r\n                                    ");
                    __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikDropDownList<string, string>>(106);
                    // The dropdown offers the strings in ProjectsList. With string for both value
                    // and item type, each entry is both the shown text and the bound value.
                    __builder2.AddComponentParameter(107, "Data", ProjectsList);
                    // Any() picks the first placeholder text when ProjectsList holds at least one
                    // entry and the second when it is empty. ProjectsList must not be null here,
                    // since Any throws on a null source.
                    __builder2.AddComponentParameter(108, "DefaultText", ProjectsList.Any() ? "Selecteer project" : "Geen projecten");
                    __builder2.AddComponentParameter(109, "Id", "SelectedProject");
                    // The selected project binds two-way to context.ActivatedProject. Picking an
                    // entry stores that project string on the item. While no entry matches, the
                    // DefaultText placeholder is shown.
                    __builder2.AddComponentParameter(110, "Value", context.ActivatedProject);
                    __builder2.AddComponentParameter(111, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.ActivatedProject = __value, context.ActivatedProject))));
                    __builder2.AddComponentParameter(112, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<System.Func<string>>>(() => context.ActivatedProject));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                // In the edit template the whole checkbox column sits inside this branch. A
                // non-Monitor item therefore renders one column fewer in edit mode, while the
                // display template always keeps the column and only leaves it empty.
                if (context.ServiceType == global::CECommon.Structures.ServiceTypes.Monitor) {
                    __builder2.OpenElement(113, "div");
                    __builder2.AddAttribute(114, "class", "column");
                    __builder2.OpenElement(115, "div");
                    __builder2.AddAttribute(116, "class", "checkbox");
                    // Argument trace: component at 117, Id "chkprocessnewobjects" at 118, Value at
                    // 119, ValueChanged at 120, ValueExpression at 121. TValue is inferred as bool
                    // from context.IsProcessNewObjects, matching the EventCallback<bool> passed
                    // alongside it.
                    __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikCheckBox_1(__builder2, 117, 118, "chkprocessnewobjects", 119, context.IsProcessNewObjects, 120, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsProcessNewObjects = __value, context.IsProcessNewObjects)), 121, () => context.IsProcessNewObjects);
                    __builder2.AddMarkupContent(122, "\r\n                                    ");
                    __builder2.OpenElement(123, "label");
                    // The label's for attribute matches the checkbox Id passed just above, so
                    // clicking the label text targets that checkbox. The same pairing is used for
                    // the two checkboxes that follow.
                    __builder2.AddAttribute(124, "for", "chkprocessnewobjects");
                    __builder2.AddContent(125, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Process_New_Objects"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(126, "\r\n                                ");
                    __builder2.OpenElement(127, "div");
                    __builder2.AddAttribute(128, "class", "checkbox");
                    // Same checkbox shape as the previous one, bound to
                    // IsProcessPendingRuleMatching. It goes through CreateTelerikCheckBox_2, which
                    // forwards to CreateTelerikCheckBox_1, so parameter handling stays identical
                    // for all three.
                    __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikCheckBox_2(__builder2, 129, 130, "chkprocessrulematching", 131, context.IsProcessPendingRuleMatching, 132, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsProcessPendingRuleMatching = __value, context.IsProcessPendingRuleMatching)), 133, () => context.IsProcessPendingRuleMatching);
                    __builder2.AddMarkupContent(134, "\r\n                                    ");
                    __builder2.OpenElement(135, "label");
                    __builder2.AddAttribute(136, "for", "chkprocessrulematching");
                    __builder2.AddContent(137, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Process_Pending_Rule_Matching"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(138, "\r\n                                ");
                    __builder2.OpenElement(139, "div");
                    __builder2.AddAttribute(140, "class", "checkbox");
                    // Third Monitor checkbox, bound to IsProcessPendingBatches through
                    // CreateTelerikCheckBox_3. Its label text comes from the
                    // Process_Pending_Activities key rather than a key matching the property name.
                    __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikCheckBox_3(__builder2, 141, 142, "chkprocesspending", 143, context.IsProcessPendingBatches, 144, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsProcessPendingBatches = __value, context.IsProcessPendingBatches)), 145, () => context.IsProcessPendingBatches);
                    __builder2.AddMarkupContent(146, "\r\n                                    ");
                    __builder2.OpenElement(147, "label");
                    __builder2.AddAttribute(148, "for", "chkprocesspending");
                    __builder2.AddContent(149, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Process_Pending_Activities"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.OpenElement(150, "div");
                __builder2.AddAttribute(151, "class", "column");
                __builder2.OpenElement(152, "div");
                __builder2.AddAttribute(153, "class", "field");
                __builder2.OpenElement(154, "label");
                // The fixed minimum width keeps this label aligned with the ones below it in the
                // column.
                __builder2.AddAttribute(155, "style", "min-width:140px;");
                __builder2.AddContent(156, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Polling_Interval"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(157, "\r\n                                ");
                // Argument trace: component at 158, Value at 159, ValueChanged at 160,
                // ValueExpression at 161. TValue is inferred as int from context.PollingInterval,
                // so the numeric box edits whole numbers only and writes them straight back to the
                // item.
                __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikNumericTextBox_4(__builder2, 158, 159, context.PollingInterval, 160, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingInterval = __value, context.PollingInterval)), 161, () => context.PollingInterval);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(162, "\r\n\r\n                            ");
                __builder2.OpenElement(163, "div");
                // One toggle per weekday, each indexed into context.PollingDays by casting
                // DayOfWeek to int. Sunday is 0 and Saturday is 6, so the Wednesday toggle reads
                // and writes PollingDays[3]. PollingDays must hold at least seven entries with
                // Sunday at index 0, or indexing throws while rendering.
                __builder2.AddAttribute(164, "class", "servicedaycontainer");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(165);
                __builder2.AddComponentParameter(166, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Sunday]));
                // SelectedChanged stores the toggled state back into the same array slot it was
                // read from. Each day therefore flips independently, and the array on the item
                // always reflects the buttons.
                __builder2.AddComponentParameter(167, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Sunday] = __value, context.PollingDays[(int)DayOfWeek.Sunday]))));
                __builder2.AddAttribute(168, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(169, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Sunday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(170, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(171);
                __builder2.AddComponentParameter(172, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Monday]));
                __builder2.AddComponentParameter(173, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Monday] = __value, context.PollingDays[(int)DayOfWeek.Monday]))));
                __builder2.AddAttribute(174, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(175, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Monday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(176, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(177);
                __builder2.AddComponentParameter(178, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Tuesday]));
                __builder2.AddComponentParameter(179, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Tuesday] = __value, context.PollingDays[(int)DayOfWeek.Tuesday]))));
                __builder2.AddAttribute(180, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(181, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Tuesday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(182, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(183);
                __builder2.AddComponentParameter(184, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Wednesday]));
                __builder2.AddComponentParameter(185, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Wednesday] = __value, context.PollingDays[(int)DayOfWeek.Wednesday]))));
                __builder2.AddAttribute(186, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(187, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Wednesday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(188, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(189);
                __builder2.AddComponentParameter(190, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Thursday]));
                __builder2.AddComponentParameter(191, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Thursday] = __value, context.PollingDays[(int)DayOfWeek.Thursday]))));
                __builder2.AddAttribute(192, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(193, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Thursday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(194, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(195);
                __builder2.AddComponentParameter(196, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Friday]));
                __builder2.AddComponentParameter(197, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Friday] = __value, context.PollingDays[(int)DayOfWeek.Friday]))));
                __builder2.AddAttribute(198, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(199, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Friday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(200, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(201);
                __builder2.AddComponentParameter(202, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Saturday]));
                __builder2.AddComponentParameter(203, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Saturday] = __value, context.PollingDays[(int)DayOfWeek.Saturday]))));
                __builder2.AddAttribute(204, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(205, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Saturday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(206, "\r\n\r\n                        ");
                __builder2.OpenElement(207, "div");
                __builder2.AddAttribute(208, "class", "column");
                __builder2.OpenElement(209, "div");
                __builder2.AddAttribute(210, "class", "field");
                __builder2.OpenElement(211, "label");
                __builder2.AddContent(212, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["From"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(213, "\r\n                                ");
                // Argument trace: component at 214, Width "110px" at 215, Format "HH:mm:ss" at
                // 216, Value at 217, ValueChanged at 218, ValueExpression at 219. The format shows
                // only a 24-hour time of day, but the bound value is a full DateTime, so its date
                // part is carried along unseen.
                __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikDateTimePicker_5(__builder2, 214, 215, "110px", 216, "HH:mm:ss", 217, context.PollingStartTime, 218, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.DateTime>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingStartTime = __value, context.PollingStartTime)), 219, () => context.PollingStartTime);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(220, "\r\n                            ");
                __builder2.OpenElement(221, "div");
                __builder2.AddAttribute(222, "class", "field");
                __builder2.OpenElement(223, "label");
                __builder2.AddContent(224, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["To"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(225, "\r\n                                ");
                // The To picker uses CreateTelerikDateTimePicker_6, which forwards to _5 with the
                // same argument layout. The only differences are sequence numbers 226 to 231 and
                // the binding to PollingEndTime.
                __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikDateTimePicker_6(__builder2, 226, 227, "110px", 228, "HH:mm:ss", 229, context.PollingEndTime, 230, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.DateTime>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingEndTime = __value, context.PollingEndTime)), 231, () => context.PollingEndTime);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ), 232, ((global::CyteNix.Data.Admin.ServiceViewModel context) => (__builder2) => {
                // Start of the display template: the read-only card shown for every item not
                // currently in edit mode. It repeats the edit fields but gates them by
                // context.IsEditing, and adds runtime state, last-checked time, a log link and
                // action buttons.
                __builder2.OpenElement(233, "div");
                __builder2.AddAttribute(234, "class", "service-block");
                __builder2.OpenElement(235, "header");
                __builder2.OpenElement(236, "span");
                __builder2.AddAttribute(237, "class", "title");
                __builder2.AddContent(238, context.ServiceType);
                __builder2.AddContent(239, " Service - ");
                __builder2.AddContent(240, context.Name);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(241, "\r\n\r\n                        ");
                __builder2.OpenElement(242, "span");
                __builder2.AddAttribute(243, "class", "service-runtime");
                __builder2.OpenElement(244, "span");
                global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder4 = __builder2;
                int __seq2 = 245;
                string __seq3 = "class";
                // Builds the state CSS class from the enum name. A State of Stopped yields
                // "service-state state-stopped". ToLowerInvariant keeps the class name independent
                // of the server's culture, so stylesheet selectors keep matching.
                string __seq4 = "service-state state-" + (context.State.ToString().ToLowerInvariant());
                __builder4.AddAttribute(__seq2, __seq3, __seq4);
                global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder5 = __builder2;
                int __seq5 = 246;
                global::Microsoft.Extensions.Localization.IStringLocalizer<AdminRoles> __seq6 = L;
                string __seq7 = "Service_State_";
                // The state label key is "Service_State_" plus the enum name, so Stopped looks up
                // Service_State_Stopped. Every state value needs a matching resource entry for a
                // translated label.
                __seq7 = __seq7 + (context.State.ToString());
                string __tmp8 = __seq6[__seq7];
                __builder5.AddContent(__seq5, (string)(__tmp8));
                __builder2.CloseElement();
                // The pending notice appears only while the item reports a pending action. The
                // same flag also disables all four action buttons further down.
                if (context.HasPendingAction)
                {
                    __builder2.OpenElement(247, "span");
                    __builder2.AddAttribute(248, "class", "service-pending");
                    __builder2.AddContent(249, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Service_Pending"]);
                    __builder2.AddContent(250, ": ");
                    // The pending text reuses the action button labels: the key is
                    // "Button_Service_" plus PendingStatus. If PendingStatus renders as Restart,
                    // the notice shows the same text as the Restart button.
                    __builder2.AddContent(251, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Button_Service_" + context.PendingStatus]);
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(252, "\r\n\r\n                        ");
                __builder2.OpenElement(253, "span");
                __builder2.AddAttribute(254, "class", "options");
                // Edit command button. The list view switches this item into edit mode and renders
                // the EditTemplate in place of this card, from where Save or Cancel returns it.
                __builder2.OpenComponent<global::Telerik.Blazor.Components.ListViewCommandButton>(255);
                __builder2.AddComponentParameter(256, "Command", "Edit");
                __builder2.AddComponentParameter(257, "Class", "iconbutton");
                __builder2.AddComponentParameter(258, "Title", ((string)L["Button_Service_Modify"]));
                __builder2.AddAttribute(259, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddMarkupContent(260, "<svg class=\"icon\"><use xlink:href=\"#icon-edit\"></use></svg>");
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(261, "                       \r\n\r\n                    ");
                __builder2.OpenElement(262, "div");
                __builder2.AddAttribute(263, "class", "service-content");
                __builder2.OpenElement(264, "div");
                __builder2.AddAttribute(265, "class", "column");
                __builder2.OpenElement(266, "div");
                __builder2.AddAttribute(267, "class", "field");
                __builder2.OpenElement(268, "label");
                __builder2.AddContent(269, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Display_Name"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(270, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikTextBox>(271);
                // Display name is always disabled in the display template, even while IsEditing is
                // true. It can only be changed through the edit template.
                __builder2.AddComponentParameter(272, "Enabled", false);
                __builder2.AddComponentParameter(273, "Value", context.DisplayName);
                __builder2.AddComponentParameter(274, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.DisplayName = __value, context.DisplayName))));
                __builder2.AddComponentParameter(275, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<System.Func<string>>>(() => context.DisplayName));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                if (context.ServiceType != global::CECommon.Structures.ServiceTypes.Gateway) {
                    __builder2.OpenElement(276, "div");
                    __builder2.AddAttribute(277, "class", "field");
                    __builder2.OpenElement(278, "label");
                    __builder2.AddContent(279, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Project"]);
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(280, "\r\n                                    ");
                    __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikDropDownList<string, string>>(281);
                    __builder2.AddComponentParameter(282, "Data", ProjectsList);
                    // In the display template every editable field takes Enabled from
                    // context.IsEditing. When that flag is false the values are shown read-only,
                    // and when true the same two-way bindings as in the edit template write into
                    // the item.
                    __builder2.AddComponentParameter(283, "Enabled", context.IsEditing);
                    // Unlike the edit template, the placeholder here comes from the localizer. The
                    // key is PlaceHolder_Select_Project when projects exist and
                    // No_Available_Projects when ProjectsList is empty.
                    __builder2.AddComponentParameter(284, "DefaultText", (string)(ProjectsList.Any() ? L["PlaceHolder_Select_Project"] : L["No_Available_Projects"]));
                    __builder2.AddComponentParameter(285, "Id", "SelectedProject");
                    __builder2.AddComponentParameter(286, "Value", context.ActivatedProject);
                    __builder2.AddComponentParameter(287, "ValueChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<string>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.ActivatedProject = __value, context.ActivatedProject))));
                    __builder2.AddComponentParameter(288, "ValueExpression", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<global::System.Linq.Expressions.Expression<System.Func<string>>>(() => context.ActivatedProject));
                    __builder2.CloseComponent();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(289, "\r\n\r\n                         ");
                // Here the column div is always rendered and only its checkboxes depend on the
                // service type. A non-Monitor card still gets an empty column, which keeps the
                // column layout the same for every service type.
                __builder2.OpenElement(290, "div");
                __builder2.AddAttribute(291, "class", "column");
                if (context.ServiceType == global::CECommon.Structures.ServiceTypes.Monitor) {
                    __builder2.OpenElement(292, "div");
                    __builder2.AddAttribute(293, "class", "checkbox");
                    // Argument trace: component at 294, Id at 295, Enabled = context.IsEditing at
                    // 296, Value at 297, ValueChanged at 298, ValueExpression at 299. This uses
                    // CreateTelerikCheckBox_7, the variant that adds Enabled, instead of _1.
                    __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikCheckBox_7(__builder2, 294, 295, "chkprocessnewobjects", 296, context.IsEditing, 297, context.IsProcessNewObjects, 298, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsProcessNewObjects = __value, context.IsProcessNewObjects)), 299, () => context.IsProcessNewObjects);
                    __builder2.AddMarkupContent(300, "\r\n                                    ");
                    __builder2.OpenElement(301, "label");
                    __builder2.AddAttribute(302, "for", "chkprocessnewobjects");
                    __builder2.AddContent(303, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Process_New_Objects"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(304, "\r\n                                ");
                    __builder2.OpenElement(305, "div");
                    __builder2.AddAttribute(306, "class", "checkbox");
                    // Second gated checkbox, going through CreateTelerikCheckBox_8, which forwards
                    // to _7 with the Enabled flag in the same position.
                    __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikCheckBox_8(__builder2, 307, 308, "chkprocessrulematching", 309, context.IsEditing, 310, context.IsProcessPendingRuleMatching, 311, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsProcessPendingRuleMatching = __value, context.IsProcessPendingRuleMatching)), 312, () => context.IsProcessPendingRuleMatching);
                    __builder2.AddMarkupContent(313, "\r\n                                    ");
                    __builder2.OpenElement(314, "label");
                    __builder2.AddAttribute(315, "for", "chkprocessrulematching");
                    __builder2.AddContent(316, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Process_Pending_Rule_Matching"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                    __builder2.AddMarkupContent(317, "\r\n                                ");
                    __builder2.OpenElement(318, "div");
                    __builder2.AddAttribute(319, "class", "checkbox");
                    // Third gated checkbox, via CreateTelerikCheckBox_9 forwarding to _7. Its
                    // label key again differs from the bound property name.
                    __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikCheckBox_9(__builder2, 320, 321, "chkprocesspending", 322, context.IsEditing, 323, context.IsProcessPendingBatches, 324, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.IsProcessPendingBatches = __value, context.IsProcessPendingBatches)), 325, () => context.IsProcessPendingBatches);
                    __builder2.AddMarkupContent(326, "\r\n                                    ");
                    __builder2.OpenElement(327, "label");
                    __builder2.AddAttribute(328, "for", "chkprocesspending");
                    __builder2.AddContent(329, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Process_Pending_Activities"]);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }
                __builder2.CloseElement();
                __builder2.AddMarkupContent(330, "\r\n\r\n                        ");
                __builder2.OpenElement(331, "div");
                __builder2.AddAttribute(332, "class", "column");
                __builder2.OpenElement(333, "div");
                __builder2.AddAttribute(334, "class", "field");
                __builder2.OpenElement(335, "label");
                __builder2.AddAttribute(336, "style", "min-width:140px;");
                __builder2.AddContent(337, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Polling_Interval"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(338, "\r\n                                ");
                // Argument trace: component at 339, Enabled = IsEditing at 340, Value at 341,
                // ValueChanged at 342, ValueExpression at 343. This uses the _10 helper, which
                // adds Enabled, not the _4 helper used in the edit template.
                __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikNumericTextBox_10(__builder2, 339, 340, context.IsEditing, 341, context.PollingInterval, 342, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<int>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingInterval = __value, context.PollingInterval)), 343, () => context.PollingInterval);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(344, "\r\n\r\n                            ");
                __builder2.OpenElement(345, "div");
                __builder2.AddAttribute(346, "class", "servicedaycontainer");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(347);
                // Each day toggle is enabled only while context.IsEditing is true. The indexing
                // into PollingDays is the same as in the edit template: Sunday is slot 0 and
                // Saturday is slot 6.
                __builder2.AddComponentParameter(348, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(349, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Sunday]));
                __builder2.AddComponentParameter(350, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Sunday] = __value, context.PollingDays[(int)DayOfWeek.Sunday]))));
                __builder2.AddAttribute(351, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(352, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Sunday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(353, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(354);
                __builder2.AddComponentParameter(355, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(356, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Monday]));
                __builder2.AddComponentParameter(357, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Monday] = __value, context.PollingDays[(int)DayOfWeek.Monday]))));
                __builder2.AddAttribute(358, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(359, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Monday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(360, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(361);
                __builder2.AddComponentParameter(362, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(363, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Tuesday]));
                __builder2.AddComponentParameter(364, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Tuesday] = __value, context.PollingDays[(int)DayOfWeek.Tuesday]))));
                __builder2.AddAttribute(365, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(366, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Tuesday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(367, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(368);
                __builder2.AddComponentParameter(369, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(370, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Wednesday]));
                __builder2.AddComponentParameter(371, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Wednesday] = __value, context.PollingDays[(int)DayOfWeek.Wednesday]))));
                __builder2.AddAttribute(372, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(373, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Wednesday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(374, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(375);
                __builder2.AddComponentParameter(376, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(377, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Thursday]));
                __builder2.AddComponentParameter(378, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Thursday] = __value, context.PollingDays[(int)DayOfWeek.Thursday]))));
                __builder2.AddAttribute(379, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(380, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Thursday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(381, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(382);
                __builder2.AddComponentParameter(383, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(384, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Friday]));
                __builder2.AddComponentParameter(385, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Friday] = __value, context.PollingDays[(int)DayOfWeek.Friday]))));
                __builder2.AddAttribute(386, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(387, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Friday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(388, "\r\n                                ");
                __builder2.OpenComponent<global::Telerik.Blazor.Components.TelerikToggleButton>(389);
                __builder2.AddComponentParameter(390, "Enabled", context.IsEditing);
                __builder2.AddComponentParameter(391, "Selected", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(context.PollingDays[(int)DayOfWeek.Saturday]));
                __builder2.AddComponentParameter(392, "SelectedChanged", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<bool>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingDays[(int)DayOfWeek.Saturday] = __value, context.PollingDays[(int)DayOfWeek.Saturday]))));
                __builder2.AddAttribute(393, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder3) => {
                    __builder3.AddContent(394, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Saturday"]);
                }
                ));
                __builder2.CloseComponent();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(395, "\r\n\r\n                        ");
                __builder2.OpenElement(396, "div");
                __builder2.AddAttribute(397, "class", "column");
                __builder2.OpenElement(398, "div");
                __builder2.AddAttribute(399, "class", "field");
                __builder2.OpenElement(400, "label");
                __builder2.AddContent(401, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["From"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(402, "\r\n                                ");
                // Argument trace: component at 403, Width "110px" at 404, Enabled = IsEditing at
                // 405, Format "HH:mm:ss" at 406, Value at 407, ValueChanged at 408,
                // ValueExpression at 409. Enabled sits between Width and Format here, so the
                // argument order differs from the _5 helper.
                __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikDateTimePicker_11(__builder2, 403, 404, "110px", 405, context.IsEditing, 406, "HH:mm:ss", 407, context.PollingStartTime, 408, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.DateTime>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingStartTime = __value, context.PollingStartTime)), 409, () => context.PollingStartTime);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(410, "\r\n                            ");
                __builder2.OpenElement(411, "div");
                __builder2.AddAttribute(412, "class", "field");
                __builder2.OpenElement(413, "label");
                __builder2.AddContent(414, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["To"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(415, "\r\n                                ");
                // End-time picker through CreateTelerikDateTimePicker_12, which forwards to _11
                // with the same layout, bound to PollingEndTime.
                __Blazor.CyteNix.Pages.AdminServices.TypeInference.CreateTelerikDateTimePicker_12(__builder2, 416, 417, "110px", 418, context.IsEditing, 419, "HH:mm:ss", 420, context.PollingEndTime, 421, global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::System.DateTime>(this, global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.CreateInferredEventCallback(this, __value => context.PollingEndTime = __value, context.PollingEndTime)), 422, () => context.PollingEndTime);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(423, "\r\n                    ");
                __builder2.OpenElement(424, "div");
                __builder2.AddAttribute(425, "class", "service-actions");
                __builder2.OpenElement(426, "span");
                __builder2.AddAttribute(427, "class", "service-updated");
                __builder2.AddContent(428, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Service_Last_Checked"]);
                __builder2.AddContent(429, ": ");
                // LastMonitorUpdated may be null. When it has a value it is formatted with the "g"
                // pattern, the current culture's short date plus short time. When it is null the
                // null-conditional yields null and the em dash is shown instead.
                __builder2.AddContent(430, context.LastMonitorUpdated?.ToString("g") ?? "—");
                __builder2.CloseElement();
                __builder2.AddMarkupContent(431, "\r\n                        ");
                __builder2.OpenElement(432, "a");
                __builder2.AddAttribute(433, "class", "service-action secondary");
                // Links to the monitor log with the display name as the service query value.
                // EscapeDataString percent-encodes it, so a name like "Main Monitor" becomes
                // "Main%20Monitor". DisplayName must not be null here, because EscapeDataString
                // throws on null while the card renders.
                __builder2.AddAttribute(434, "href", "/monitorlog?service=" + global::System.Uri.EscapeDataString(context.DisplayName));
                __builder2.AddContent(435, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Button_Service_Log"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(436, "\r\n                        ");
                __builder2.OpenElement(437, "button");
                __builder2.AddAttribute(438, "class", "service-action start");
                // Start is enabled only when no action is pending and the state is exactly
                // Stopped. A Stopped service with no pending action gets Start enabled and the
                // other three disabled. A true value renders the disabled attribute and false
                // omits it.
                __builder2.AddAttribute(439, "disabled", context.HasPendingAction || context.State != CECommon.Structures.ServiceStates.Stopped);
                // The click lambda captures this card's context, so ConfirmServiceAction receives
                // the exact item whose button was pressed along with the Start action.
                __builder2.AddAttribute(440, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ConfirmServiceAction(context, ServiceAction.Start)));
                __builder2.AddContent(441, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Button_Service_Start"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(442, "\r\n                        ");
                __builder2.OpenElement(443, "button");
                __builder2.AddAttribute(444, "class", "service-action stop");
                // Stop, Restart and Abort share the opposite rule: each is enabled only when no
                // action is pending and the state is anything other than Stopped. At most one
                // side, Start or the other three, is enabled for a given state, and none while an
                // action is pending.
                __builder2.AddAttribute(445, "disabled", context.HasPendingAction || context.State == CECommon.Structures.ServiceStates.Stopped);
                __builder2.AddAttribute(446, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ConfirmServiceAction(context, ServiceAction.Stop)));
                __builder2.AddContent(447, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Button_Service_Stop"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(448, "\r\n                        ");
                __builder2.OpenElement(449, "button");
                __builder2.AddAttribute(450, "class", "service-action restart");
                __builder2.AddAttribute(451, "disabled", context.HasPendingAction || context.State == CECommon.Structures.ServiceStates.Stopped);
                // Same pattern as Start and Stop: the lambda passes this card's item and the
                // Restart action to ConfirmServiceAction.
                __builder2.AddAttribute(452, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ConfirmServiceAction(context, ServiceAction.Restart)));
                __builder2.AddContent(453, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Button_Service_Restart"]);
                __builder2.CloseElement();
                __builder2.AddMarkupContent(454, "\r\n                        ");
                __builder2.OpenElement(455, "button");
                __builder2.AddAttribute(456, "class", "service-action abort");
                __builder2.AddAttribute(457, "disabled", context.HasPendingAction || context.State == CECommon.Structures.ServiceStates.Stopped);
                // Abort also goes through ConfirmServiceAction with this card's item, so every
                // action button uses the same confirmation path.
                __builder2.AddAttribute(458, "onclick", global::Microsoft.AspNetCore.Components.EventCallback.Factory.Create<global::Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ConfirmServiceAction(context, ServiceAction.Abort)));
                __builder2.AddContent(459, (string)((global::Microsoft.Extensions.Localization.IStringLocalizer)L)["Button_Service_Abort"]);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.CloseElement();
            }
            ));
            // Closes the services container div opened before the list view. The next call closes
            // the outer content div opened at the top of the method.
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
        /// <summary>
        /// Localizer injected by the framework before the first render. Its type argument is
        /// AdminRoles, so every key on this page, including the composed state and button keys,
        /// resolves against that type's resources.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute] private global::Microsoft.Extensions.Localization.IStringLocalizer<AdminRoles> L { get; set; }
    }
}
namespace __Blazor.CyteNix.Pages.AdminServices
{
    /// <summary>
    /// The type-inference helpers the view above calls: each opens a generic component whose type
    /// argument comes from the bound value, each value paired with its own sequence number.
    /// </summary>
    internal static class TypeInference
    {
        /// <summary>
        /// Opens a TelerikListView whose item type comes from the data argument; the edit template
        /// comes before the item template, as the view passes them.
        /// </summary>
        public static void CreateTelerikListView_0<TItem>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, global::System.Collections.Generic.IEnumerable<TItem> __arg0, int __seq1, string __arg1, int __seq2, string __arg2, int __seq3, bool __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<global::Telerik.Blazor.Components.ListViewCommandEventArgs> __arg4, int __seq5, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg5, int __seq6, global::Microsoft.AspNetCore.Components.RenderFragment<TItem> __arg6)
        {
            // Opens TelerikListView with TItem inferred from the Data enumerable and the two typed
            // templates. The helper receives the caller's sequence numbers so the component's
            // parameters keep their fixed positions in the render tree.
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikListView<TItem>>(seq);
            __builder.AddComponentParameter(__seq0, "Data", __arg0);
            __builder.AddComponentParameter(__seq1, "Width", __arg1);
            __builder.AddComponentParameter(__seq2, "Height", __arg2);
            __builder.AddComponentParameter(__seq3, "Pageable", __arg3);
            __builder.AddComponentParameter(__seq4, "OnUpdate", __arg4);
            // The templates are added in the order the caller passes them: edit template at the
            // lower sequence number, display template at the higher one. This keeps the sequence
            // numbers ascending through the call.
            __builder.AddComponentParameter(__seq5, "EditTemplate", __arg5);
            __builder.AddComponentParameter(__seq6, "Template", __arg6);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Opens TelerikCheckBox with TValue inferred from the bound value. It adds Id, Value,
        /// ValueChanged and ValueExpression in ascending sequence order. The edit template's three
        /// checkboxes reach this body directly or through _2 and _3.
        /// </summary>
        public static void CreateTelerikCheckBox_1<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikCheckBox<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Id", __arg0);
            __builder.AddComponentParameter(__seq1, "Value", __arg1);
            __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
            __builder.AddComponentParameter(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Forwards every argument unchanged to CreateTelerikCheckBox_1, so any change there also
        /// affects this checkbox.
        /// </summary>
        public static void CreateTelerikCheckBox_2<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3) => CreateTelerikCheckBox_1(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3);

        /// <summary>
        /// Also forwards unchanged to CreateTelerikCheckBox_1. Edits to _1 change all three
        /// edit-template checkboxes at once.
        /// </summary>
        public static void CreateTelerikCheckBox_3<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3) => CreateTelerikCheckBox_1(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3);

        /// <summary>
        /// Opens TelerikNumericTextBox with TValue inferred from the value, here int. It sets no
        /// Enabled parameter, so the edit template's box stays editable.
        /// </summary>
        public static void CreateTelerikNumericTextBox_4<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, TValue __arg0, int __seq1, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg1, int __seq2, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg2)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikNumericTextBox<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Value", __arg0);
            __builder.AddComponentParameter(__seq1, "ValueChanged", __arg1);
            __builder.AddComponentParameter(__seq2, "ValueExpression", __arg2);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Opens TelerikDateTimePicker with TValue inferred from the bound DateTime. It adds Width,
        /// Format, Value, ValueChanged and ValueExpression in that order, and has no Enabled
        /// parameter.
        /// </summary>
        public static void CreateTelerikDateTimePicker_5<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, string __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikDateTimePicker<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Width", __arg0);
            __builder.AddComponentParameter(__seq1, "Format", __arg1);
            __builder.AddComponentParameter(__seq2, "Value", __arg2);
            __builder.AddComponentParameter(__seq3, "ValueChanged", __arg3);
            __builder.AddComponentParameter(__seq4, "ValueExpression", __arg4);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Forwards unchanged to CreateTelerikDateTimePicker_5, so the From and To pickers of the
        /// edit template share one body.
        /// </summary>
        public static void CreateTelerikDateTimePicker_6<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, string __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4) => CreateTelerikDateTimePicker_5(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        /// <summary>
        /// Checkbox variant with a fixed bool Enabled placed between Id and Value. Enabled stays
        /// typed bool, not TValue, because it gates the component and is unrelated to the bound
        /// value's type.
        /// </summary>
        public static void CreateTelerikCheckBox_7<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, bool __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikCheckBox<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Id", __arg0);
            // Enabled is added before Value, matching the ascending sequence numbers the display
            // template passes: 296 for Enabled, then 297 for Value.
            __builder.AddComponentParameter(__seq1, "Enabled", __arg1);
            __builder.AddComponentParameter(__seq2, "Value", __arg2);
            __builder.AddComponentParameter(__seq3, "ValueChanged", __arg3);
            __builder.AddComponentParameter(__seq4, "ValueExpression", __arg4);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Forwards unchanged to CreateTelerikCheckBox_7, so the display template's three
        /// checkboxes share one body.
        /// </summary>
        public static void CreateTelerikCheckBox_8<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, bool __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4) => CreateTelerikCheckBox_7(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        /// <summary>
        /// Also forwards to CreateTelerikCheckBox_7. A change to its parameter order must be
        /// matched by every caller's sequence numbers.
        /// </summary>
        public static void CreateTelerikCheckBox_9<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, bool __arg1, int __seq2, TValue __arg2, int __seq3, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg3, int __seq4, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg4) => CreateTelerikCheckBox_7(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4);

        /// <summary>
        /// Numeric text box variant that adds Enabled first. It is used by the display template so
        /// the polling interval is editable only while IsEditing is true.
        /// </summary>
        public static void CreateTelerikNumericTextBox_10<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, bool __arg0, int __seq1, TValue __arg1, int __seq2, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg2, int __seq3, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg3)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikNumericTextBox<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Enabled", __arg0);
            __builder.AddComponentParameter(__seq1, "Value", __arg1);
            __builder.AddComponentParameter(__seq2, "ValueChanged", __arg2);
            __builder.AddComponentParameter(__seq3, "ValueExpression", __arg3);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Date-time picker variant that inserts a bool Enabled between Width and Format. This
        /// matches the argument order and ascending sequence numbers the display template passes.
        /// </summary>
        public static void CreateTelerikDateTimePicker_11<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, bool __arg1, int __seq2, string __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5)
        {
            __builder.OpenComponent<global::Telerik.Blazor.Components.TelerikDateTimePicker<TValue>>(seq);
            __builder.AddComponentParameter(__seq0, "Width", __arg0);
            __builder.AddComponentParameter(__seq1, "Enabled", __arg1);
            __builder.AddComponentParameter(__seq2, "Format", __arg2);
            __builder.AddComponentParameter(__seq3, "Value", __arg3);
            __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
            __builder.AddComponentParameter(__seq5, "ValueExpression", __arg5);
            __builder.CloseComponent();
        }

        /// <summary>
        /// Forwards unchanged to CreateTelerikDateTimePicker_11, so both display-template time
        /// pickers share one body.
        /// </summary>
        public static void CreateTelerikDateTimePicker_12<TValue>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, bool __arg1, int __seq2, string __arg2, int __seq3, TValue __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<TValue> __arg4, int __seq5, global::System.Linq.Expressions.Expression<global::System.Func<TValue>> __arg5) => CreateTelerikDateTimePicker_11(__builder, seq, __seq0, __arg0, __seq1, __arg1, __seq2, __arg2, __seq3, __arg3, __seq4, __arg4, __seq5, __arg5);
    }
}
#pragma warning restore 1591
