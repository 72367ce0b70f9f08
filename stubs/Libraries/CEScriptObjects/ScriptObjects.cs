// Stand-in for the maker's CEScriptObjects library (not served here): the script base classes a project's script
// assembly derives from, the objects scripts see, and the lookup dialogs, written from their callers in src/.
using System.Text.RegularExpressions;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.Settings.ExtractionTypes;

namespace CEScriptObjects
{
    public enum SourceApplications
    {
        Validation,
        DocReview,
        DMDataEntry,
    }

    public enum LookupDatabaseTypes
    {
        Local,
        MySql,
        MsSql,
        Sqlite,
    }

    /// <summary>
    /// A general right as scripts name it; the same values as ClaimTypesGeneral.
    /// </summary>
    public readonly struct SCClaimTypesGeneral
    {
        public SCClaimTypesGeneral(ClaimTypesGeneral value)
        {
            Value = value;
        }

        public ClaimTypesGeneral Value { get; }

        public static implicit operator ClaimTypesGeneral(SCClaimTypesGeneral claim) => claim.Value;

        public static implicit operator SCClaimTypesGeneral(ClaimTypesGeneral claim) => new(claim);
    }

    /// <summary>
    /// What every project script gets from the program before an event runs.
    /// </summary>
    public abstract class ScriptBase
    {
        public Action<string> LogMsg { get; set; }

        public Action<string> LogInfo { get; set; }

        public SourceApplications SourceApplication { get; set; }

        public string CurrentUser { get; set; }

        public Func<SCClaimTypesGeneral, bool> HasGeneralClaim { get; set; }
    }

    /// <summary>
    /// Base of a validation script class; a project overrides the events it handles. A script opens a lookup by
    /// setting LookupDialog.
    /// </summary>
    public abstract class ValidationScriptBase : ScriptBase
    {
        public SCProcess Batch { get; set; }

        public SCLookupDialog LookupDialog { get; set; }

        public virtual void Batch_Loaded(SCProcess batch)
        {
        }

        public virtual void Batch_Closed(SCProcess batch, ActivityStates state)
        {
        }

        public virtual void Document_Loaded(SCDocument document)
        {
        }

        public virtual void Document_Validated(SCDocument document)
        {
        }

        public virtual void Document_BeforeReclassified(SCDocument document, string newType, ref bool cancel)
        {
        }

        public virtual void Document_AfterReclassified(SCDocument document, string oldType)
        {
        }

        public virtual void Document_AfterSplit(SCDocument newDocument, SCDocument oldDocument, bool isClear)
        {
        }

        public virtual void Button_Clicked(SCDocument document, string buttonName)
        {
        }
    }

    public class SCProcess
    {
        public IDocumentProcess Process { get; private set; }

        public void Initialize(IDocumentProcess process)
        {
            Process = process;
        }
    }

    public class SCDocument
    {
        public SCDocument(WorkflowDocument document)
        {
            Document = document;
        }

        public WorkflowDocument Document { get; }
    }

    public class SCGridHeader
    {
        public SCGridHeader(string bindingName) : this(bindingName, bindingName)
        {
        }

        public SCGridHeader(string bindingName, string label)
        {
            BindingName = bindingName;
            Label = label;
        }

        public string BindingName { get; set; }

        public string Label { get; set; }

        public bool IsVisible { get; set; } = true;

        public string SearchValue { get; set; }
    }

    /// <summary>
    /// The row a user picked: column binding name to value.
    /// </summary>
    public class SCLookupResult
    {
        public SCLookupResult(Dictionary<string, string> results)
        {
            Results = results;
        }

        public Dictionary<string, string> Results { get; }
    }

    /// <summary>
    /// A lookup dialog: its columns, the values it opens with, and the search.
    /// </summary>
    public abstract class SCLookupDialog
    {
        public string Name { get; set; }

        public string DialogTitle { get; set; }

        public List<SCGridHeader> ColumnHeaders { get; set; } = new();

        public Dictionary<string, string> InitialValues { get; set; } = new();

        public bool InstantSearch { get; set; }

        /// <summary>
        /// The rows matching every search value (column binding name to text), each with a value per column header.
        /// </summary>
        public abstract List<ResultRow> ExecuteLookup(Dictionary<string, string> searchValues);
    }

    /// <summary>
    /// A lookup over a database: a local delimited file is searched here; relational databases are servers this
    /// program does not reach.
    /// </summary>
    public class SCLookupDialogExternalDb : SCLookupDialog
    {
        public SCLookupDialogExternalDb(SCProcess batch, string databaseId, string name)
        {
            DatabaseId = databaseId;
            Name = name ?? databaseId;
        }

        public string DatabaseId { get; }

        public LookupDatabaseTypes DatabaseType { get; set; }

        public string ConnectionString { get; set; }

        public string Delimiter { get; set; }

        public string TableName { get; set; }

        public string TablePrefix { get; set; }

        /// <summary>
        /// Search values match whole values unless they hold a *; otherwise they match any part of a value.
        /// </summary>
        public bool RequireWildCard { get; set; }

        public override List<ResultRow> ExecuteLookup(Dictionary<string, string> searchValues)
        {
            if (DatabaseType != LookupDatabaseTypes.Local)
            {
                throw new NotSupportedException($"Lookups in {DatabaseType} databases are not served here");
            }
            var (columns, rows) = LocalDatabase.Read(ConnectionString, Delimiter);
            int Column(string name) => Array.FindIndex(columns, p => p.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            string Cell(string[] row, int index) => index >= 0 && index < row.Length ? row[index] : "";
            return rows
                .Where(row => searchValues.All(s => Matches(Cell(row, Column(s.Key)), s.Value)))
                .Select(row => new ResultRow { Results = ColumnHeaders.Select(h => Cell(row, Column(h.BindingName))).ToList() })
                .ToList();
        }

        private bool Matches(string value, string search)
        {
            if (search.Contains('*'))
            {
                return Regex.IsMatch(value, "^" + Regex.Escape(search).Replace("\\*", ".*") + "$", RegexOptions.IgnoreCase);
            }
            return RequireWildCard ? value.Equals(search, StringComparison.InvariantCultureIgnoreCase) : value.Contains(search, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
