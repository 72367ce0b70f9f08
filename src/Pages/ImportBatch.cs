/*
 * Renders the batch import page, where a user picks a project, account and workflow, enters a
 * batch description and fields, selects files and starts the upload. State and behaviour come from
 * the ImportBatchModel base class: each input writes straight into ViewModel, file selection goes
 * to HandleSelectionNew, and the Import button calls UploadFiles. FilesList feeds the grid, and
 * GridReference is handed back to the base class once the grid has rendered. Access needs an
 * authenticated user who also meets the "AppImportBatch" policy.
 */
namespace CyteNix.Pages;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Localization;
using Telerik.Blazor;
using Telerik.Blazor.Components;

[Layout(typeof(CyteNix.Shared.MainLayout))]
[Route("/importbatch")]
[Authorize()]
[Authorize(Policy = "AppImportBatch")]
public class ImportBatch : ImportBatchModel
{
    /// <summary>
    /// Localizer typed on Pages.Index, so every text on this page is looked up in that resource
    /// set, with keys such as "Back", "Project" and "Import".
    /// </summary>
    [Inject]
    private IStringLocalizer<Pages.Index> L { get; set; }

    /// <summary>
    /// Hand-written render tree. Each sequence number is a fixed literal tied to one position in
    /// the code, and Blazor's diffing matches frames across renders by these numbers. A new frame
    /// needs its own number, and existing numbers should not be reused or computed at runtime, or
    /// updates may patch the wrong elements. Closing calls must pair exactly with their open calls.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "content");
        builder.AddAttribute(2, "style", "padding-top: 66px;");
        // Hidden SVG sprite that defines reusable icon symbols. Later markup draws them through
        // <use xlink:href="#id">, so the symbol ids here must match those references. The page
        // stylesheet link is emitted in the same markup block.
        builder.AddMarkupContent(3, "<svg aria-hidden=\"true\" style=\"position: absolute; width: 0; height: 0; overflow: hidden;\" version=\"1.1\" xmlns=\"http://www.w3.org/2000/svg\" xmlns:xlink=\"http://www.w3.org/1999/xlink\"><defs><symbol id=\"icon-actionblacklist\" viewBox=\"0 0 64 64\"><path d=\"M32 32c8.837 0 16-7.163 16-16s-7.163-16-16-16c-8.837 0-16 7.163-16 16v0c0 8.837 7.163 16 16 16v0zM32 40c-10.68 0-32 5.360-32 16v8h64v-8c0-10.64-21.32-16-32-16z\"></path></symbol>\r\n            <symbol id=\"icon-arrowback\" viewBox=\"0 0 20 16\"><path fill=\"#ccc\" d=\"M10.49 15.74c-.41.35-1.06.35-1.46 0L.63 8.62c-.41-.35-.41-.9 0-1.24L9.03.26c.41-.35 1.06-.35 1.46 0l.96.81c.41.35.4.92-.02 1.26l-5.2 4.21h12.41c.57 0 1.04.39 1.04.88v1.17c0 .49-.46.88-1.040.88H6.23l5.2 4.21c.42.34.43.91.02 1.26l-.96.8z\"></path></symbol>\r\n            <symbol id=\"icon-batchimport\" viewBox=\"0 0 64 64\"><path d=\"M51.6 26.773c-1.813-9.2-9.893-16.107-19.6-16.107-7.707 0-14.4 4.373-17.733 10.773-8.027 0.853-14.267 7.653-14.267 15.893 0 8.827 7.173 16 16 16h34.667c7.36 0 13.333-5.973 13.333-13.333 0-7.040-5.467-12.747-12.4-13.227zM37.333 34.667v10.667h-10.667v-10.667h-8l13.333-13.333 13.333 13.333h-8z\"></path></symbol></defs></svg>\r\n\r\n    <link rel=\"stylesheet\" type=\"text/css\" href=\"css/ImportBatch.css\">");

        // The upload spinner overlay appears only while an upload is running and gets the whole
        // ViewModel to read its state from.
        if (ViewModel != null && ViewModel.IsUploading)
        {
            builder.OpenComponent<Import.SpinnerImport>(4);
            builder.AddComponentParameter(5, "ViewModel", ViewModel);
            builder.CloseComponent();
        }

        // Header row with a back link to the site root and the localized page title. It is built
        // even when ViewModel is null.
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "outer");
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "top left");
        builder.AddAttribute(10, "style", "font-family: Rubik; font-size: 32px; color:var(--color-strong); display: inline-flex;");
        builder.OpenElement(11, "a");
        builder.AddAttribute(12, "class", "btn iconbutton");
        builder.AddAttribute(13, "href", "/");
        builder.AddAttribute(14, "title", L["Back"].Value);
        builder.AddAttribute(15, "style", "color: var(--color-strong)");
        builder.AddMarkupContent(16, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowback\"></use></svg>");
        builder.CloseElement();
        builder.AddMarkupContent(17, "\r\n            ");
        builder.AddContent(18, L["ImportBatch"].Value);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\r\n\r\n    ");

        // importcontainer holds two columns: the left one has the selectors, description, fields
        // and file picker, and the right one has the file grid and the Import button. When
        // ViewModel is null the container stays empty.
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "importcontainer");
        if (ViewModel != null)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "item-importleft");

            // The project selector is skipped when exactly one project exists. With zero projects
            // it is still shown, but disabled and showing the "NoProjectAvailable" text. For
            // example, Count 0 gives a disabled dropdown, Count 1 gives none, and Count 3 gives an
            // enabled dropdown with "SelectProject".
            if (ViewModel.ProjectsList.Count != 1)
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "importdiv");
                builder.OpenElement(26, "label");
                builder.AddAttribute(27, "class", "importlabel");
                builder.AddContent(28, L["Project"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(29, "\r\n                        ");
                builder.OpenComponent<TelerikDropDownList<string, string>>(30);
                builder.AddComponentParameter(31, "Data", ViewModel.ProjectsList);
                builder.AddComponentParameter(32, "Enabled", ViewModel.ProjectsList.Any());
                builder.AddComponentParameter(33, "DefaultText", ViewModel.ProjectsList.Any() ? L["SelectProject"].Value : L["NoProjectAvailable"].Value);
                builder.AddComponentParameter(34, "Id", "SelectedProject");
                builder.AddComponentParameter(35, "Width", "300px");
                builder.AddComponentParameter(36, "Value", ViewModel.SelectedProject);
                // The callback is created with this component as receiver, so after the setter
                // runs the page re-renders. That re-evaluates the Enabled conditions of the
                // dependent dropdowns below.
                builder.AddComponentParameter(37, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.SelectedProject = value));
                // ValueExpression tells the component which model property it is bound to, which
                // Blazor form validation uses to identify the field.
                builder.AddComponentParameter(38, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.SelectedProject));
                builder.CloseComponent();
                builder.CloseElement();
            }

            // Like the project selector, this is hidden when exactly one account exists. Otherwise
            // it is the second step of a chain: it is enabled only when a non-blank project is
            // selected and at least one account exists.
            if (ViewModel.AccountsList.Count != 1)
            {
                builder.OpenElement(39, "div");
                builder.AddAttribute(40, "class", "importdiv");
                builder.OpenElement(41, "label");
                builder.AddAttribute(42, "class", "importlabel");
                builder.AddContent(43, L["Account"].Value);
                builder.CloseElement();
                builder.AddMarkupContent(44, "\r\n                        ");
                builder.OpenElement(45, "div");
                builder.AddAttribute(46, "class", "k-form-field-wrap");
                builder.OpenComponent<TelerikDropDownList<string, string>>(47);
                builder.AddComponentParameter(48, "Data", ViewModel.AccountsList);
                builder.AddComponentParameter(49, "Enabled", !string.IsNullOrWhiteSpace(ViewModel.SelectedProject) && ViewModel.AccountsList.Any());
                builder.AddComponentParameter(50, "DefaultText", ViewModel.AccountsList.Any() ? L["SelectAccount"].Value : L["NoAccountsAvailable"].Value);
                builder.AddComponentParameter(51, "Id", "SelectedAccount");
                builder.AddComponentParameter(52, "Value", ViewModel.SelectedAccount);
                builder.AddComponentParameter(53, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.SelectedAccount = value));
                builder.AddComponentParameter(54, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.SelectedAccount));
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(55, "div");
            builder.AddAttribute(56, "class", "importdiv");
            builder.OpenElement(57, "label");
            builder.AddAttribute(58, "class", "importlabel");
            builder.AddContent(59, L["Workflow"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(60, "\r\n                    ");
            // The workflow selector is always rendered. It is the last step of the chain and
            // unlocks only when SelectedAccount is not blank and workflows exist. If the account
            // dropdown was hidden because there is one account, this relies on SelectedAccount
            // already holding a value.
            builder.OpenComponent<TelerikDropDownList<string, string>>(61);
            builder.AddComponentParameter(62, "Data", ViewModel.WorkflowsList);
            builder.AddComponentParameter(63, "Enabled", !string.IsNullOrWhiteSpace(ViewModel.SelectedAccount) && ViewModel.WorkflowsList.Any());
            builder.AddComponentParameter(64, "DefaultText", ViewModel.WorkflowsList.Any() ? L["SelectWorkflow"].Value : L["NoWorkflowsAvailable"].Value);
            builder.AddComponentParameter(65, "Id", "SelectedWorkflow");
            builder.AddComponentParameter(66, "Width", "300px");
            builder.AddComponentParameter(67, "Value", ViewModel.SelectedWorkflow);
            builder.AddComponentParameter(68, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.SelectedWorkflow = value));
            builder.AddComponentParameter(69, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.SelectedWorkflow));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(70, "\r\n\r\n                ");

            builder.OpenElement(71, "div");
            builder.AddAttribute(72, "class", "importdiv");
            builder.OpenElement(73, "label");
            builder.AddAttribute(74, "class", "importlabel");
            builder.AddContent(75, L["BatchDescription"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\r\n                    ");
            // Free-text batch description bound two-way to ViewModel.BatchDescription.
            builder.OpenComponent<TelerikTextBox>(77);
            builder.AddComponentParameter(78, "Class", "fieldtextbox");
            builder.AddComponentParameter(79, "Value", ViewModel.BatchDescription);
            builder.AddComponentParameter(80, "ValueChanged", EventCallback.Factory.Create<string>(this, value => ViewModel.BatchDescription = value));
            builder.AddComponentParameter(81, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.BatchDescription));
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddMarkupContent(82, "\r\n\r\n                ");

            // Renders the extra input fields from ViewModel.FieldsViewModel.
            builder.OpenComponent<Import.Components.FieldsContainerI>(83);
            builder.AddComponentParameter(84, "FieldsViewModel", ViewModel.FieldsViewModel);
            builder.CloseComponent();
            builder.AddMarkupContent(85, "\r\n\r\n                ");

            builder.OpenElement(86, "div");
            builder.AddAttribute(87, "class", "buttons");
            // This label works as the visible "Add Files" button. Its for attribute points at the
            // InputFile id below, so clicking it opens the browser's file picker. The two ids must
            // stay identical.
            builder.OpenElement(88, "label");
            builder.AddAttribute(89, "for", "uploadFiles");
            builder.AddAttribute(90, "style", "width: 300px; margin-left:auto");
            builder.AddAttribute(91, "class", "btn btnsecondary inputlabel");
            builder.AddContent(92, L["AddFiles"].Value);
            builder.CloseElement();
            builder.AddMarkupContent(93, "\r\n                    ");
            // Multiple files can be picked at once. Each change of selection is passed to
            // HandleSelectionNew, which is expected to fill FilesList.
            builder.OpenComponent<InputFile>(94);
            builder.AddComponentParameter(95, "id", "uploadFiles");
            builder.AddComponentParameter(96, "multiple", true);
            builder.AddComponentParameter(97, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, new Func<InputFileChangeEventArgs, Task>(HandleSelectionNew)));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(98, "div");
            builder.AddAttribute(99, "class", "item-importright");
            // Grid listing the files chosen for upload. It allows multi-row selection through a
            // checkbox column with select-all and in-cell editing. Paging and sorting are off, so
            // every entry in FilesList is shown in its given order. The height is tied to the
            // viewport minus the space taken by the header and controls.
            builder.OpenComponent<TelerikGrid<FileUploadItem>>(100);
            builder.AddComponentParameter(101, "Data", FilesList);
            builder.AddComponentParameter(102, "SelectionMode", GridSelectionMode.Multiple);
            builder.AddComponentParameter(103, "Height", "calc(100vh - 290px)");
            builder.AddComponentParameter(104, "Class", "bottomBorder usergrid");
            builder.AddComponentParameter(105, "EditMode", GridEditMode.Incell);
            builder.AddComponentParameter(106, "Pageable", false);
            builder.AddComponentParameter(107, "Sortable", false);
            builder.AddComponentParameter(108, "GridColumns", (RenderFragment)(columns =>
            {
                columns.OpenComponent<GridCheckboxColumn>(109);
                columns.AddComponentParameter(110, "SelectAll", true);
                columns.AddComponentParameter(111, "Title", "Select");
                columns.AddComponentParameter(112, "Width", "45px");
                columns.CloseComponent();
                columns.AddMarkupContent(113, "                    \r\n                        ");

                columns.OpenComponent<GridColumn>(114);
                columns.AddComponentParameter(115, "Field", "Name");
                columns.AddComponentParameter(116, "Title", L["FileName"].Value);
                columns.AddComponentParameter(117, "Width", "auto");
                columns.CloseComponent();
                columns.AddMarkupContent(118, "\r\n                        ");

                columns.OpenComponent<GridColumn>(119);
                // SizeString and ProgressString are display strings taken from FileUploadItem, not
                // raw numbers.
                columns.AddComponentParameter(120, "Field", "SizeString");
                columns.AddComponentParameter(121, "Title", L["FileSize"].Value);
                columns.AddComponentParameter(122, "Width", "130px;");
                columns.CloseComponent();
                columns.AddMarkupContent(123, "\r\n                        ");

                columns.OpenComponent<GridColumn>(124);
                columns.AddComponentParameter(125, "Field", "Progress");
                columns.AddComponentParameter(126, "Title", L["FileState"].Value);
                columns.AddComponentParameter(127, "Width", "200px;");
                // Custom cell for upload state. The context is cast to FileUploadItem. A status
                // bar is drawn only when Progress is greater than -1, with background and text
                // colours taken from the item. For example, Progress -1 leaves the cell empty,
                // while Progress 0 already shows a bar with the item's ProgressString.
                columns.AddComponentParameter(128, "Template", (RenderFragment<object>)(context => cell =>
                {
                    var item = context as FileUploadItem;
                    if (item.Progress > -1)
                    {
                        cell.OpenElement(129, "div");
                        cell.AddAttribute(130, "class", "statusbar");
                        cell.AddAttribute(131, "style", "width: 100%; background: " + item.ColorBg + "; color: " + item.Color + ";");
                        cell.AddContent(132, item.ProgressString);
                        cell.CloseElement();
                    }
                }));
                columns.CloseComponent();
            }));
            // Stores the rendered grid instance in GridReference so the base class can call
            // methods on it. The capture must come after all parameters of the component, because
            // the builder requires attributes before other frames. It is assigned during
            // rendering, so it is unset until the first render has run.
            builder.AddComponentReferenceCapture(133, reference => GridReference = (TelerikGrid<FileUploadItem>)reference);
            builder.CloseComponent();
            builder.AddMarkupContent(134, "\r\n\r\n                ");

            builder.OpenElement(135, "div");
            builder.AddAttribute(136, "class", "action");
            builder.OpenElement(137, "button");
            builder.AddAttribute(138, "class", "btn btnprimary below");
            // The Import button is hidden rather than removed while uploading, which keeps a
            // second upload from being started from the page. Its click runs UploadFiles.
            builder.AddAttribute(139, "hidden", ViewModel.IsUploading);
            builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(UploadFiles)));
            builder.AddMarkupContent(141, "<svg class=\"icon\"><use xlink:href=\"#icon-batchimport\"></use></svg>");
            builder.OpenElement(142, "span");
            builder.AddContent(143, L["Import"].Value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        // Closes the importcontainer div and then the outer content div opened at the start.
        builder.CloseElement();
        builder.CloseElement();
    }
}
