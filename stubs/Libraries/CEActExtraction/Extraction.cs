// Stand-in for the maker's CEActExtraction library (not served here): extraction results and fields, the locator
// kinds the validation screen asks about, and the lookup databases, written from their callers in src/.
// A lookup database is a project file entry (format: CEImport/Settings/ProjectSettingsXml.cs):
//   <Database Id="{guid}" Name="..." Type="Local" ConnectionString="customers.csv" Delimiter=";" RecordIdColumn="Id" />
//   <Database Id="{guid}" Name="..." Type="Relational" DbType="MSSql" ConnectionString="..." Table="..." Prefix="..." />
// A local database is a delimited text file whose first line names the columns.
using System.Xml;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.Settings.ExtractionTypes.OtherTypes;
using Newtonsoft.Json;

namespace CEActExtraction.Settings
{
    public class LocatorField
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// A mark-recognition field: the value it gives for a marked and an unmarked box.
    /// </summary>
    public class ZoneLocatorOmrField : LocatorField
    {
        public string ReturnValueTrue { get; set; } = "True";

        public string ReturnValueFalse { get; set; } = "False";
    }

    public class ExtractionField
    {
        public string Name { get; set; }

        public object Locator { get; set; }

        public LocatorField LocatorField { get; set; } = new();
    }

    /// <summary>
    /// The value of an extraction field: the first alternative's, and its validation state.
    /// </summary>
    public partial class ExtractionResult : IExtractionResult
    {
        public ExtractionField ExtractionField { get; set; } = new();

        public List<IAlternative> Alternatives { get; set; } = new();

        /// <summary>
        /// The first alternative's value; setting it makes that alternative when there is none.
        /// </summary>
        [JsonIgnore]
        public string Value
        {
            get => Alternatives.FirstOrDefault()?.Value ?? "";
            set
            {
                if (!Alternatives.Any())
                {
                    var alternative = new Alternative();
                    alternative.InheritPropertiesFromResult(this);
                    Alternatives.Add(alternative);
                }
                Alternatives[0].Value = value;
            }
        }

        [JsonIgnore]
        public string DisplayValue => Alternatives.FirstOrDefault()?.DisplayValue ?? Value;

        /// <summary>
        /// The message of the first alternative that is not valid.
        /// </summary>
        [JsonIgnore]
        public string ErrDescription
        {
            get
            {
                var invalid = Alternatives.FirstOrDefault(p => !p.IsValidationValid);
                if (invalid == null)
                {
                    return "";
                }
                return string.IsNullOrEmpty(invalid.ErrDescription) && string.IsNullOrWhiteSpace(invalid.Value) ? "Value required" : invalid.ErrDescription;
            }
        }

        public TrainingStates TrainingState { get; set; }

        /// <summary>
        /// Every alternative valid; without alternatives, valid unless required.
        /// </summary>
        [JsonIgnore]
        public bool IsValidationValid => Alternatives.Any() ? Alternatives.All(p => p.IsValidationValid) : IsValidationAlwaysValid || !IsValidationFieldRequired;

        public bool IsValidationConfirmed { get; set; }

        public bool IsValidationModified { get; set; }

        public bool IsValidationForced { get; set; }

        public bool IsValidationFieldIgnored { get; set; }

        public bool IsValidationAlwaysValid { get; set; }

        public bool IsValidationFieldRequired { get; set; }

        public bool IsValidationConfirmUntrained { get; set; }

        public bool IsValidationFieldRefreshRequired { get; set; }
    }
}

namespace CEActExtraction.Settings.ExtractionTypes
{
    public interface ITrainable
    {
        bool TrainingActivated { get; }
    }

    public class ComboItem
    {
        public object Locator { get; set; }
    }

    public class ComboLocator
    {
        public List<ComboItem> ComboItems { get; set; } = new();
    }

    public class InvoiceLocator : ITrainable
    {
        public bool TrainingActivated { get; set; }
    }

    public enum DatabaseTypes
    {
        Local,
        Relational,
    }

    public abstract class BaseDatabase
    {
        public string Name { get; set; }

        public string ConnectionString { get; set; }

        public string RecordIdColumn { get; set; }

        public abstract DatabaseTypes DatabaseType { get; }

        /// <summary>
        /// The database of a Databases/Database entry of the loaded projects, null when there is none.
        /// </summary>
        public static BaseDatabase Get(Guid id)
        {
            var entry = DatabasesCollection.Databases.FirstOrDefault(p => p.Id == id);
            if (entry == null)
            {
                return null;
            }
            XmlElement xml = entry.Xml;
            BaseDatabase db = xml.GetAttribute("Type") == "Relational"
                ? new RelationalDatabase { DbType = Enum.Parse<RelationalDbTypes>(xml.GetAttribute("DbType")), Table = xml.GetAttribute("Table"), Prefix = xml.GetAttribute("Prefix") }
                : new LocalDatabase { Delimiter = xml.HasAttribute("Delimiter") ? xml.GetAttribute("Delimiter") : ";" };
            db.Name = entry.Name;
            db.ConnectionString = xml.GetAttribute("ConnectionString");
            db.RecordIdColumn = xml.GetAttribute("RecordIdColumn");
            return db;
        }
    }

    public class LocalDatabase : BaseDatabase
    {
        public string Delimiter { get; set; }

        public override DatabaseTypes DatabaseType => DatabaseTypes.Local;

        /// <summary>
        /// The file's column names and rows.
        /// </summary>
        public static (string[] Columns, List<string[]> Rows) Read(string path, string delimiter)
        {
            var lines = File.ReadAllLines(path).Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Split(delimiter)).ToList();
            return (lines.First(), lines.Skip(1).ToList());
        }
    }

    public class RelationalDatabase : BaseDatabase
    {
        public RelationalDbTypes DbType { get; set; }

        public string Table { get; set; }

        public string Prefix { get; set; }

        public override DatabaseTypes DatabaseType => DatabaseTypes.Relational;
    }
}

namespace CEActExtraction.Settings.ExtractionTypes.OtherTypes
{
    public enum RelationalDbTypes
    {
        MSSql,
        MySql,
        Sqlite,
        Oracle,
        Microsoft = MSSql,
        OleDb,
    }
}
