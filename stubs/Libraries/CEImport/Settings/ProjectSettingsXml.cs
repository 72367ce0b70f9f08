// Stand-in for the maker's settings loaders (CEImport, CEActExtraction, CEActValidation; not served here): the shared XML reading, written from their callers in src/.
// A project file (<Path>/<Name>.ocf_active) in this stand-in's own plain format:
//   <Configuration Version="1.0.0.0">
//     <Databases><Database Id="{guid}" Name="..." /></Databases>
//     <Locators><Locator Id="{guid}" Name="..." /></Locators>
//     <ValidationRules><ValidationRule Id="{guid}" Name="..." Type="..." /></ValidationRules>  (Type and its attributes: CEActValidation/ValidationRules.Import.cs)
//     <FieldFormatters><FieldFormatter Id="{guid}" Name="..." /></FieldFormatters>
//     <Profiles><Workflow Id="{guid}" Name="..." /></Profiles>
//     <AccountSettings>
//       <AccountSetting Id="{guid}" Name="...">
//         <ApiImportField Name="..." Description="..." DefaultValue="..." IsReadOnly="false" ValidationRule="{rule guid}" />
//         <LicensedServer Name="..." />
//       </AccountSetting>
//     </AccountSettings>
//   </Configuration>
// Each list is optional; Id must be a Guid. Every entry keeps its element (Xml) for the settings no caller reads yet.
using System.Xml;

namespace CEImport.Settings
{
    /// <summary>
    /// A named setting of one project.
    /// </summary>
    public class ProjectSetting
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public Guid ProjectId { get; set; }

        public XmlElement Xml { get; set; }
    }

    internal static class ProjectSettingsXml
    {
        /// <summary>
        /// Reads the entries at path (e.g. "Databases/Database") of one project into list. Without append the list
        /// is emptied first; either way the project's earlier entries are replaced.
        /// </summary>
        internal static void Load<T>(List<T> list, XmlNode configuration, string path, bool append, Guid projectId) where T : ProjectSetting, new()
        {
            List<T> read = configuration.SelectNodes(path).Cast<XmlElement>()
                .Select(e => new T { Id = Guid.Parse(e.GetAttribute("Id")), Name = e.GetAttribute("Name"), ProjectId = projectId, Xml = e })
                .ToList();
            if (!append)
            {
                list.Clear();
            }
            list.RemoveAll(p => p.ProjectId == projectId);
            list.AddRange(read);
        }
    }
}
