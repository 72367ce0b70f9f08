// Stand-in for the maker's CEActExtraction library (not served here): the text search locator (FormatLocator with
// its Pattern and Region) that zone selection's content search and extrapolation run over a document's OCR words,
// and the dictionaries of a zone selection profile, written from their callers in src/. Only fixed text is searched.
using CECommon.Interfaces;
using CECommon.Structures;

namespace CECommon.Interfaces
{
    public enum LocatorOcrTypes
    {
        None,
        Line,
    }
}

namespace CEActExtraction.Settings.ExtractionTypes
{
    /// <summary>
    /// What to look for: SearchPattern after dropping IgnoreChars (and spaces with IgnoreSpaces), case ignored with
    /// IgnoreCase; WholeWord matches whole words of a line only, otherwise any part of a line.
    /// </summary>
    public class Pattern
    {
        public Pattern(bool isActive)
        {
        }

        public string SearchPattern { get; set; }

        public bool IgnoreCase { get; set; }

        public string IgnoreChars { get; set; } = "";

        public bool IsFixedText { get; set; }

        public bool WholeWord { get; set; }

        public bool IgnoreSpaces { get; set; }

        internal string Clean(string text)
        {
            var kept = text.Where(c => !IgnoreChars.Contains(c) && !(IgnoreSpaces && char.IsWhiteSpace(c))).ToArray();
            return IgnoreCase ? new string(kept).ToLowerInvariant() : new string(kept);
        }
    }

    /// <summary>
    /// SearchablePages: the 1-based page numbers searched, separated by commas; empty for every page.
    /// </summary>
    public class Region
    {
        public string SearchablePages { get; set; } = "";
    }

    public class FormatLocator
    {
        public bool UseFirstAvailableOcrResult { get; set; }

        public LocatorOcrTypes LocatorOcrType { get; set; }

        public List<Pattern> Patterns { get; set; } = new() { new Pattern(true) };

        public Region Region { get; set; } = new();

        /// <summary>
        /// Every hit of the first pattern in the documents' OCR words (media with OcrResults loaded), page by page:
        /// an alternative holding the words found (the OCR words themselves), their text, page and medium.
        /// </summary>
        public List<IAlternative> Execute(object context, List<WorkflowDocument> documents, int alternativeIndex, IProgress<ProgressMessage> progress,
            CancellationToken ct, bool isTraining, string filter = ".*", object settings = null, bool isTest = false)
        {
            var pattern = Patterns[0];
            string wanted = pattern.Clean(pattern.SearchPattern ?? "");
            var pages = Region.SearchablePages.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p) - 1).ToList();
            var hits = new List<IAlternative>();
            if (wanted.Length == 0)
            {
                return hits;
            }
            foreach (var document in documents)
            {
                for (int m = 0; m < document.Media.Count; m++)
                {
                    var ocr = document.Media[m].OcrResults?.FirstOrDefault();
                    foreach (var page in ocr?.Pages.Where(p => !pages.Any() || pages.Contains(p.PageIndex)).OrderBy(p => p.PageIndex) ?? Enumerable.Empty<OcrPage>())
                    {
                        ct.ThrowIfCancellationRequested();
                        foreach (var line in page.Lines)
                        {
                            for (int i = 0; i < line.Words.Count; i++)
                            {
                                for (int j = i; j < line.Words.Count; j++)
                                {
                                    var words = line.Words.GetRange(i, j - i + 1);
                                    string text = string.Join(" ", words.Select(p => p.Text));
                                    string found = pattern.Clean(text);
                                    if (pattern.WholeWord ? found == wanted : found.Contains(wanted))
                                    {
                                        hits.Add(new Alternative { Value = text, Line = new OcrLine { Words = words }, PageIndex = page.PageIndex, MediaIndex = m });
                                        break;
                                    }
                                    if (found.Length >= wanted.Length)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return hits;
        }
    }

    /// <summary>
    /// A list of keys read from FileName, a text file next to the project file (one key a line), by LoadDataList.
    /// </summary>
    public class Dictionary
    {
        public Guid ProjectId { get; set; }

        public string FileName { get; set; }

        public List<DictionaryData> DictionaryDataList { get; set; } = new();

        public void LoadDataList()
        {
            if (DictionaryDataList.Any())
            {
                return;
            }
            string folder = Path.GetDirectoryName(CEActRouting.Settings.ProjectsCollection.GetItem(ProjectId).ProjectPath);
            DictionaryDataList = File.ReadAllLines(Path.Combine(folder, FileName)).Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => new DictionaryData(p.Trim())).ToList();
        }

        public void UnloadDatabase()
        {
            DictionaryDataList = new();
        }
    }
}
