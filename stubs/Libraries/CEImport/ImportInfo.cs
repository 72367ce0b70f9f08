// Stand-in for the maker's CEImport library (not served here): ImportInfo and ImportField, written from their callers in src/.
using CECommon;
using CECommon.Structures;

namespace CEImport
{
    /// <summary>
    /// What was taken in (a mail, a file, a batch): its header data, fields and documents.
    /// </summary>
    public class ImportInfo
    {
        public ImportInfo()
        {
        }

        public ImportInfo(ImportObjectTypes objectType)
        {
            ObjectType = objectType;
        }

        public ImportObjectTypes ObjectType { get; set; }

        public string Subject { get; set; }

        public string FolderName { get; set; }

        public string FolderNameFull { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateReceived { get; set; }

        public List<ImportField> ImportFields { get; set; } = new();

        public List<WorkflowDocument> Children { get; set; } = new();
    }

    /// <summary>
    /// A named value given with an import.
    /// </summary>
    public class ImportField
    {
        public ImportField()
        {
        }

        public ImportField(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
