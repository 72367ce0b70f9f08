// Stand-in for the maker's CEImport library (not served here): WorkflowDocument and Medium (namespace CECommon.Structures, as their callers use them), written from their callers in src/.
namespace CECommon.Structures
{
    /// <summary>
    /// A document of a batch and the files (media) it is made of.
    /// </summary>
    public partial class WorkflowDocument
    {
        public WorkflowDocument()
        {
        }

        public WorkflowDocument(string originalFileName, Medium medium)
        {
            OriginalFileName = originalFileName;
            Media.Add(medium);
        }

        public string OriginalFileName { get; set; }

        public List<Medium> Media { get; set; } = new();
    }

    /// <summary>
    /// A file on disk.
    /// </summary>
    public partial class Medium
    {
        public Medium()
        {
        }

        public Medium(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; set; }
    }
}
