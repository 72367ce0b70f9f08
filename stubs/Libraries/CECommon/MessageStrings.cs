// Stand-in for the maker's CECommon library (not served here): the message keys, written from their callers in src/.
namespace CECommon
{
    public enum MessageStrings
    {
        Document_Val_Content,
    }
}
