/*
 * Specializes the shared document tree node for validation. It picks the validation profile that
 * applies to the document, builds the three captions from that profile's templates, and opens a
 * properties dialog whose confirm callback saves the note and can reclassify the document. When
 * ProfileType is SingleProfile, one profile serves every document; otherwise the first stored
 * mapping whose document type matches one of the document's types is used. Reclassification
 * consults a script hook before it starts. It then swaps the chosen profile into the parent's
 * field, page and image view models, reflags extraction results and rebuilds the field list.
 */
using CEActValidation;
using CEActValidation.Settings;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEImport;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation.Dialogs;

namespace CyteNix.Data.Validation.StructureViewModels
{
  public class TreeDocumentViewModelV : TreeDocumentViewModel
  {
    public TreeDocumentViewModelV(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings)
    : base(doc, parent, docProcess, settings)
    {
    }

    internal ValidationBatchViewModel Parent => BaseParent as ValidationBatchViewModel;
    internal ValidationSettings Settings => BaseSettings as ValidationSettings;
    /// <summary>
    /// Never returns null: a missing mapping or a mapping with a null Profile yields a fresh
    /// ValidationSettings.
    /// </summary>
    internal ValidationSettings SettingsSpecific
    {
      get
      {
        var s = Settings;
        ValidationSettings v = null;
        if (s.ProfileType == ValidationProfileTypes.SingleProfile)
          v = s;
        else
        {
          // Type names match case-insensitively, and when the document has several types the order
          // of StoredProfileMappings decides which profile wins.
          var m = s.StoredProfileMappings.FirstOrDefault(p => Document.DocumentTypes.Any(q => q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)));
          v = m?.Profile;
        }
        if (v == null)
          v = new ValidationSettings();
        return v;
      }
    }

    public override string DocumentCaption1
    {
      get
      {
        if (SettingsSpecific is not null && !string.IsNullOrWhiteSpace(SettingsSpecific.DocumentCaption1))
        {
          // The template is converted while this document is the process's selected document,
          // which is cleared again right after.
          DocProcess.SelectedDocument = this.Document;
          var c = fieldPop.ConvertText(SettingsSpecific.DocumentCaption1, DocProcess);
          DocProcess.SelectedDocument = null;
          return c;
        }
        // Fallback caption is the 1-based position in CurrentExportDocuments plus the type display
        // names, e.g. the third document typed Invoice and Receipt gives "3 - Invoice, Receipt"; a
        // document not in the list gives "0 - ...".
        return DocProcess.CurrentExportDocuments.IndexOf(Document) + 1 + " - " + string.Join(", ", this.Document.DocumentTypes.Select(p => p.DisplayName));
      }
    }

    public override string DocumentCaption2
    {
      get
      {
        // Without a template this caption is null rather than empty.
        if (SettingsSpecific is not null && !string.IsNullOrWhiteSpace(SettingsSpecific.DocumentCaption2))
        {
          DocProcess.SelectedDocument = this.Document;
          var c = fieldPop.ConvertText(SettingsSpecific.DocumentCaption2, DocProcess);
          DocProcess.SelectedDocument = null;
          return c;
        }
        return null;
      }
    }

    public override string DocumentCaption3
    {
      get
      {
        if (SettingsSpecific is not null && !string.IsNullOrWhiteSpace(SettingsSpecific.DocumentCaption3))
        {
          DocProcess.SelectedDocument = this.Document;
          var c = fieldPop.ConvertText(SettingsSpecific.DocumentCaption3, DocProcess);
          DocProcess.SelectedDocument = null;
          return c;
        }
        return null;
      }
    }

    /// <summary>
    /// Makes nodes created through the base class also be the validation subclass.
    /// </summary>
    protected override TreeDocumentViewModel CreateTreeDocument(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings)
    {
      return new TreeDocumentViewModelV(doc, parent, docProcess, settings);
    }

    protected internal override void ShowDocumentProps()
    {
      try
      {
        List<string> docTypes = [];
        // Offers only mapped types that have a profile, sorted; without mappings every assigned
        // type name is offered.
        if (Parent.Settings.StoredProfileMappings.Any())
          docTypes = Parent.Settings.StoredProfileMappings.Where(p => p.Profile is not null).Select(p => p.DocumentType).Select(p => p).OrderBy(p => p).ToList();
        else
        {
          foreach (var docType in DocProcess.CurrentAssignedDocumentTypes)
            docTypes.Add(docType.Name);
          docTypes.Sort();
        }
        // First() throws when the document has no types, which the catch below turns into an error
        // message. The first callback applies the dialog values; the second merges into the
        // previous document and refreshes fields.
        Parent.DocumentPropsDialogVm = new DocumentPropsDialogViewModelV(Document.Note, Document.DocumentTypes.First().Name, docTypes
          , () =>
        {
          Document.Note = Parent.DocumentPropsDialogVm.Note;
          // The chosen value may be either a name or a display name, so reclassification happens
          // only when it matches neither on the first current type.
          if (!Document.DocumentTypes.First().Name.Equals(Parent.DocumentPropsDialogVm.DocumentType) &&
          !Document.DocumentTypes.First().DisplayName.Equals(Parent.DocumentPropsDialogVm.DocumentType))
          {
            ReclassifyDoc(Parent.DocumentPropsDialogVm.DocumentType);
          }
          Parent.DocumentPropsDialogVm = null;
          Parent.StateHasChanged(ViewRegions.Documents);
        }, () =>
        {
          MergeToPrevious();
          Parent.FieldsViewModel.RefreshAllFields();
        });
        Parent.LogInformation($"ShowDocumentProps '{Document.Note}' to '{Parent.DocumentPropsDialogVm.Note}'");
        Parent.StateHasChanged(ViewRegions.Dialogs);
        Parent.LogDebug("End ShowDocumentProps");
      }
      catch (Exception ex)
      {
        Parent.LogError(ex, "ShowDocumentProps error");
        Parent.SendError("Message_Error_ShowDocumentNote");
      }
    }

    private void ReclassifyDoc(string docTypeName)
    {
      try
      {
        // First() throws if the name is not an assigned type; the catch reports it.
        var curDocTypeDispName = DocProcess.CurrentAssignedDocumentTypes.First(p => p.Name.Equals(docTypeName)).DisplayName;
        // Skipped when the document already has the type, or when the before-hook returns true.
        if (!Document.DocumentTypes.Any(p => p.Name.Equals(docTypeName, StringComparison.InvariantCultureIgnoreCase)) &&
          !(Parent.ScriptEventHelper as ScriptEventHelperV).ProcessBeforeDocumentReclassified(Document, Settings.Name, docTypeName))
        {
          ValidationSettings validationSettingsCopy = null;
          var s = Settings;
          if (s.ProfileType == ValidationProfileTypes.SingleProfile)
            validationSettingsCopy = s;
          else
          {
            // Unlike SettingsSpecific, the profile is looked up by the new type name.
            validationSettingsCopy = s.StoredProfileMappings.FirstOrDefault(p => p.DocumentType.Equals(docTypeName, StringComparison.InvariantCultureIgnoreCase))?.Profile ?? new ValidationSettings();
          }
          if (validationSettingsCopy == null)
            validationSettingsCopy = new ValidationSettings();
          // Captured before DocProcess.ReclassifyDoc changes the types, so the after-hook receives
          // the old names.
          var prevDocTypeDispNames = string.Join(";", Document.DocumentTypes.Select(p => p.Name));

          DocProcess.ReclassifyDoc(Document, docTypeName, true, validationSettingsCopy);

          // Document-level view models get the type profile while batch fields keep the whole
          // settings.
          Parent.FieldsViewModel.Settings = validationSettingsCopy;
          Parent.BatchFieldsViewModel.Settings = s;
          Parent.PagesViewModel.Settings = validationSettingsCopy;
          Parent.ImageViewerViewModel.Settings = validationSettingsCopy;
          // Flags are applied to the parent's current document results, not read from this node's
          // Document.
          var doc = Parent.CurrentDocument;
          var results = doc.Document.ExtractionResults.Results;
          if (results != null)
          {
            foreach (var extractionResult in results)
            {
              var field = validationSettingsCopy.DocumentValFields.FirstOrDefault(p => p.Name.Equals(extractionResult.ExtractionField.Name, StringComparison.InvariantCultureIgnoreCase));
              // Visible, editable fields have every alternative marked as modified.
              if (field is not null && field.IsVisible && !field.IsReadOnly)
              {
                extractionResult.Alternatives.ForEach(p => p.IsValidationModified = true);
              }
              if (field is not null)
              {
                // Hidden fields count as always valid, e.g. a hidden field with IsConfirmUntrained
                // set ends with AlwaysValid true and ConfirmUntrained false; fields absent from
                // the profile are always valid.
                extractionResult.IsValidationAlwaysValid = field.IsAlwaysValid || !field.IsVisible;
                extractionResult.IsValidationConfirmUntrained = !extractionResult.IsValidationAlwaysValid && field.IsConfirmUntrained;
              }
              else
                extractionResult.IsValidationAlwaysValid = true;
            }
            (Parent.ScriptEventHelper as ScriptEventHelperV).ProcessAfterDocumentReclassified(Document, Settings.Name, prevDocTypeDispNames);
            // Rebuilt only after the flags are set, so the fields show the new validation state.
            Parent.FieldsViewModel.GenerateFieldsCollection(doc.Document.ExtractionResults);
            Parent.FieldsViewModel.RefreshAllFields();
            Parent.FieldsViewModel.RefreshAllComboboxItems();
          }
        }
      }
      catch (Exception ex)
      {
        Parent.LogError(ex, $"Error reclassifying document {Parent.DocumentIndexViewer - 1} to type {docTypeName}");
        Parent.SendError("Message_Error_ReclassifyDocument");
      }
    }
  }
}
