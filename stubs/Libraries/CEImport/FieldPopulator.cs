// Stand-in for the maker's CEImport library (not served here): FieldPopulator, which fills a text template from a batch, written from its callers in src/.
using System.Text.RegularExpressions;

namespace CEImport
{
    public class FieldPopulator
    {
        /// <summary>
        /// Replaces each {Name} by the value of that field of the selected document, else of the batch, else by the
        /// batch's property of that name (ProcessId, ProcessTag1, ...); unknown names are left as written.
        /// </summary>
        public string ConvertText(string text, BaseDocumentProcess docProcess)
        {
            return Regex.Replace(text, @"\{(\w+)\}", m =>
            {
                string name = m.Groups[1].Value;
                var result = (docProcess.SelectedDocument?.ExtractionResults.Results ?? new())
                    .Concat(docProcess.ExtractionResults.Results)
                    .FirstOrDefault(p => p.ExtractionField.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
                if (result != null)
                {
                    return result.Value;
                }
                return typeof(BaseDocumentProcess).GetProperty(name)?.GetValue(docProcess)?.ToString() ?? m.Value;
            });
        }
    }
}
