/*
 * Represents one workflow document as a node in the document-review tree. Its three captions come
 * from caption templates in DocReviewSettings, with built-in fallbacks. It also opens the document
 * properties dialog, whose callbacks either save the note or merge the document into the previous
 * one. Settings is read with an as-cast, so it is null when the profile is not DocReviewSettings,
 * and then simpler captions are used.
 */
using CECommon.Structures;
using System;
using CyteNix.Data.Shared.StructureViewModels;
using CEScriptObjects;
using CECommon.Interfaces;
using CEImport;
using Serilog;
using CyteNix.Data.DocReview.Dialogs;
using CECommon;
using System.IO.Compression;
using System.Collections.Generic;
using Microsoft.JSInterop;
using System.Linq;
using CyteNix.Data.Shared;
using CECommon.Settings;
using Microsoft.Extensions.Configuration;
using CEActDocReview.Settings;
using CEActDocReview;

namespace CyteNix.Data.DocReview.StructureViewModels
{
    public class TreeDocumentViewModelD : TreeDocumentViewModel
    {
        public TreeDocumentViewModelD(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings)
            : base(doc, parent, docProcess, settings) { }
        internal DocReviewBatchViewModel Parent => BaseParent as DocReviewBatchViewModel;
        internal DocReviewSettings Settings => BaseSettings as DocReviewSettings;

        /// <summary>
        /// Validity must be exactly true, while confirmation only has to be something other than
        /// false.
        /// </summary>
        public bool IsDocReviewValid { get { return Document.IsDocReviewValid == true && Document.IsDocReviewConfirmed != false; } }

        /// <summary>
        /// The template is resolved while the document is temporarily set as
        /// DocProcess.SelectedDocument, and the selection is cleared afterwards. Without
        /// DocReviewSettings, the caption is the 1-based position in CurrentExportDocuments
        /// followed by the type names: the third document with types A and B gives "3 - A, B", and
        /// a document missing from that list shows 0.
        /// </summary>
        public override string DocumentCaption1
        {
            get
            {
                if (Settings != null)
                {
                    this.DocProcess.SelectedDocument = this.Document;
                    string s = "";
                    if (!string.IsNullOrWhiteSpace(this.Settings.DocumentCaption1))
                        s = this.fieldPop.ConvertText(this.Settings.DocumentCaption1, this.DocProcess);
                    else
                        s = this.Document.UserFileName;
                    this.DocProcess.SelectedDocument = null;
                    return s;
                }
                else
                    return (this.DocProcess.CurrentExportDocuments.IndexOf(this.Document) + 1).ToString() + " - " + string.Join(", ", this.Document.DocumentTypes.Select(p => p.DisplayName));
            }
        }
        public override string DocumentCaption2
        {
            get
            {
                // The same temporary selection pattern as the first caption applies here. The
                // fallback joins the type display names with semicolons.
                if (Settings != null)
                {
                    this.DocProcess.SelectedDocument = this.Document;
                    string s = "";
                    if (!string.IsNullOrWhiteSpace(this.Settings.DocumentCaption2))
                        s = this.fieldPop.ConvertText(this.Settings.DocumentCaption2, this.DocProcess);
                    else
                        s = string.Join("; ", this.Document.DocumentTypes.Select(p => p.DisplayName));
                    this.DocProcess.SelectedDocument = null;
                    return s;
                }
                else
                    return null;
            }
        }
        public override string DocumentCaption3
        {
            get
            {
                // The fallback puts the page count of the first media entry into the translated
                // Document_CaptionPages text, so the document needs at least one media entry.
                if (Settings != null)
                {
                    this.DocProcess.SelectedDocument = this.Document;
                    string s = "";
                    if (!string.IsNullOrWhiteSpace(this.Settings.DocumentCaption3))
                        s = this.fieldPop.ConvertText(this.Settings.DocumentCaption3, this.DocProcess);
                    else
                        s = string.Format(this.Parent.GetTranslation("Document_CaptionPages"), Document.Media[0].ValidationPages.Count);
                    this.DocProcess.SelectedDocument = null;
                    return s;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Lets the base tree create child nodes of this derived type.
        /// </summary>
        protected override TreeDocumentViewModel CreateTreeDocument(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess,
         SettingsProfile settings)
         => new TreeDocumentViewModelD(doc, parent, docProcess, settings);

        protected internal override void ShowDocumentProps()
        {
            try
            {
                List<string> lst = new List<string>();
                foreach (var doc in DocProcess.CurrentAssignedDocumentTypes)
                    lst.Add(doc.Name);
                lst.Sort();

                // The first callback saves the edited note, closes the dialog and redraws the
                // document list. The second merges this document into the previous one and
                // refreshes every field.
                Parent.DocumentPropsDialogVm = new DocumentPropsDialogViewModelD(Document.Note,
                () =>
                {
                    Document.Note = Parent.DocumentPropsDialogVm.Note;
                    Parent.DocumentPropsDialogVm = null;
                    Parent.StateHasChanged(ViewRegions.Documents);
                },
                () =>
                {
                    MergeToPrevious();
                    Parent.FieldsViewModel.RefreshAllFields();
                }
                );
                Log.Information("ShowDocumentProps '{@oldnote}' to '{@newnote}'", (Document.Note, Parent.DocumentPropsDialogVm.Note));
                Parent.StateHasChanged(ViewRegions.Dialogs);
                Log.Debug("End ShowDocumentProps");
            }
            catch (Exception exp)
            {
                // Failures are logged and shown to the user as Message_Error_ShowDocumentNote
                // instead of propagating.
                Log.Error(exp, "ShowDocumentProps error");
                Parent.SendError("Message_Error_ShowDocumentNote", null, "");
            }
        }
    }
}
