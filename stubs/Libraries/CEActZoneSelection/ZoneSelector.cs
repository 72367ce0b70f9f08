// Stand-in for the maker's CEActZoneSelection library (not served here): ZoneSelector's page image rendering, written
// from its callers in src/. PDF pages are not rendered here: a page's image is taken as the largest JPEG image
// embedded in it, as scanned PDFs hold one.
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace CEActZoneSelection
{
    public class ZoneSelector
    {
        public ZoneSelector(IProgress<CECommon.Structures.ProgressMessage> progress, int index, CancellationToken ct)
        {
        }

        /// <summary>
        /// Writes the image of the PDF's page (0-based) to imageFile and returns imageFile.
        /// </summary>
        public string GenerateHighQualityImage(string pdfFile, string imageFile, int pageIndex)
        {
            using var document = PdfReader.Open(pdfFile, PdfDocumentOpenMode.Import);
            var xObjects = document.Pages[pageIndex].Resources.Elements.GetDictionary("/XObject");
            var image = xObjects?.Elements.Values.Select(p => (p as PdfReference)?.Value as PdfDictionary)
                .Where(p => p?.Elements.GetName("/Subtype") == "/Image" && p.Elements.GetName("/Filter") == "/DCTDecode")
                .OrderByDescending(p => p.Stream.Value.Length).FirstOrDefault();
            if (image == null)
            {
                throw new NotSupportedException("The page holds no JPEG image; PDF pages are not rendered here");
            }
            File.WriteAllBytes(imageFile, image.Stream.Value);
            return imageFile;
        }
    }
}
