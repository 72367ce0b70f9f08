// Stand-in for the maker's CEActExtraction library (not served here): the confidence limits of an extraction result
// that zone selection colours and clears zones by, written from their callers in src/. They are stored with the batch.
namespace CEActExtraction.Settings
{
    public partial class ExtractionResult
    {
        public int ValidationMinConfidenceUpper { get; set; }

        public int ValidationMinConfidenceLower { get; set; }
    }
}
