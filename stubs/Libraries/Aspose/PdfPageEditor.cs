// Stand-in for Aspose.Pdf (not served here; a paid licence): Facades.PdfPageEditor rotating pages, handed on to PDFsharp.
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace Aspose.Pdf.Facades
{
    public sealed class PdfPageEditor : IDisposable
    {
        private PdfDocument document;

        // 1-based page numbers; none means every page.
        public int[] ProcessPages { get; set; }

        // Degrees added to each processed page's rotation, so the PDF keeps in step with its rotated page image.
        public int Rotation { get; set; }

        public void BindPdf(string inputFile)
        {
            document = PdfReader.Open(new MemoryStream(File.ReadAllBytes(inputFile)), PdfDocumentOpenMode.Modify);
        }

        public void Save(string outputFile)
        {
            foreach (int number in ProcessPages ?? Enumerable.Range(1, document.PageCount).ToArray())
            {
                PdfPage page = document.Pages[number - 1];
                page.Rotate = ((page.Rotate + Rotation) % 360 + 360) % 360;
            }
            document.Save(outputFile);
        }

        public void Dispose() => document?.Dispose();
    }
}
