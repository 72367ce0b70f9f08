// Stand-in for the maker's CEActZoneSelection library (not served here): the zone selection settings profile and its
// fields, written from their callers in src/. A profile is a Profiles/ZoneSelection entry of a project file (format:
// CEImport/Settings/ProjectSettingsXml.cs), read by ProfilesCollection:
//   <ZoneSelection Id="{guid}" Name="..." ZoneOverlapRestrictionLevel="None|UpperLimit|LowerLimit|AllZones"
//                  ValidConfidenceLevel="UpperLimit|LowerLimit|AllZones" ConfirmType="None|DisableNaviagtion" AllowBatchEditing="true"
//                  IsDocumentTaggingAutomated="false" DocumentCaption1="..." DocumentCaption2="..."
//                  DescriptionValueDictionary="descriptions.txt" DocumentTagValueDictionary="tags.txt">
//     <Field Name="WL_Names" ValidConfidenceUpper="90" ValidConfidenceLower="50" />
//   </ZoneSelection>
// A dictionary is a text file next to the project file holding one key a line.
using System.Xml;
using CECommon.Interfaces;
using CECommon.Settings;
using CEActExtraction.Settings.ExtractionTypes;

namespace CEActZoneSelection.Settings
{
    /// <summary>
    /// Which zones may not overlap (and may merge): none, those at or above a field's upper or lower confidence, or all.
    /// </summary>
    public enum ZoneOverlapRestrictionLevels
    {
        None = 0,
        UpperLimit = 1,
        OneOrMoreFieldsWithConfidence = 1,
        LowerLimit = 2,
        OneOrMoreFieldsWithValidConfidence = 2,
        AllZones = 3,
        OneOrMoreFields = 3,
    }

    /// <summary>
    /// The confidence from which a zone counts as confident: a field's upper or lower limit, or none.
    /// </summary>
    public enum ValidConfidenceLevels
    {
        UpperLimit = 0,
        UpperConfidence = 0,
        LowerLimit = 1,
        LowerConfidence = 1,
        AllZones = 2,
        NoConfidence = 2,
    }

    /// <summary>
    /// DisableNaviagtion: moving on does not stop at pages that are not confirmed.
    /// </summary>
    public enum ValidationConfirmTypes
    {
        None,
        DisableNaviagtion,
    }

    public class ZoneSelectionField
    {
        public string Name { get; set; }

        public int ValidConfidenceUpper { get; set; }

        public int ValidConfidenceLower { get; set; }

        /// <summary>
        /// The current document's result of this field, linked when the fields are built.
        /// </summary>
        public IExtractionResult ExtractionResult { get; set; }
    }

    public class ZoneSelectionSettings : SettingsProfile
    {
        public ZoneOverlapRestrictionLevels ZoneOverlapRestrictionLevel { get; set; }

        public ValidConfidenceLevels ValidConfidenceLevel { get; set; }

        public ValidationConfirmTypes ConfirmType { get; set; }

        public bool AllowBatchEditing { get; set; }

        public bool IsDocumentTaggingAutomated { get; set; }

        public string DocumentCaption1 { get; set; }

        public string DocumentCaption2 { get; set; }

        public Dictionary DescriptionValueDictionary { get; set; }

        public Dictionary DocumentTagValueDictionary { get; set; }

        public List<ZoneSelectionField> DocumentValFields { get; set; } = new();

        /// <summary>
        /// Reads a Profiles/ZoneSelection entry (the format is at the top of this file).
        /// </summary>
        public static ZoneSelectionSettings FromXml(XmlElement xml, Guid projectId)
        {
            T Choice<T>(string name) where T : struct, Enum => xml.HasAttribute(name) ? Enum.Parse<T>(xml.GetAttribute(name)) : default;
            Dictionary Dict(string name) => xml.HasAttribute(name) ? new Dictionary { ProjectId = projectId, FileName = xml.GetAttribute(name) } : null;
            int Number(XmlElement e, string name) => int.TryParse(e.GetAttribute(name), out int i) ? i : 0;
            return new ZoneSelectionSettings
            {
                Id = Guid.Parse(xml.GetAttribute("Id")),
                Name = xml.GetAttribute("Name"),
                ProjectId = projectId,
                ZoneOverlapRestrictionLevel = Choice<ZoneOverlapRestrictionLevels>("ZoneOverlapRestrictionLevel"),
                ValidConfidenceLevel = Choice<ValidConfidenceLevels>("ValidConfidenceLevel"),
                ConfirmType = Choice<ValidationConfirmTypes>("ConfirmType"),
                AllowBatchEditing = xml.GetAttribute("AllowBatchEditing") == "true",
                IsDocumentTaggingAutomated = xml.GetAttribute("IsDocumentTaggingAutomated") == "true",
                DocumentCaption1 = xml.GetAttribute("DocumentCaption1"),
                DocumentCaption2 = xml.GetAttribute("DocumentCaption2"),
                DescriptionValueDictionary = Dict("DescriptionValueDictionary"),
                DocumentTagValueDictionary = Dict("DocumentTagValueDictionary"),
                DocumentValFields = xml.SelectNodes("Field").Cast<XmlElement>().Select(e => new ZoneSelectionField
                {
                    Name = e.GetAttribute("Name"),
                    ValidConfidenceUpper = Number(e, "ValidConfidenceUpper"),
                    ValidConfidenceLower = Number(e, "ValidConfidenceLower"),
                }).ToList(),
            };
        }
    }
}
