// Stand-in for the maker's CECommon library (not served here): the document review state of a document, written from its callers in src/.
namespace CECommon.Structures
{
    public partial class WorkflowDocument
    {
        /// <summary>
        /// The review error shown for the document; null when there is none.
        /// </summary>
        public ErrorNotification DocReviewErrDesc { get; set; }

        /// <summary>
        /// Whether the document's fields passed review the last time its settings checked it; null before.
        /// </summary>
        public bool? IsDocReviewValid { get; set; }
    }

    /// <summary>
    /// A message key and the values formatted into it.
    /// </summary>
    public class ErrorNotification
    {
        public ErrorNotification(string message, params object[] parameters)
        {
            Message = message;
            Params = parameters.Length > 0 ? parameters : null;
        }

        public string Message { get; set; }

        public object[] Params { get; set; }
    }
}
