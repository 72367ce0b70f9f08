/*
 * Describes the matches of a content search on one page of one document: zero-based document and
 * page indexes, the matched alternatives and the owning document. The viewer properties turn the
 * indexes into one-based text and the match count into a string for display. Dispose drops the
 * document and clears the alternatives once.
 */
using CECommon;
using CECommon.Structures;
using Serilog;
using System;
using System.Collections.Generic;

namespace CyteNix.Data.ZoneSelection
{
    public class ContentSearchResult : IDisposable
    {
        private bool isDisposed;

        public ContentSearchResult(int docIndex, int pageIndex)
        {
            this.DocIndex = docIndex;
            this.PageIndex = pageIndex;
            this.Alternatives = new List<Alternative>();
        }

        public int DocIndex { get; set; }
        public int PageIndex { get; set; }
        public string DocIndexViewer
        {
            get
            {
                // Example: DocIndex 0 shows as "1".
                return (this.DocIndex + 1).ToString();
            }
        }
        public string PageIndexViewer
        {
            get
            {
                return (this.PageIndex + 1).ToString();
            }
        }
        public string Occurences
        {
            get
            {
                return this.Alternatives.Count.ToString();
            }
        }

        public List<Alternative> Alternatives { get; set; }

        public WorkflowDocument Document { get; set; }

        /// <summary>
        /// Returns " green" when that page of the document's first medium is marked as
        /// zone-selection confirmed, else an empty string.
        /// </summary>
        public string ColorClass
        {
            get
            {
                // A missing document, no media or a page index out of range yields no class
                // instead of an exception, so this getter never throws.
                try
                {
                    if (this.Document.Media[0].ValidationPages[this.PageIndex].IsZoneSelectionConfirmed)
                        return " green";
                    return "";
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        public void Dispose()
        {
            Log.Debug("Disposing ContentSearchResult");
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing ContentSearchResult {disposing}", disposing);

            if (this.isDisposed)
            {
                return;
            }

            if (disposing)
            {
                this.Document = null;

                if (this.Alternatives != null)
                {
                    this.Alternatives.Clear();
                    this.Alternatives = null;
                }
            }

            isDisposed = true;
        }
    }
}
