/*
 * Holds the field view models for one document and drives navigation between zones during
 * validation. Setting Document or DocProcess, whichever FieldType names, binds the settings'
 * validation fields to the matching extraction results. The first load of each document id fires
 * the document-loaded script event through the batch parent. MoveToNextField first flags
 * overlapping zones and confirms the selected zone. It then picks the earliest unconfirmed,
 * overlapping or modified alternative by media, page, top and left, and goes to an unconfirmed
 * page, to that zone, or to the next document. CheckOverlappingZones marks alternatives whose
 * rectangles intersect on the current page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActZoneSelection.Settings;
using Serilog;

namespace CyteNix.Data.ZoneSelection.StructureViewModels
{
    public class FieldsViewModelZ : IDisposable
    {
        internal WorkflowDocument document;
        private IDocumentProcess docProcess;
        private List<FieldBaseViewModelZ> fields;
        private bool isDisposed;

        public FieldsViewModelZ(WorkflowDocument doc, ZoneSelectionSettings settings, ZoneSelectionBatchViewModel parent, FieldTypes fieldType, IDocumentProcess docProcess)
        {
            // Settings and FieldType are assigned before Document and DocProcess because those
            // setters read both.
            Settings = settings;
            FieldType = fieldType;
            Parent = parent;
            Document = doc;
            DocProcess = docProcess;
        }

        internal ZoneSelectionBatchViewModel Parent { get; set; }

        internal WorkflowDocument Document
        {
            get
            {
                return document;
            }
            set
            {
                // Reacts only to a different instance. DocumentLoadedProcessedIds makes the load
                // script run once per document id, so returning to a document already seen does
                // not fire it again.
                if (document != value)
                {
                    document = value;
                    if (FieldType == FieldTypes.Document && value != null)
                    {
                        GenerateFieldsCollection(document.ExtractionResults);
                    }
                    if (value != null && Settings is not null)
                    {
                        if (!Parent.DocumentLoadedProcessedIds.Contains(document.DocumentId))
                        {
                            Parent.DocumentLoadedProcessedIds.Add(document.DocumentId);
                            Parent.ScriptEventHelper.ProcessDocumentLoaded(value, Settings.Name);
                        }
                    }
                }
            }
        }

        public IDocumentProcess DocProcess
        {
            get
            {
                return docProcess;
            }
            set
            {
                if (docProcess != value)
                {
                    docProcess = value;
                    if (FieldType == FieldTypes.DocumentProcess && value != null)
                    {
                        GenerateFieldsCollection(docProcess.ExtractionResults);
                    }
                }
            }
        }
        public List<FieldBaseViewModelZ> Fields
        {
            get
            {
                fields ??= new();
                return fields;
            }
        }
        public ZoneSelectionSettings Settings { get; set; }
        public FieldTypes FieldType { get; set; }

        #region IDisposable
        public void Dispose()
        {
            Log.Debug("Disposing Fields");
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing Fields {disposing}", disposing);
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Goes through the Document setter, which with null only stores the value.
                Document = null;
                Settings = null;
                Fields?.ForEach(fld => fld.Dispose());
                Fields?.Clear();
                fields = null;
                Parent = null;
            }

            isDisposed = true;
        }
        #endregion IDisposable

        /// <summary>
        /// Clears Fields, then gives each configured validation field the first extraction result
        /// whose field name matches case-insensitively. Fields without a match, or every field when
        /// results is null, keep their previous result.
        /// </summary>
        internal void GenerateFieldsCollection(IExtractionResults results)
        {
            Fields.Clear();
            var valFields = Settings.DocumentValFields;
            if (results != null)
            {
                foreach (var fieldVal in valFields)
                {
                    var extractResult = results.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(fieldVal.Name, StringComparison.InvariantCultureIgnoreCase));
                    if (fieldVal != null && extractResult != null)
                    {
                        fieldVal.ExtractionResult = extractResult;
                    }
                }
            }
        }
        internal async Task MoveToNextField()
        {
            Log.Debug("Start MovetoNextfield");
            // On overlap, the current page is marked unconfirmed and an error is sent, but
            // navigation still continues below.
            if (CheckOverlappingZones())
            {
                Parent.ImageViewerViewModel.CurrentMedium.ValidationPages[Parent.ImageViewerViewModel.PageIndex].IsZoneSelectionConfirmed = false;
                Parent.SendError("Message_Error_OverlappingFields");
            }
            // The zone selected in the viewer counts as confirmed before the search for the next
            // one.
            if (Parent.ImageViewerViewModel.SelectedResizableZone is not null)
            {
                Parent.ImageViewerViewModel.SelectedResizableZone.GetCurrentAlternative().IsValidationConfirmed = true;
            }
            List<IAlternative> alternatives = new();
            foreach (IExtractionResult result in Document.ExtractionResults.Results)
            {
                // Only the first candidate of each result, in reading order, is looked at. If that
                // candidate is merely modified, its flag is cleared and the result adds nothing
                // this pass, even when later alternatives are unconfirmed.
                var alt = result.Alternatives.Where(p => p.Line is not null && (p.IsValidationConfirmed == false || p.IsValidationZoneInvalid || p.IsValidationModified)).OrderBy(p => p.MediaIndex).ThenBy(p => p.PageIndex).ThenBy(p => p.Line.Top).ThenBy(p => p.Line.Left).FirstOrDefault();
                if (alt is not null)
                {
                    if (alt.IsValidationModified is true)
                    {
                        // If validating the field shows it is modified, then set it back to not modified, but don't include it in the next fields to look at
                        alt.IsValidationModified = false;
                    }
                    else
                    {
                        alternatives.Add(alt);
                    }
                }
            }
            // The earliest candidate across all results, ordered by media, then page, then top,
            // then left.
            IAlternative nextAlt = alternatives.OrderBy(p => p.MediaIndex).ThenBy(p => p.PageIndex).ThenBy(p => p.Line.Top).ThenBy(p => p.Line.Left).FirstOrDefault();
            // Page navigation applies unless the settings disable it or all pages are confirmed.
            // First requires at least one medium with unconfirmed pages.
            if (Settings.ConfirmType != ValidationConfirmTypes.DisableNaviagtion && Document.IsZoneSelectionPagesConfirmed == false)
            {
                Medium nextMedium = Document.Media.First(p => p.IsZoneSelectionPagesConfirmed == false);
                // List index of the first unconfirmed page whose Index is at or after the viewer's
                // page, or -1 if there is none.
                var nextPage = nextMedium.ValidationPages.FindIndex(p => p.IsZoneSelectionConfirmed == false && p.Index >= Parent.ImageViewerViewModel.PageIndex);
                if (nextAlt is not null)
                {
                    // An unconfirmed page that comes no later than the next zone is visited first.
                    // For example, with the viewer on page 0, page 1 unconfirmed and the next zone
                    // on page 2, the viewer goes to page 1. With that zone on page 0 instead, 1 <=
                    // 0 fails, so the viewer goes to the zone.
                    if (Document.Media.IndexOf(nextMedium) <= nextAlt.MediaIndex)
                    {
                        if (nextPage > -1 && nextPage <= nextAlt.PageIndex)
                        {
                            Parent.ImageViewerViewModel.PageIndex = nextPage;
                        }
                        else
                        {
                            MoveToZoneSelectionZone(nextAlt);
                        }
                    }
                    else
                    {
                        MoveToZoneSelectionZone(nextAlt);
                    }
                }
                else
                {
                    // With no candidate zones left, the next unconfirmed page is shown. If no
                    // unconfirmed page remains at or after the current one, the next document is
                    // loaded.
                    if (nextPage > -1)
                    {
                        Parent.ImageViewerViewModel.PageIndex = nextPage;
                    }
                    else
                    {
                        await Parent.MoveToNextDocument();
                    }
                }
            }
            else
            {
                // With navigation disabled or all pages confirmed, the viewer goes straight to the
                // next zone. If there is none, every modified flag is cleared and the next
                // document is loaded.
                if (nextAlt is not null)
                {
                    MoveToZoneSelectionZone(nextAlt);
                }
                else
                {
                    Document.ExtractionResults.Results.Where(p => p.IsValidationModified == true).ToList().ForEach(p => p.IsValidationModified = false);
                    await Parent.MoveToNextDocument();
                }
            }
            Log.Debug("End MoveToNextField");
        }
        /// <summary>
        /// Switches the viewer to the alternative's page, then looks for the zone that wraps that
        /// exact alternative instance. If none is found, an error is logged and sent.
        /// </summary>
        private void MoveToZoneSelectionZone(IAlternative alt)
        {
            Parent.ImageViewerViewModel.PageIndex = alt.PageIndex;
            var zone = Parent.ImageViewerViewModel.Zones.FirstOrDefault(p => p.GetCurrentAlternative() == alt);
            if (zone is null)
            {
                Log.Error("Error validating field {@value}", new { value = alt.DescriptionValue });
                Parent.SendError("Message_Error_DocumentValidationFailed");
                return;
            }
        }
        internal bool CheckOverlappingZones()
        {
            // With None, the check stops here, so existing IsValidationZoneInvalid flags and the
            // viewer's zones are left as they are.
            if (Settings.ZoneOverlapRestrictionLevel == ZoneOverlapRestrictionLevels.None)
            {
                return false; //Nothing to do
            }
            Log.Debug("Start checkOverlappingzones");
            var alternatives = new List<IAlternative>();
            var fields = Settings.DocumentValFields.ToList();
            bool IsOverlap = false;

            foreach (ZoneSelectionField valField in fields)
            {
                // Settings fields are matched to results by name, ignoring case; a field without a
                // result is skipped.
                var extResult = Document.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(valField.Name, StringComparison.OrdinalIgnoreCase));
                if (extResult is null) continue;
                foreach (var alt in extResult.Alternatives.Where(p => p.Line is not null && p.Line.PageIndex == Parent.ImageViewerViewModel.PageIndex))
                {
                    // The restriction level decides which alternatives count: those at or above
                    // the field's upper confidence, those at or above its lower confidence, or all
                    // of them.
                    switch (Settings.ZoneOverlapRestrictionLevel)
                    {
                        case ZoneOverlapRestrictionLevels.OneOrMoreFieldsWithConfidence:
                            if (alt.Confidence >= valField.ValidConfidenceUpper)
                            {
                                alternatives.Add(alt);
                            }
                            break;
                        case ZoneOverlapRestrictionLevels.OneOrMoreFieldsWithValidConfidence:
                            if (alt.Confidence >= valField.ValidConfidenceLower)
                            {
                                alternatives.Add(alt);
                            }
                            break;
                        case ZoneOverlapRestrictionLevels.OneOrMoreFields:
                            alternatives.Add(alt);
                            break;
                        default:
                            break;
                    }
                }
            }
            if (alternatives.Any())
            {
                int maxMediaIndex = alternatives.Max(p => p.MediaIndex);
                // Media and pages without alternatives are skipped by the per-page filter; an
                // empty media index yields no pages.
                for (int iMedia = 0; iMedia <= maxMediaIndex; iMedia++)
                {
                    int maxPageIndex = alternatives.Where(p => p.MediaIndex == iMedia).Select(p => p.PageIndex).DefaultIfEmpty(-1).Max();
                    for (int iPage = 0; iPage <= maxPageIndex; iPage++)
                    {
                        // Order the fields by top to make it easier to find the next field
                        var items = alternatives.Where(p => p.MediaIndex == iMedia && p.PageIndex == iPage).OrderBy(p => p.Line.Top).ToList();
                        // Flags are reset before the test so a zone moved off an overlap loses its
                        // mark. Only counted alternatives are reset.
                        items.ForEach(p =>
                        {
                            p.IsValidationZoneInvalid = false;
                        }
                        );
                        for (var i = 0; i < items.Count - 1; ++i)
                        {
                            for (var j = i + 1; j < items.Count; ++j)
                            {
                                // Pairwise test on closed rectangles, so touching edges count as
                                // overlap. For example, a line spanning Left 0.1 to Right 0.3 and
                                // another spanning 0.3 to 0.5, with intersecting vertical ranges,
                                // are both marked.
                                if (items[i].Line.Left <= items[j].Line.Right &&
                                    items[i].Line.Right >= items[j].Line.Left &&
                                    items[i].Line.Top <= items[j].Line.Bottom &&
                                    items[i].Line.Bottom >= items[j].Line.Top)
                                {
                                    items[i].IsValidationZoneInvalid = true;
                                    items[j].IsValidationZoneInvalid = true;
                                    IsOverlap = true;
                                }
                            }
                        }
                    }
                }
            }
            // Viewer zones are refreshed so their colors pick up the new flags, whether or not an
            // overlap was found.
            Parent.ImageViewerViewModel.UpdateZoneSelectionZones();
            Log.Debug("End CheckOverlappingZones");
            return IsOverlap;
        }
    }
}
