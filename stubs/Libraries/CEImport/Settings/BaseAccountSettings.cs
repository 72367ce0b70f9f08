// Stand-in for the maker's CEImport library (not served here): account settings, the project settings type and the licensed servers, written from their callers in src/.
// Reads an AccountSettings/AccountSetting element of a project file (format: ProjectSettingsXml.cs).
using System.Xml;
using CECommon.Structures;

namespace CEImport.Settings
{
    /// <summary>
    /// A project's loaded settings.
    /// </summary>
    public class CEBaseSettings
    {
    }

    public partial class BaseAccountSettings
    {
        public Guid Id { get; set; }

        public List<ApiImportField> ApiImportFields { get; set; } = new();

        /// <summary>
        /// Reads the account element; with loadLicenses its LicensedServer entries are added to LicenseSettings.Servers.
        /// </summary>
        public void LoadFromXml(XmlNode node, bool loadLicenses)
        {
            XmlElement element = (XmlElement)node;
            Id = Guid.Parse(element.GetAttribute("Id"));
            ApiImportFields = element.SelectNodes("ApiImportField").Cast<XmlElement>()
                .Select(ApiImportField.FromXml)
                .ToList();
            if (loadLicenses)
            {
                LicenseSettings.Servers.AddRange(element.SelectNodes("LicensedServer").Cast<XmlElement>()
                    .Select(e => new LicensedServer { Name = e.GetAttribute("Name") }));
            }
        }
    }

    public class LicensedServer
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The servers the loaded accounts are licensed for.
    /// </summary>
    public static class LicenseSettings
    {
        public static List<LicensedServer> Servers { get; set; } = new();
    }
}
