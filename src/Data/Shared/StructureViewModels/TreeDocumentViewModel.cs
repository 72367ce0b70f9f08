/*
 * Wraps one WorkflowDocument as an entry in a batch's document tree. It exposes the document's
 * note, tags, exclusion and bulk-selection state, and builds a CSS class string from the active
 * and search-match flags. The editing operations are exclude or restore, merge into the previous
 * entry, duplicate and remove. They work on the parent batch view model's Documents list and
 * CurrentDocument, ask for confirmation through its ModalService, show its spinner while they run,
 * and report failures through its SendError. Subclasses supply the captions, the properties
 * display and the factory used when duplicating.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CECommon;
using CECommon.Settings;
using CECommon.Structures;
using CEImport;
using CEScriptObjects;
using CyteNix.Pages;
using Serilog;
using MatBlazor;
using Microsoft.AspNetCore.Components;

namespace CyteNix.Data.Shared.StructureViewModels
{
    public abstract class TreeDocumentViewModel : IDisposable
    {
        /// <summary>
        /// Created in the constructor and set to null on dispose; subclasses reach it because it is
        /// protected.
        /// </summary>
        protected CEImport.FieldPopulator fieldPop;

        public TreeDocumentViewModel(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings)
        {
            this.DocProcess = docProcess;
            this.BaseSettings = settings;
            this.Document = doc;
            this.BaseParent = parent;
            this.fieldPop = new FieldPopulator();
        }

        internal BaseBatchViewModel BaseParent { get; set; }

        protected BaseDocumentProcess DocProcess { get; set; }

        internal SettingsProfile BaseSettings { get; set; }

        /// <summary>
        /// Same value as Id, so the displayed name is the document's position in the export list
        /// and changes whenever that list is reordered.
        /// </summary>
        public string Name { get { return this.Id; } }

        public WorkflowDocument Document { get; set; }

        /// <summary>
        /// True only while the parent's documents menu is expanded and this entry is selected.
        /// </summary>
        public bool IsSelectedVisibility { get { return BaseParent.IsDocumentsMenuExpanded && IsSelected ; } }

        private bool isSearchMatchVisibility;

        public bool IsSearchMatchVisibility
        {
            get
            {
                return isSearchMatchVisibility;
            }
            set
            {
                isSearchMatchVisibility = value;
                // Both setters rebuild SelectedClass from both flags, so setting either one never
                // loses the other. For example, active and matched gives "treeview-doc-active
                // bgorange", while matched only gives " bgorange" with a leading space.
                SelectedClass = isActive ? "treeview-doc-active" : "";
                SelectedClass += isSearchMatchVisibility ? " bgorange" : "";
            }
        }

        /// <summary>
        /// Kept on the WorkflowDocument itself, so the flag stays with the document rather than
        /// with this view model instance.
        /// </summary>
        public bool IsSelectedForBulkOperation
        {
            get
            {
                return this.Document.IsSelectedForBulkOperation;
            }
            set
            {
                this.Document.IsSelectedForBulkOperation = value;
            }
        }

        public bool IsSelected { get; set; }

        private bool isActive;

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
                SelectedClass = isActive ? "treeview-doc-active" : "";
                SelectedClass += IsSearchMatchVisibility ? " bgorange" : "";
            }
        }

        public string SelectedClass { get; set; }

        public string Note
        {
            get
            {
                // A null note reads as an empty string, but the setter stores whatever it is
                // given, including null.
                return Document.Note ?? "";
            }
            set
            {
                Document.Note = value;
            }
        }

        public List<string> DocumentTags 
        { 
            get
            {
                return Document.DocumentTags;
            }
            set
            {
                Document.DocumentTags = value;
            }
        }

        public bool IsExcluded { get { return Document.DocumentState.State == DocumentState.DocumentStates.Removed; } }

        /// <summary>
        /// IndexOf gives -1 when the document is not in CurrentExportDocuments, so Id is then "-1".
        /// </summary>
        public virtual string Id { get { return DocProcess.CurrentExportDocuments.IndexOf(Document).ToString(); } }

        /// <summary>
        /// A document that has a parent id but originates from email is not counted as a child.
        /// </summary>
        public bool IsChild { get { return Document.ParentDocumentId != null && Document.OriginType != OriginTypes.Email; } }

        public abstract string DocumentCaption1 { get; }

        public abstract string DocumentCaption2 { get; }

        public abstract string DocumentCaption3 { get; }


        internal virtual void ShowDocumentNote()
        {
        }

        protected internal abstract void ShowDocumentProps();

        /// <summary>
        /// Unboxes the argument directly, so any value that is not a boxed bool throws
        /// InvalidCastException.
        /// </summary>
        internal void SetBulkOperation(object value)
        {
            bool v = (bool)value;
            this.IsSelectedForBulkOperation = v;
        }

        /// <summary>
        /// Flips the document between Removed and Accepted. Excluding marks every validation page
        /// of the first medium as zone-selection confirmed, and restoring clears that mark again.
        /// When showConfirm is true, the exclusion happens only inside the confirmation callback.
        /// Any exception is logged and reported through the parent.
        /// </summary>
        internal void ToggleExcludeDocument(bool showConfirm)
        {
            try
            {
                Log.Debug("Start ToggleExcludeDocument");

                // Er moet altijd minimaal 1 document overblijven
                if (Document.DocumentState.State != DocumentState.DocumentStates.Removed)
                {
                    var doclist = BaseParent;
                    // The count includes this document when it is Accepted. With two Accepted
                    // documents exclusion is allowed and leaves one. With only this one, the error
                    // is shown and nothing changes.
                    if (doclist.Documents.Count(p => p.Document.DocumentState.State == DocumentState.DocumentStates.Accepted) > 1)
                    {
                        if (showConfirm)
                        {
                            doclist.ModalService.ShowPopupConfirm(
                                doclist.GetTranslation("Message_RemoveDocument_Title"),
                                doclist.GetTranslation("Message_RemoveDocument_Confirm"),
                                () =>
                                {
                                    Serilog.Log.Information("Remove document '{@filename}'", new { Document.Media[0].FileName });
                                    Document.DocumentState.State = DocumentState.DocumentStates.Removed;
                                    Document.Media[0].ValidationPages.ForEach(p => p.IsZoneSelectionConfirmed = true);
                                    BaseParent.StateHasChanged(ViewRegions.All);
                                });
                        }
                        else
                        {
                            Serilog.Log.Information("Remove document '{@filename}'", new { Document.Media[0].FileName });
                            Document.DocumentState.State = DocumentState.DocumentStates.Removed;
                            Document.Media[0].ValidationPages.ForEach(p => p.IsZoneSelectionConfirmed = true);
                            BaseParent.StateHasChanged(ViewRegions.All);
                        }
                    }
                    else
                    {
                        doclist.SendError(doclist.GetTranslation("Message_Error_DeleteLastDoc"));
                    }
                    // Logged only on the exclude path; the restore path below ends without it.
                    Log.Debug("End ToggleExcludeDocument");
                }
                else
                {
                    // Restoring needs neither the count check nor a confirmation.
                    Document.DocumentState.State = DocumentState.DocumentStates.Accepted;
                    Document.Media[0].ValidationPages.ForEach(p => p.IsZoneSelectionConfirmed = false);
                    BaseParent.StateHasChanged(ViewRegions.All);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error ToggleExcludeDocument");
                BaseParent.SendError("Message_Error_RemovingDocument");
            }
        }

        /// <summary>
        /// After confirmation, appends this document's first-medium pages and OCR results to the
        /// first medium of the previous entry. It then drops this entry and selects the previous
        /// one. The PDF merge runs only outside the CEWeb assembly; the page and OCR bookkeeping
        /// runs in every case.
        /// </summary>
        protected internal virtual void MergeToPrevious()
        {
            BaseParent.ModalService.ShowPopupConfirm(
                BaseParent.GetTranslation("Confirm_MergeDocument_Title"),
                BaseParent.GetTranslation("Confirm_MergeDocument_Message"),
                () =>
                {
                    try
                    {
                        BaseParent.SpinnerService.Show(BaseParent.GetTranslation("Message_Spinner_MergingDoc"),500);
                        var doclist = BaseParent;
                        var idx = doclist.Documents.IndexOf(this);
                        // For the first entry there is nothing to merge into; returning inside the
                        // try still lets the finally block hide the spinner.
                        if (idx == 0) { return; }

                        var previousDoc = doclist.Documents[idx - 1];
                        var previousMedium = previousDoc.Document.Media[0];
                        if (Global.ExecutingAssembly != ExecutingAssembly.CEWeb)
                        {
                            new CEActValidation.Validator().MergeDocumentPdf(previousMedium, Document.Media[0]);
                        }
                        previousMedium.IsZonesUpdated = true;

                        try
                        {
                            // hack: OcrResults van source doc gebruiken
                            var ocrResults = Document.Media[0].OcrResults?.ToList();
                            {
                                // Loads this document's OCR results through the parent when they
                                // are not yet in memory, then snapshots them into a list.
                                if (ocrResults == null)
                                {
                                    doclist.LoadOcrResults(Document);
                                    ocrResults = Document.Media[0].OcrResults.ToList();
                                }

                                // Read before any pages are appended. For example, if the previous
                                // medium has 3 pages, this document's pages at indices 0 and 1
                                // become 3 and 4.
                                var pageOffset = previousMedium.PageCount;

                                // de tmp gevuld door doclist
                                doclist.LoadOcrResults(previousDoc.Document);

                                // Only OCR profiles present in both documents are merged. Profiles
                                // that exist only in this document are not carried over.
                                foreach (var res in previousMedium.OcrResults)
                                {
                                    var ref_ocr_result = ocrResults.FirstOrDefault(p => p.ProfileId == res.ProfileId);
                                    if (ref_ocr_result != null)
                                    {
                                        // The larger of the page count and the highest PageIndex.
                                        // For example, 3 pages indexed 0 to 2 give 3. An empty
                                        // Pages list makes Max throw, which aborts the merge
                                        // through the outer catch.
                                        var mp = Math.Max(res.Pages.Count, res.Pages.Max(p => p.PageIndex));

                                        ref_ocr_result.UpdatePageIndices(mp);
                                        res.Pages.AddRange(ref_ocr_result.Pages);
                                    }
                                }


                                // Writes to the export path with ".tmp" appended unless the path
                                // already ends in ".tmp". For example, "a.ocr" becomes
                                // "a.ocr.tmp", while "a.tmp" is left as is. The parent's process
                                // id is passed along.
                                Crypto.SerializeOcrResults(previousMedium.OcrResultsExportFile + (previousMedium.OcrResultsExportFile.EndsWith(".tmp") ? "" : ".tmp"), previousMedium.OcrResults, doclist.DocProcess.ProcessId);
                              
                                foreach (var page in Document.Media[0].ValidationPages)
                                {
                                    // Shifts the page objects in place, so the same instances are
                                    // then appended to the previous medium with their new indices.
                                    page.Index = page.Index + pageOffset;
                                }

                                previousMedium.ValidationPages.AddRange(Document.Media[0].ValidationPages);
                            }
                        }
                        catch (Exception ex)
                        {
                            throw;
                        }

                        // PageCount is recomputed from the combined page list rather than summed.
                        previousMedium.PageCount = previousMedium.ValidationPages.Count;
                        doclist.Documents.Remove(this);
                        // The previous entry becomes current so the selection does not point at
                        // the removed entry.
                        doclist.CurrentDocument = previousDoc;
                    }
                    catch(Exception ex)
                    {
                        // The message uses the parent's viewer index minus one rather than this
                        // entry's list position.
                        Serilog.Log.Error(ex, $"Error merging document {this.BaseParent.DocumentIndexViewer - 1} with the previous document");
                        BaseParent.SendError("Message_Error_MergeDocument");
                    }
                    finally
                    {
                        BaseParent.SpinnerService?.Hide();
                    }
                });
        }

        /// <summary>
        /// Deep-clones the document, gives the clone a new DocumentId, and wraps it through the
        /// subclass factory. Outside CEWeb, each medium's files are copied so the clone never
        /// shares files with the original. The OCR export file is copied to a GUID-named file in
        /// the same folder, and the medium file is copied to the first free "_dupN" name.
        /// </summary>
        protected internal void DuplicateDocument()
        {
            try
            {
                BaseParent.SpinnerService.Show(BaseParent.GetTranslation("Message_Spinner_Duplicating"),500);
                var copiedDoc = ObjectCopier.Clone(this.Document);
                copiedDoc.DocumentId = Guid.NewGuid();
                var newDocTreeItem = CreateTreeDocument(copiedDoc, this.BaseParent, this.DocProcess, this.BaseSettings);

                if (Global.ExecutingAssembly != ExecutingAssembly.CEWeb)
                {
                    // Copy files

                    foreach (var med in newDocTreeItem.Document.Media)
                    {
                        if (!string.IsNullOrWhiteSpace(med.OcrResultsExportFile))
                        {
                            var ocrResultsFileNew = Path.Combine(Path.GetDirectoryName(med.OcrResultsExportFile), Guid.NewGuid().ToString());
                            File.Copy(med.OcrResultsExportFile, ocrResultsFileNew);
                            med.OcrResultsExportFile = ocrResultsFileNew;
                        }

                        var i = 0;
                        // i is post-incremented, so "scan.pdf" tries "scan_dup0.pdf", then
                        // "scan_dup1.pdf" and so on until a name does not exist.
                        var f = Path.Combine(Path.GetDirectoryName(med.FileName), Path.GetFileNameWithoutExtension(med.FileName) + "_dup" + i++ + Path.GetExtension(med.FileName));
                        while (File.Exists(f))
                        {
                           f= Path.Combine(Path.GetDirectoryName(med.FileName), Path.GetFileNameWithoutExtension(med.FileName) + "_dup" + i++ + Path.GetExtension(med.FileName));
                        }
                        File.Copy(med.FileName, f);
                        med.FileName = f;
                    }
                }

                // Inserting at this entry's own index puts the copy just before the original and
                // pushes the original down one place.
                BaseParent.Documents.Insert(BaseParent.Documents.IndexOf(this), newDocTreeItem);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, $"Error duplicating document {this.BaseParent.DocumentIndexViewer - 1}");
                BaseParent.SendError("Message_Error_DuplicateDocument");
            }
            finally
            {
                BaseParent.SpinnerService?.Hide();
            }
        }

        protected abstract TreeDocumentViewModel CreateTreeDocument(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings);

        /// <summary>
        /// Unlike ToggleExcludeDocument, this takes the entry out of the list entirely. The
        /// at-least-one check runs inside the confirmation callback, against the list as it is at
        /// that moment.
        /// </summary>
        protected internal void RemoveDocument()
        {
            try
            {
                var bbvm = BaseParent;
                bbvm.ModalService.ShowPopupConfirm(
                    bbvm.GetTranslation("Message_RemoveDocument_Title"),
                    bbvm.GetTranslation("Message_RemoveDocument_Confirm"),
                    () =>
                    {
                        if (bbvm.Documents.Count > 1)
                        {
                            // When the current document is removed, selection moves to its
                            // neighbour, which is the previous one or, at index 0, the next one.
                            // This happens before removal so the list still holds both.
                            var i = bbvm.Documents.IndexOf(bbvm.CurrentDocument);
                            // When another document is current, the selection is left unchanged.
                            if (bbvm.CurrentDocument == this && i > 0)
                            {
                                bbvm.CurrentDocument = bbvm.Documents[i - 1];
                            }
                            else if (bbvm.CurrentDocument == this)
                            {
                                bbvm.CurrentDocument = bbvm.Documents[i + 1];
                            }
                            bbvm.Documents.Remove(this);
                        }
                        else
                        {
                            BaseParent.SendError("Message_Error_RemoveLastDocument");
                        }
                    });
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error removing document");
                this.BaseParent.SendError("Message_Error_RemovingDocument");
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Shared guard that makes repeated Dispose calls no-ops.
        /// </summary>
        private bool isDisposed = false; // To detect redundant calls

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is false, only the flag is set and the references are kept.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                DocProcess = null;
                Document = null;
                BaseParent = null;
                fieldPop = null;
            }

            isDisposed = true;
        }
        #endregion
    }
}
