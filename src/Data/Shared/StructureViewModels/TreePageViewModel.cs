/*
 * Represents one validation page of a medium in the document tree. The page number comes from the
 * page's current position in the medium's ValidationPages list. The thumbnail is loaded lazily as
 * a base64 data URI, and the image dimensions are recorded while it is read. RunContext maps a
 * command string to the page removal and split methods, and Dispose drops the medium, page and
 * parent references.
 */
using CECommon.Settings;
using CECommon.Structures;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace CyteNix.Data.Shared.StructureViewModels
{
    public class TreePageViewModel : TreeBaseViewModel, IDisposable
    {
        public Dictionary<Guid, OcrPage> StoredOcrPages { get; } = new Dictionary<Guid, OcrPage>();

        public TreePageViewModel(Medium medium, ValidationPage page, TreeDocumentViewModel parent)
        {
            Medium = medium;
            Page = page;
            Parent = parent;
        }

        internal TreeDocumentViewModel Parent { get; set; }

        /// <summary>
        /// One-based label taken from the list position. Index 0 gives "1", and a page missing from
        /// the list (index -1) gives "0".
        /// </summary>
        public string Name
        {
            get
            {
                return (PageIndex+1).ToString();
            }
        }

        public bool IsSelected { get; set; }

        public string PdfPage { get; set; }

        public Medium Medium { get; set; }

        public ValidationPage Page { get; set; }

        public int PageIndex { get {
                return this.Medium.ValidationPages.IndexOf(Page);
            } }

        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }

        private string pageBase64;

        /// <summary>
        /// Cached after the first successful read. With no thumbnail path it returns null and tries
        /// again on the next access. ImageWidth and ImageHeight are filled in only by this read.
        /// The data URI is always labelled image/jpg, whatever format the file is.
        /// </summary>
        public string PageBase64
        {
            get
            {
                if (string.IsNullOrWhiteSpace(pageBase64))
                {
                    if (!string.IsNullOrWhiteSpace(Page.Thumbnail))
                    {
                        using (var imageFile = File.OpenRead(Page.Thumbnail))
                        {
                            // Decoding here only obtains the dimensions; image data validation is
                            // turned off for this step.
                            using (var i = Image.FromStream(imageFile, false, false))
                            {
                                ImageWidth = i.Width;
                                ImageHeight = i.Height;
                            }

                            // Image.FromStream has moved the stream position, so the stream is
                            // rewound before the raw bytes are read.
                            imageFile.Seek(0, SeekOrigin.Begin);
                            var bytes = new byte[imageFile.Length];
                            imageFile.Read(bytes, 0, bytes.Length);
                            imageFile.Close();
                            pageBase64 = string.Format("data:image/jpg;base64,{0}", Convert.ToBase64String(bytes));
                        }
                    }
                    else
                    {
                        return null;
                    }
                }

                return pageBase64;
            }
        }

        private void RemovePage(bool isConfirmed)
        {
        }

        private void SplitDocument(bool clearFields)
        {
        }

        #region IDisposable Support
        /// <summary>
        /// Repeat calls return early, and only the disposing path clears the references.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Medium = null;
                Page = null;
                Parent = null;
            }

            isDisposed = true;
        }
        #endregion

        internal void RunContext(string param)
        {
            // Matching is case-insensitive, so "remove" works too. Unknown commands are ignored,
            // and a null param throws NullReferenceException.
            switch (param.ToUpper())
            {
                case "REMOVE":
                    RemovePage(false);
                    break;
                case "SPLITFIELDCOPY":
                    SplitDocument(false);
                    break;
                case "SPLITFIELDCLEAR":
                    SplitDocument(true);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears the Line of every alternative whose MediaIndex matches, across all extraction
        /// results of the document.
        /// </summary>
        private void ClearAlternativeZones(WorkflowDocument doc, int mediaIndex)
        {
            foreach (CECommon.Interfaces.IExtractionResult r in doc.ExtractionResults.Results)
            {
                foreach (CECommon.Interfaces.IAlternative a in r.Alternatives)
                {
                    if (a.MediaIndex == mediaIndex) { a.Line = null; };
                }
            }
        }
    }
}
