/*
 * Renders a filter text box above a single-selection Telerik tree view of document types, both
 * bound to the DocReviewBatchViewModel passed in as a parameter. Typing sends the text to
 * ChangeValues, and the tree shows FilteredDocTypes, nested by ParentIdValue and labelled by
 * DisplayName. Picking a node that has children only expands that node and its ancestors, while
 * picking a leaf records the selection and reclassifies the document to that type. In both cases
 * the first field of the fields view model is then selected and focused through JavaScript, and a
 * double-click on any node goes to the view model's Enter handling.
 */
using BlazorPro.BlazorSize;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.DocReview;
using Telerik.Blazor.Components;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace CyteNix.Pages.DocReview.Components
{
    [Microsoft.AspNetCore.Authorization.Authorize]
    public class DocTypesContainerD : ComponentBase
    {

        [Inject]
        protected IJSRuntime JSRuntime { get; set; }

        [Parameter]
        public DocReviewBatchViewModel ViewModel { get; set; }

        /// <summary>
        /// Receives the tree's SelectedItemsChanged callback; in single selection mode only the
        /// first item is read. In the branch for parent nodes SelectedTreeDocTypes is left
        /// unchanged, so the tree stays bound to the previously chosen leaf.
        /// </summary>
        public async void OnSelect(IEnumerable<object> selectedItems)
        {
            var d = selectedItems.First() as TreeDocType;
            if (d.HasChildren)
            {
                var list = new List<TreeDocType>();
                var temp = d;
                // Walks up the parent chain, looking each parent up by Id in the full TreeDocTypes
                // list rather than the filtered one, and stops at a root whose ParentIdValue is
                // null. For example, selecting C under B under A gives list [B, A].
                while (temp.ParentIdValue.HasValue)
                {
                    list.Add(ViewModel.TreeDocTypes.First(p => p.Id == temp.ParentIdValue));
                    temp = list.LastOrDefault();
                }

                // The list holds the selected node followed by its ancestors, nearest first.
                // Assigning it replaces the earlier expanded set, so only this path is open
                // afterwards.
                var expandedList = new List<object>() { selectedItems.First() };
                expandedList.AddRange(list);

                ViewModel.ExpandedItems = expandedList;
            }

            else
            { 
                ViewModel.SelectedTreeDocTypes = selectedItems;
                ViewModel.ReclassifyDoc(d.Id);

            }



            // Runs after either branch, so expanding a parent also moves the field selection and
            // focus to the first field.
            if (ViewModel.FieldsViewModel.Fields.Any())
            {
                ViewModel.FieldsViewModel.SelectedField = ViewModel.FieldsViewModel.Fields.First();
                // The focus target is a CSS id selector built from the field's Name, so a field
                // named Amount gives "#Amount".
                await JSRuntime.InvokeVoidAsync("focusInputFromBlazor", "#" + ViewModel.FieldsViewModel.Fields.First().Name);
            }
        }

        /// <summary>
        /// Bound to OnItemDoubleClick; the args are never read, so a double-click on any node has
        /// the same effect as Enter in the view model.
        /// </summary>
        async Task OnItemDoubleClickHandler(TreeViewItemDoubleClickEventArgs args)
        {
            await ViewModel.EnterKeyPressed();

        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Nothing renders until the parent supplies ViewModel.
            if (ViewModel == null)
                return;

            builder.OpenComponent<TelerikTextBox>(0);
            builder.AddComponentParameter(1, "Value", ViewModel.FilteredValue);
            builder.AddComponentParameter(2, "Placeholder", "Filter here...");
            // The box is not bound two ways: each new text goes to ChangeValues, and the box shows
            // it only if FilteredValue reflects it on the next render.
            builder.AddComponentParameter(3, "ValueChanged", EventCallback.Factory.Create<string>(this, input => { ViewModel.ChangeValues(input); }));
            builder.AddComponentParameter(4, "Id", "filter-value");
            builder.CloseComponent();

            builder.OpenComponent<TelerikTreeView>(5);
            builder.AddComponentParameter(6, "Class", "treeviewDocTypes");
            builder.AddComponentParameter(7, "Data", ViewModel.FilteredDocTypes);
            builder.AddComponentParameter(8, "SelectionMode", TreeViewSelectionMode.Single);
            builder.AddComponentParameter(9, "SelectedItems", ViewModel.SelectedTreeDocTypes);
            builder.AddComponentParameter(10, "SelectedItemsChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, OnSelect));
            builder.AddComponentParameter(11, "OnItemDoubleClick", EventCallback.Factory.Create<TreeViewItemDoubleClickEventArgs>(this, OnItemDoubleClickHandler));
            builder.AddComponentParameter(12, "ExpandedItems", ViewModel.ExpandedItems);
            // Expanding or collapsing by the user writes back to the view model, and OnSelect may
            // later overwrite this same list.
            builder.AddComponentParameter(13, "ExpandedItemsChanged", EventCallback.Factory.Create<IEnumerable<object>>(this, value => { ViewModel.ExpandedItems = value; }));
            // The property names are passed as strings, so renaming ParentIdValue or DisplayName
            // on the data items breaks the nesting or the labels without a compile error.
            builder.AddAttribute(14, "TreeViewBindings", (RenderFragment)(bindings =>
            {
                bindings.OpenComponent<TreeViewBinding>(15);
                bindings.AddComponentParameter(16, "ParentIdField", "ParentIdValue");
                bindings.AddComponentParameter(17, "TextField", "DisplayName");
                bindings.CloseComponent();
            }));
            builder.CloseComponent();
        }

        [Inject]
        private IStringLocalizer<DocReviewBatch> L { get; set; }
    }
}
