// Stand-in for the maker's CEActExtraction library (not served here): the extraction engine, written from its callers in
// src/. A plain engine: a field's value is the word that follows the field's name (with or without a colon) in the
// document's OCR text.
using CECommon.Structures;
using CEActExtraction.Settings;
using CEImport;

namespace CEActExtraction
{
    public class Extractor
    {
        public Extractor(IProgress<ProgressMessage> progress, int processId, CancellationToken cancellationToken)
        {
        }

        public bool IgnoreScripts { get; set; }

        /// <summary>
        /// Fills each of the settings' fields that the document has no value for.
        /// </summary>
        public void ExtractFieldsDocument(BaseDocumentProcess docProcess, WorkflowDocument document, ExtractionSettings settings, FieldPopulator populator)
        {
            var words = document.Media.Where(m => m.OcrResults != null).SelectMany(m => m.OcrResults).SelectMany(r => r.Pages).SelectMany(p => p.Words).ToList();
            foreach (var field in settings.ExtractionFields)
            {
                var result = document.ExtractionResults.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(field.Name, StringComparison.OrdinalIgnoreCase));
                if (result == null || result.Alternatives.Any(p => !string.IsNullOrEmpty(p.Value)))
                {
                    continue;
                }
                int i = words.FindIndex(w => w.Text.TrimEnd(':').Equals(field.Name, StringComparison.OrdinalIgnoreCase));
                if (i >= 0 && i + 1 < words.Count)
                {
                    result.Alternatives.Clear();
                    result.Alternatives.Add(new Alternative { Value = words[i + 1].Text, PageIndex = words[i + 1].PageIndex, IsValidationModified = true });
                }
            }
        }
    }
}

namespace CEActExtraction.Settings
{
    public class ExtractionSettings
    {
        public List<ExtractionField> ExtractionFields { get; set; } = new();
    }
}
