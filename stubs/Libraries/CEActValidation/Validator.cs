// Stand-in for the maker's CEActValidation library (not served here): Validator, the page operations on a document's
// PDF file, written from their callers in src/ on PDFsharp. Edits are written to "<file>.tmp" (read back by later
// edits), which saving the batch puts in place of the file; media that are not PDF files are left alone.
using CECommon.Structures;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace CEActValidation
{
    public class Validator
    {
        /// <summary>
        /// Appends the pages of source to target.
        /// </summary>
        public void MergeDocumentPdf(Medium target, Medium source)
        {
            if (IsPdf(target) && IsPdf(source))
            {
                using var document = Open(target, PdfDocumentOpenMode.Modify);
                using var added = Open(source, PdfDocumentOpenMode.Import);
                foreach (var page in added.Pages)
                {
                    document.AddPage(page);
                }
                Save(document, target);
            }
        }

        /// <summary>
        /// Page numbers (1-based) as the callers give them: moving back, (n + 1, n - 1) puts page n before page n - 1;
        /// moving on, (n, n + 2) puts page n before page n + 2.
        /// </summary>
        public void MovePagesPdf(Medium medium, int first, int second)
        {
            if (IsPdf(medium))
            {
                using var document = Open(medium, PdfDocumentOpenMode.Modify);
                if (first > second)
                {
                    document.Pages.MovePage(first - 2, second - 1);
                }
                else
                {
                    document.Pages.MovePage(first - 1, second - 2);
                }
                Save(document, medium);
            }
        }

        /// <summary>
        /// Removes the page at index; returns the medium's file.
        /// </summary>
        public string UpdateDocumentPdf(Medium medium, int index)
        {
            if (IsPdf(medium))
            {
                using var document = Open(medium, PdfDocumentOpenMode.Modify);
                document.Pages.RemoveAt(index);
                Save(document, medium);
            }
            return medium.FileName;
        }

        /// <summary>
        /// Moves the pages from index on into a new file next to the source, which becomes target's file.
        /// </summary>
        public void SplitDocumentPdf(Medium source, Medium target, int index)
        {
            if (IsPdf(source))
            {
                using var document = Open(source, PdfDocumentOpenMode.Modify);
                using var import = Open(source, PdfDocumentOpenMode.Import);
                using var split = new PdfDocument();
                for (int i = index; i < import.PageCount; i++)
                {
                    split.AddPage(import.Pages[i]);
                }
                target.FileName = Path.Combine(Path.GetDirectoryName(source.FileName), Guid.NewGuid() + ".pdf.tmp");
                split.Save(target.FileName);
                while (document.PageCount > index)
                {
                    document.Pages.RemoveAt(index);
                }
                Save(document, source);
            }
        }

        private static bool IsPdf(Medium medium) => medium.FileName.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) || medium.FileName.EndsWith(".pdf.tmp", StringComparison.OrdinalIgnoreCase);

        private static string Current(Medium medium) => File.Exists(medium.FileName + ".tmp") ? medium.FileName + ".tmp" : medium.FileName;

        private static PdfDocument Open(Medium medium, PdfDocumentOpenMode mode)
        {
            using var stream = new MemoryStream(File.ReadAllBytes(Current(medium)));
            return PdfReader.Open(stream, mode);
        }

        private static void Save(PdfDocument document, Medium medium)
        {
            document.Save(medium.FileName.EndsWith(".tmp") ? medium.FileName : medium.FileName + ".tmp");
        }
    }
}
