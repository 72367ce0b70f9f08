/*
 * Presents one workflow document in the zone selection document tree and opens its rename, tag and
 * note dialogs. The Id and captions come from the document's position in the parent batch's
 * document list; the second and third captions also use templates from the zone selection settings
 * profile. Several getters set DocProcess.SelectedDocument to this document while they compute and
 * reset it to null afterwards. Each dialog method stores a dialog view model on the parent, with a
 * close action that writes the edited value back to the document and clears the dialog.
 */
using System.Linq;
using CECommon.Structures;
using CyteNix.Data.ZoneSelection.Dialogs;
using CEActZoneSelection.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using Serilog;
using CEImport;
using CyteNix.Data.Shared.StructureViewModels;
using CECommon;
using CECommon.Settings;
using Microsoft.Extensions.Localization;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.IdentityModel.Tokens;
using CECommon.Interfaces;

namespace CyteNix.Data.ZoneSelection.StructureViewModels
{
    public partial class TreeDocumentViewModelZ : TreeDocumentViewModel
     {
        public TreeDocumentViewModelZ(WorkflowDocument doc, ZoneSelectionBatchViewModel parent,
            BaseDocumentProcess docProcess) : base(doc, parent,docProcess, null)
        {
        }

        public override string ToString() { return DocumentCaption1; }

        #region Properties

        /// <summary>
        /// Null when the base parent is not a ZoneSelectionBatchViewModel.
        /// </summary>
        private ZoneSelectionBatchViewModel Parent { get { return this.BaseParent as ZoneSelectionBatchViewModel; } }

        /// <summary>
        /// The profile is looked up on every read, using the process's config and activity settings
        /// ids; the as-cast yields null for a profile of another type.
        /// </summary>
        internal ZoneSelectionSettings Settings { get { return CEImport.Settings.ProfilesCollection.GetProfile(CEImport.Settings.ProfilesCollection.ZoneSelectionSettingsProfiles, DocProcess.ConfigId, DocProcess.ExternalActivitySettingsId) as ZoneSelectionSettings; } }

        public bool ShowAllTags { get; set; } = false;

        public override string Id
        {
            // Gives the document's 1-based position in the parent's list as text: the third
            // document gives "3", and a document not in the list gives "0".
            get { return Parent.Documents.Select(p => p.Document).ToList().IndexOf(Document) + 1 + ""; }
        }

        public override string DocumentCaption1
        {
            get
            {
                try
                {
                    // Set for the duration of the getter and reset in finally, even when building
                    // the caption throws.
                    DocProcess.SelectedDocument = Document;

                    if (string.IsNullOrWhiteSpace(Document.OriginalFileName))
                    {
                        return (Parent.Documents.Select(p => p.Document).ToList().IndexOf(Document) + 1) + " - " + Document.UserFileName;
                    }
                    // Example: position 2, UserFileName "invoice" and OriginalFileName "scan.pdf"
                    // give "2 - invoice.pdf"; without an original name no extension is appended.
                    return (Parent.Documents.Select(p => p.Document).ToList().IndexOf(Document) + 1) + " - " + Document.UserFileName + Path.GetExtension(Document.OriginalFileName);
                }
                finally
                {
                    DocProcess.SelectedDocument = null;
                }
            }
        }

        public override string DocumentCaption2
        {
            get
            {
                // This caption uses the settings' DocumentCaption1 template, filled in by
                // fieldPop.ConvertText while the document is selected; with no profile or an empty
                // template the caption is null.
                if (Settings != null && !string.IsNullOrWhiteSpace(Settings.DocumentCaption1))
                {
                    DocProcess.SelectedDocument = Document;

                    string result = fieldPop.ConvertText(Settings.DocumentCaption1, DocProcess);

                    DocProcess.SelectedDocument = null;
                    return result;
                }
                return null;
            }
        }

        public override string DocumentCaption3
        {
            get
            {
                // Uses the DocumentCaption2 template the same way; otherwise falls back to the
                // page count of the first media item, for example "3 pagina('s)".
                if (Settings != null && !string.IsNullOrWhiteSpace(Settings.DocumentCaption2))
                {
                    DocProcess.SelectedDocument = Document;

                    string result = fieldPop.ConvertText(Settings.DocumentCaption2, DocProcess);

                    DocProcess.SelectedDocument = null;
                    return result;
                }
                // The fallback, like PageCount, needs Document.Media to hold at least one entry.
                int pageCount = Document.Media[0].ValidationPages.Count;
                return $"{pageCount} pagina('s)";
            }
        }

        public string DocumentCaptionNoIndex
        {
            get
            {
                try
                {
                    DocProcess.SelectedDocument = Document;

                    if (string.IsNullOrWhiteSpace(Document.OriginalFileName))
                    {
                        return Document.UserFileName;
                    }
                    // Same name as DocumentCaption1, without the leading position.
                    return Document.UserFileName + Path.GetExtension(Document.OriginalFileName);
                }
                finally
                {
                    DocProcess.SelectedDocument = null;
                }
            }
        }

        public int PageCount { get { return Document.Media[0].ValidationPages.Count; } }

        #endregion

        #region Methods

        internal void RenameDocument()
        {
            try
            {
                // The dialog opens with the current name; the document does not change until the
                // close action runs.
                Parent.DocumentRenameDialogVm = new DocumentRenameDialogViewModel(Document.UserFileName,
                                            new Action(() =>
                                            {
                                                // The entered name is stripped of invalid file-name
                                                // characters before it replaces UserFileName.
                                                this.Document.UserFileName = removeInvalidPathChars(Parent.DocumentRenameDialogVm.UserFileName);
                                                Parent.DocumentRenameDialogVm = null;
                                                Parent.StateHasChanged(ViewRegions.Documents);
                                                Parent.StateHasChanged(ViewRegions.Dialogs);
                                            }));

                // Runs as the dialog opens, while the dialog still holds the current name.
                Log.Information("Renamedocument '{@oldname}' to '{@newname}'", new {oldname = Document.UserFileName, newname = removeInvalidPathChars(Parent.DocumentRenameDialogVm.UserFileName) });
                Log.Debug("End Renamedocument");
            }            
            catch (Exception e)
            {
                Log.Error(e, "Error renaming document");
                Parent.SendError("Message_Error_RenamingDocument");
            }
            finally
            {
                // Runs on success and on failure, so the dialogs region redraws either way.
                Parent.StateHasChanged(ViewRegions.Dialogs);
            }
        }

        /// <summary>
        /// Keeps every character not in Path.GetInvalidFileNameChars, which depends on the
        /// platform. On Windows "a/b:c" becomes "abc"; on Linux only '/' and the null character are
        /// removed, giving "ab:c". A null input throws when enumerated.
        /// </summary>
        protected string removeInvalidPathChars(string s)
        {
            string res = "";

            char[] InvalidPathChars = Path.GetInvalidFileNameChars();

            foreach (char c in s)
            {
                if (!InvalidPathChars.Contains(c))
                    res += c;
            }

            return res;
        }

        internal void ShowDocumentTag()
        {
            try
            {
                // Collects the distinct tags of all documents in the batch, compared
                // case-sensitively, and offers them as extra choices in the dialog.
                List<string> tags = new List<string>();
                foreach(TreeDocumentViewModel doc in Parent.Documents)
                {
                    foreach(string tag in doc.DocumentTags)
                    {
                        if (!tags.Contains(tag))
                            tags.Add(tag);
                    }
                }

                // Settings must be non-null here; otherwise the exception lands in the catch below
                // and an error message is sent.
                Parent.DocumentTagDialogVm = new DocumentTagDialogViewModel((CEActExtraction.Settings.ExtractionTypes.Dictionary)Settings.DocumentTagValueDictionary, Document.DocumentTags, tags, Parent.Localize,
                                            new Action(() =>
                                            {
                                                Log.Information("ShowDocumentTag '{@oldtag}' to '{@newtag}'", new { oldtag = Document.DocumentTags, newtag = Parent.DocumentTagDialogVm.Tags });
                                                // The confirmation time is cleared on every close
                                                // and set again only when this edit adds an
                                                // approval, meaning a tag starting with the approval
                                                // prefix where the old tags had none. Example: old
                                                // tags ["x"] plus a new approval tag set
                                                // DocumentTagConfirmed to now; if the old tags
                                                // already had one, it stays null.
                                                Document.DocumentTagConfirmed = null;

                                                if (!Document.DocumentTags.Any(p => p.StartsWith("goedgekeurd door", StringComparison.OrdinalIgnoreCase)))
                                                {
                                                    if (Parent.DocumentTagDialogVm.Tags.Any(p => p.StartsWith("goedgekeurd door", StringComparison.OrdinalIgnoreCase)))
                                                    {
                                                        string approver = Parent.DocumentTagDialogVm.Tags.First(p => p.StartsWith("goedgekeurd door", StringComparison.OrdinalIgnoreCase));
                                                        Document.DocumentTagConfirmed = DateTime.Now;
                                                        Log.Information($"Document '{Document.UserFileName}' approved: '{approver}'", new { approver });
                                                    }
                                                }

                                                // The document takes the dialog's list itself, not a
                                                // copy.
                                                Document.DocumentTags = Parent.DocumentTagDialogVm.Tags;

                                                Parent.DocumentTagDialogVm = null;

                                                Parent.StateHasChanged(ViewRegions.All);
                                            }));
                Log.Debug("End ShowDocumentTag");
            }
            catch(Exception e)
            {
                Log.Error(e, "ShowDocumentTag error");
                Parent.SendError("Message_Error_ShowDocumentTags");
            }
            finally
            {
                Parent.StateHasChanged(ViewRegions.Dialogs);
            }
        }

        internal override void ShowDocumentNote()
        {
            try
            {
                // The dialog gets the current note; the close action copies the edited note back
                // and redraws the documents and dialogs regions.
                Parent.DocumentNoteDialogVm = new DocumentNoteDialogViewModel(Document.Note,
                                            new Action(() =>
                                            {
                                                Document.Note = Parent.DocumentNoteDialogVm.Note;
                                                Parent.DocumentNoteDialogVm = null;
                                                Parent.StateHasChanged(ViewRegions.Documents);
                                                Parent.StateHasChanged(ViewRegions.Dialogs);
                                            }));

                    Log.Information("ShowDocumentNote '{@oldnote}' to '{@newnote}'", new { oldnote = Document.Note, newnote = Parent.DocumentNoteDialogVm.Note });
                    Log.Debug("End ShowDocumentNote");
            }
            catch (Exception e)
            {
                Log.Error(e, "ShowDocumentNote error");
                Parent.SendError("Message_Error_ShowDocumentNote");
            }
            finally
            {
                // Redraws the dialogs region whether or not the dialog was created.
                Parent.StateHasChanged(ViewRegions.Dialogs);
            }
        }

        #endregion
    }
}
