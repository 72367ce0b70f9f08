// Stand-in for the maker's CECommon library (not served here): the document process, extraction result and alternative interfaces, written from their callers in src/.
using CECommon.Structures;
using CEActExtraction.Settings;

namespace CECommon.Interfaces
{
    /// <summary>
    /// One candidate value of an extraction result, with the OCR line it was read from.
    /// </summary>
    public partial interface IAlternative
    {
        string Value { get; set; }
        string DisplayValue { get; set; }
        string DescriptionValue { get; set; }
        OcrLine Line { get; set; }
        int PageIndex { get; set; }
        int MediaIndex { get; set; }
        double Confidence { get; set; }
        string RecordIndex { get; set; }
        Guid RecordDatabaseId { get; set; }
        string ErrDescription { get; set; }
        bool? IsValidationRuleValid { get; set; }
        bool IsValidationModified { get; set; }
        bool IsValidationConfirmed { get; set; }
        bool IsValidationAlwaysValid { get; set; }
        bool IsValidationZoneInvalid { get; set; }
        bool IsValidationValid { get; }
    }

    /// <summary>
    /// The value found for one extraction field, its alternatives and its validation state.
    /// </summary>
    public partial interface IExtractionResult
    {
        ExtractionField ExtractionField { get; set; }
        List<IAlternative> Alternatives { get; set; }
        string Value { get; set; }
        string DisplayValue { get; }
        string ErrDescription { get; }
        TrainingStates TrainingState { get; set; }
        bool IsValidationValid { get; }
        bool IsValidationConfirmed { get; set; }
        bool IsValidationModified { get; set; }
        bool IsValidationForced { get; set; }
        bool IsValidationFieldIgnored { get; set; }
        bool IsValidationAlwaysValid { get; set; }
        bool IsValidationFieldRequired { get; set; }
        bool IsValidationConfirmUntrained { get; set; }
        bool IsValidationFieldRefreshRequired { get; set; }
    }

    public interface IExtractionResults
    {
        List<IExtractionResult> Results { get; }
    }

    /// <summary>
    /// A batch as the scripts and the field panels see it.
    /// </summary>
    public interface IDocumentProcess
    {
        Guid Id { get; }
        ExtractionResults ExtractionResults { get; }
        List<CEActRouting.Settings.Project> StoredProjects { get; }
        Dictionary<string, Translation> Translations { get; }
    }

    public interface IValidationRuleResult
    {
        bool IsValidAll { get; }

        string ErrDescription { get; }
    }

    /// <summary>
    /// A rule over several fields of a document (or a row of a table when tableRowIndex is set).
    /// </summary>
    public interface IValidationRuleMulti
    {
        IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int alternativeIndex,
            IProgress<ProgressMessage> progress, CancellationToken ct, CEActValidation.Settings.ValidationSettings settings, int tableRowIndex = -1);
    }
}
