// Stand-in for the maker's CEActExtraction library (not served here): the OMR (check mark) locator field, written from its callers in src/.
namespace CEActExtraction.Settings
{
    /// <summary>
    /// A check mark zone; its field holds ReturnValueTrue when marked and ReturnValueFalse when not.
    /// </summary>
    public partial class ZoneLocatorOmrField
    {
        public string ReturnValueTrue { get; set; }

        public string ReturnValueFalse { get; set; }
    }
}
