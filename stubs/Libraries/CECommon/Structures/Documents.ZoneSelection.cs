// Stand-in for the maker's CECommon library (not served here): the zone selection members of the batch, page,
// alternative and OCR types, page comments and dictionary entries, written from their callers in src/.
using CECommon.Interfaces;
using Newtonsoft.Json;

namespace CECommon.Structures
{
    public partial class WorkflowDocument
    {
        [JsonIgnore]
        public bool IsZoneSelectionPagesConfirmed => Media.All(p => p.IsZoneSelectionPagesConfirmed);

        /// <summary>
        /// When the document was last approved through its tags.
        /// </summary>
        public DateTime? DocumentTagConfirmed { get; set; }

        /// <summary>
        /// Forgets what was read on the medium's page (pageIndex): its OCR words and the zones (alternatives) on it.
        /// </summary>
        public void ClearPage(Medium medium, int pageIndex)
        {
            int mediaIndex = Media.IndexOf(medium);
            medium.OcrResults?.SelectMany(p => p.Pages).Where(p => p.PageIndex == pageIndex).ToList().ForEach(p => p.Words.Clear());
            ExtractionResults.Results.ForEach(r => r.Alternatives.RemoveAll(p => p.MediaIndex == mediaIndex && p.PageIndex == pageIndex && p.Line != null));
        }
    }

    public partial class Medium
    {
        [JsonIgnore]
        public bool IsZoneSelectionPagesConfirmed => ValidationPages.All(p => p.IsZoneSelectionConfirmed);
    }

    public partial class ValidationPage
    {
        public List<ValidationPageComment> Comments { get; set; } = new();
    }

    /// <summary>
    /// A note on a page, at Left/Top as fractions of the page.
    /// </summary>
    public class ValidationPageComment
    {
        public Guid Id { get; set; } = Guid.NewGuid();

        public string Text { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? Created { get; set; }
    }

    public partial class Alternative
    {
        [JsonIgnore]
        public OcrLine line => Line;

        [JsonIgnore]
        public int PageIndexViewer => PageIndex + 1;

        /// <summary>
        /// A zone made of parts of several lines (a merge or a drawn box) keeps its size when words are taken out.
        /// </summary>
        public bool ForcePreventZoneRemovalShrink { get; set; }
    }

    public partial class OcrWord
    {
        public double Confidence { get; set; }
    }

    public partial class OcrLine
    {
        [JsonIgnore]
        public double Right => Left + Width;

        [JsonIgnore]
        public double Bottom => Top + Height;
    }

    public partial class OcrPage
    {
        /// <summary>
        /// The page's words as lines: a word joins the line whose first word's height holds the word's middle; lines
        /// top down, words left to right.
        /// </summary>
        [JsonIgnore]
        public List<OcrLine> Lines
        {
            get
            {
                var lines = new List<OcrLine>();
                foreach (var word in Words.OrderBy(p => p.Top))
                {
                    double middle = word.Top + word.Height / 2;
                    var line = lines.FirstOrDefault(p => p.Words[0].Top <= middle && p.Words[0].Bottom >= middle);
                    if (line == null)
                    {
                        lines.Add(line = new OcrLine());
                    }
                    line.Words.Add(word);
                }
                lines.ForEach(p => p.Words.Sort((a, b) => a.Left.CompareTo(b.Left)));
                return lines;
            }
        }
    }

    public class DictionaryData
    {
        public DictionaryData()
        {
        }

        public DictionaryData(string key)
        {
            Key = key;
        }

        public string Key { get; set; }

        /// <summary>
        /// The value stored for the key, when it differs from the key.
        /// </summary>
        public string ReplaceValue { get; set; }
    }
}

namespace CECommon.Interfaces
{
    public partial interface IAlternative
    {
        int PageIndexViewer { get; }

        bool ForcePreventZoneRemovalShrink { get; set; }
    }

    public partial interface IExtractionResult
    {
        int ValidationMinConfidenceUpper { get; set; }

        int ValidationMinConfidenceLower { get; set; }
    }
}
