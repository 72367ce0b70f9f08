/*
 * Holds the reprocessing inputs read from JSON with System.Text.Json. Every property has an
 * explicit camelCase JsonPropertyName, so renaming a C# property leaves the JSON format unchanged.
 */
using System.Text.Json.Serialization;

namespace CyteNix.Dto;

public class ProcessProperties
{
    /// <summary>
    /// The nullable numbers and Guids stay null when their key is missing from the JSON, and that
    /// null is passed on as is.
    /// </summary>
    [JsonPropertyName("projectId")]
    public int? ProjectId { get; set; }

    [JsonPropertyName("accountId")]
    public int? AccountId { get; set; }

    [JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }

    [JsonPropertyName("metaDataPath")]
    public string? MetaDataPath { get; set; }

    [JsonPropertyName("userFileName")]
    public string? UserFileName { get; set; }

    [JsonPropertyName("pdfFilePath")]
    public string? PdfFilePath { get; set; }

    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [JsonPropertyName("dossierName")]
    public string? DossierName { get; set; }

    /// <summary>
    /// Both a Guid and an int form of the dossier document id are carried, and they are mapped
    /// independently.
    /// </summary>
    [JsonPropertyName("dossierDocumentId")]
    public Guid? DossierDocumentId { get; set; }

    [JsonPropertyName("dossierDocumentIdInt")]
    public int? DossierDocumentIdInt { get; set; }

    [JsonPropertyName("dossierDocumentParentId")]
    public Guid? DossierDocumentParentId { get; set; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    [JsonPropertyName("tagDescription")]
    public string? TagDescription { get; set; }

    [JsonPropertyName("documentTags")]
    public string? DocumentTags { get; set; }

    [JsonPropertyName("transactionId")]
    public Guid? TransactionId { get; set; }

    [JsonPropertyName("oldState")]
    public int? OldState { get; set; }

    /// <summary>
    /// These three flags are not nullable, so a missing key leaves them false instead of null.
    /// </summary>
    [JsonPropertyName("isExcluded")]
    public bool IsExcluded { get; set; }

    [JsonPropertyName("isParent")]
    public bool IsParent { get; set; }

    [JsonPropertyName("skipValidationWhenValid")]
    public bool SkipValidationWhenValid { get; set; }
}
