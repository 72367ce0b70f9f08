// Stand-in for the maker's CECommon library (not served here): the alternative and rule result interfaces and the calling application, as the import fields use them, written from their callers in src/.
namespace CECommon.Interfaces
{
    public interface IAlternative
    {
        string Value { get; set; }

        string DisplayValue { get; set; }

        bool? IsValidationRuleValid { get; set; }

        string ErrDescription { get; set; }
    }

    public interface IValidationRuleResult
    {
        bool IsValidAll { get; }
    }
}

namespace CECommon
{
    /// <summary>
    /// The application a rule runs for.
    /// </summary>
    public enum SrcApplications
    {
    }
}
