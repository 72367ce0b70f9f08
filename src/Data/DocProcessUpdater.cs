/*
 * Turns a ProcessProperties request into a DossierManagerReprocessMetadata and passes it to
 * DossierManagerReprocessMapper, either for a document process or for a single attachment. Both
 * public methods share ToMetadata, so both receive identical metadata. The class keeps no state,
 * so its methods can be called in any order.
 */
using CECommon.Structures;
using CEImport;
using CEImport.DossierManager;
using CyteNix.Dto;

namespace CyteNix.Data
{
    public class DocProcessUpdater
    {
        /// <summary>
        /// Returns nothing, so any effect comes from what the mapper does with the passed process
        /// objects and processId.
        /// </summary>
        public void UpdateDocProcess(BaseDocumentProcess docProcess, ProcessProperties processProperties, BaseDocumentProcess tempDocumentProcess, int processId)
        {
            DossierManagerReprocessMapper.UpdateDocProcess(docProcess, ToMetadata(processProperties), tempDocumentProcess,
                processId);
        }

        /// <summary>
        /// Returns the WorkflowDocument the mapper hands back, which need not be the same object as
        /// att.
        /// </summary>
        public WorkflowDocument UpdateAttachment(WorkflowDocument att, ProcessProperties processProperties)
        {
            return DossierManagerReprocessMapper.UpdateAttachment(att, ToMetadata(processProperties));
        }

        /// <summary>
        /// Copies all nineteen properties one to one, with no checks or defaults, so null values
        /// reach the metadata unchanged. A null processProperties throws NullReferenceException
        /// here. A property added to ProcessProperties must also be added here, or it is silently
        /// dropped.
        /// </summary>
        private static DossierManagerReprocessMetadata ToMetadata(ProcessProperties processProperties)
        {
            return new DossierManagerReprocessMetadata
            {
                ProjectId = processProperties.ProjectId,
                AccountId = processProperties.AccountId,
                WorkflowId = processProperties.WorkflowId,
                MetaDataPath = processProperties.MetaDataPath,
                UserFileName = processProperties.UserFileName,
                PdfFilePath = processProperties.PdfFilePath,
                DossierId = processProperties.DossierId,
                DossierName = processProperties.DossierName,
                DossierDocumentId = processProperties.DossierDocumentId,
                DossierDocumentIdInt = processProperties.DossierDocumentIdInt,
                DossierDocumentParentId = processProperties.DossierDocumentParentId,
                VirtualTenantId = processProperties.VirtualTenantId,
                TagDescription = processProperties.TagDescription,
                DocumentTags = processProperties.DocumentTags,
                TransactionId = processProperties.TransactionId,
                OldState = processProperties.OldState,
                IsExcluded = processProperties.IsExcluded,
                IsParent = processProperties.IsParent,
                SkipValidationWhenValid = processProperties.SkipValidationWhenValid,
            };
        }
    }
}
