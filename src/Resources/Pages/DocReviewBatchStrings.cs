/*
 * Defines a flat set of public string constants, nearly every one initialized with nameof applied
 * to itself, so its value is exactly its own identifier. The names fall into families by prefix,
 * such as Action_, Button_, ContextMenu_, Fields_, Message_ and TrainingIndicator_, and many come
 * in pairs where the second name adds _ToolTip. Because they are const, their values are fixed at
 * compile time and copied into referencing code, so an assembly built against an older value keeps
 * it until rebuilt. The class holds no state and no methods, so there is no call order to respect.
 */
namespace CyteNix.Resources.Pages
{
    /// <summary>
    /// const members are implicitly static, so callers reach them as
    /// DocReviewBatchStrings.Action_BlackList and need no instance. The class is not marked static,
    /// so new DocReviewBatchStrings() still compiles, but that object adds nothing because every
    /// member here is a constant.
    /// </summary>
    public class DocReviewBatchStrings
    {
        /// <summary>
        /// nameof inside a constant's own initializer is allowed and resolves at compile time to
        /// the simple identifier, so Action_BlackList holds "Action_BlackList". Renaming the
        /// constant with a refactoring tool therefore also changes the stored text, and any data
        /// keyed on the old text would no longer match it.
        /// </summary>
        public const string Action_BlackList = nameof (Action_BlackList);
        /// <summary>
        /// The _ToolTip partner is an independent constant and is not derived from
        /// Action_BlackList. Its value is "Action_BlackList_ToolTip" because its own name is used,
        /// so the two can be renamed separately and nothing keeps the pair in step.
        /// </summary>
        public const string Action_BlackList_ToolTip = nameof (Action_BlackList_ToolTip);
        public const string Action_ClearAllUnconfidentZones = nameof (Action_ClearAllUnconfidentZones);
        public const string Action_ClearAllUnconfidentZones_ToolTip = nameof (Action_ClearAllUnconfidentZones_ToolTip);
        public const string Action_ClearAllZones = nameof (Action_ClearAllZones);
        public const string Action_ClearAllZones_ToolTip = nameof (Action_ClearAllZones_ToolTip);
        public const string Action_ConfirmValues = nameof (Action_ConfirmValues);
        public const string Action_ConfirmValues_ToolTip = nameof (Action_ConfirmValues_ToolTip);
        public const string Action_DeleteValues = nameof (Action_DeleteValues);
        public const string Action_DeleteValues_ToolTip = nameof (Action_DeleteValues_ToolTip);
        public const string Action_Extrapolate = nameof (Action_Extrapolate);
        public const string Action_Extrapolate_ToolTip = nameof (Action_Extrapolate_ToolTip);
        public const string Action_SetDescriptionValue = nameof (Action_SetDescriptionValue);
        public const string Action_SetDescriptionValue_ToolTip = nameof (Action_SetDescriptionValue_ToolTip);
        /// <summary>
        /// The four Action_Sub_ entries have no _ToolTip partners, unlike the Action_ entries above
        /// them. Each still holds its own name, e.g. Action_Sub_CurrentPage is
        /// "Action_Sub_CurrentPage".
        /// </summary>
        public const string Action_Sub_AllDocuments = nameof (Action_Sub_AllDocuments);
        public const string Action_Sub_AllInvalidDocuments = nameof (Action_Sub_AllInvalidDocuments);
        public const string Action_Sub_CurrentDocument = nameof (Action_Sub_CurrentDocument);
        public const string Action_Sub_CurrentPage = nameof (Action_Sub_CurrentPage);
        public const string Action_Undo = nameof (Action_Undo);
        public const string Action_Undo_ToolTip = nameof (Action_Undo_ToolTip);
        public const string Action_WhiteList = nameof (Action_WhiteList);
        public const string Action_WhiteList_ToolTip = nameof (Action_WhiteList_ToolTip);
        /// <summary>
        /// Actions_Title differs from the Action_ prefix by one letter, so its value
        /// "Actions_Title" does not begin with "Action_". A filter on that prefix would skip it.
        /// </summary>
        public const string Actions_Title = nameof (Actions_Title);

        /// <summary>
        /// BatchClose_Title has no underscore between Batch and Close, so "BatchClose_Title" does
        /// not start with "Batch_" even though it sits next to Batch_Title.
        /// </summary>
        public const string Batch_Title = nameof (Batch_Title);
        public const string BatchClose_Title = nameof (BatchClose_Title);

        /// <summary>
        /// From here the Button_ family is laid out as Button_, then an area, then an action, then
        /// _ToolTip, e.g. Button_Actions_Collapse_ToolTip holds exactly that text. The blank lines
        /// only separate areas and have no effect on any value.
        /// </summary>
        public const string Button_Actions_Collapse_ToolTip = nameof (Button_Actions_Collapse_ToolTip);
        public const string Button_Actions_Expand_ToolTip = nameof (Button_Actions_Expand_ToolTip);

        public const string Button_Batch_Close_ToolTip = nameof (Button_Batch_Close_ToolTip);
        public const string Button_Batch_Save_ToolTip = nameof (Button_Batch_Save_ToolTip);

        /// <summary>
        /// Each Increase entry and its Decrease counterpart are separate constants with distinct
        /// values, and nothing here ties one to the other.
        /// </summary>
        public const string Button_Box_DecreaseHeight_ToolTip = nameof (Button_Box_DecreaseHeight_ToolTip);
        public const string Button_Box_DecreaseTop_ToolTip = nameof (Button_Box_DecreaseTop_ToolTip);
        public const string Button_Box_IncreaseHeight_ToolTip = nameof (Button_Box_IncreaseHeight_ToolTip);
        public const string Button_Box_IncreaseTop_ToolTip = nameof (Button_Box_IncreaseTop_ToolTip);

        /// <summary>
        /// Button_Cancel is one of the few Button_ entries with both a bare form and a _ToolTip
        /// form, and the bare one holds "Button_Cancel". MonitorStrings declares its own
        /// Button_Cancel with the same text, so a caller must name the class to choose between
        /// them.
        /// </summary>
        public const string Button_Cancel = nameof (Button_Cancel);
        public const string Button_Cancel_ToolTip = nameof (Button_Cancel_ToolTip);

        public const string Button_Document_Delete_ToolTip = nameof (Button_Document_Delete_ToolTip);
        /// <summary>
        /// The identifiers keep mixed casing such as DownloadOrgDoc and DownloadPDF, and the values
        /// copy it exactly, e.g. "Button_Document_DownloadPDF_ToolTip". An ordinal comparison
        /// against a differently cased text will not match.
        /// </summary>
        public const string Button_Document_DownloadOrgDoc_ToolTip = nameof (Button_Document_DownloadOrgDoc_ToolTip);
        public const string Button_Document_DownloadPDF_ToolTip = nameof (Button_Document_DownloadPDF_ToolTip);
        public const string Button_Document_GenerateHQImage_ToolTip = nameof (Button_Document_GenerateHQImage_ToolTip);
        public const string Button_Document_Next_ToolTip = nameof (Button_Document_Next_ToolTip);
        public const string Button_Document_Previous_ToolTip = nameof (Button_Document_Previous_ToolTip);
        public const string Button_Document_Rename_ToolTip = nameof (Button_Document_Rename_ToolTip);

        public const string Button_Documents_Collapse_ToolTip = nameof (Button_Documents_Collapse_ToolTip);
        public const string Button_Documents_Expand_ToolTip = nameof (Button_Documents_Expand_ToolTip);

        /// <summary>
        /// The three DocumentStructure_ entries differ only in their third part, AllDocs,
        /// CurrentDoc and DocOnly, and have no bare partners.
        /// </summary>
        public const string Button_DocumentStructure_AllDocs_ToolTip = nameof (Button_DocumentStructure_AllDocs_ToolTip);
        public const string Button_DocumentStructure_CurrentDoc_ToolTip = nameof (Button_DocumentStructure_CurrentDoc_ToolTip);
        public const string Button_DocumentStructure_DocOnly_ToolTip = nameof (Button_DocumentStructure_DocOnly_ToolTip);

        public const string Button_Dossier_CloseBatch_ToolTip = nameof (Button_Dossier_CloseBatch_ToolTip);
        public const string Button_Dossier_SaveBatch_ToolTip = nameof (Button_Dossier_SaveBatch_ToolTip);

        /// <summary>
        /// Button_Execute, like Button_Save further down, has no _ToolTip partner and holds just
        /// "Button_Execute".
        /// </summary>
        public const string Button_Execute = nameof (Button_Execute);

        public const string Button_Fields_ShowAll_ToolTip = nameof (Button_Fields_ShowAll_ToolTip);

        public const string Button_Help_ToolTip = nameof (Button_Help_ToolTip);

        public const string Button_Location_Bottom_ToolTip = nameof (Button_Location_Bottom_ToolTip);
        public const string Button_Location_Left_ToolTip = nameof (Button_Location_Left_ToolTip);
        public const string Button_Location_Right_ToolTip = nameof (Button_Location_Right_ToolTip);
        public const string Button_Location_Top_ToolTip = nameof (Button_Location_Top_ToolTip);

        public const string Button_Mode_Panning_ToolTip = nameof (Button_Mode_Panning_ToolTip);
        public const string Button_Mode_Selection_ToolTip = nameof (Button_Mode_Selection_ToolTip);
        public const string Button_Mode_ZoneLock_ToolTip = nameof (Button_Mode_ZoneLock_ToolTip);
        public const string Button_Mode_ZoneUnlock_ToolTip = nameof (Button_Mode_ZoneUnlock_ToolTip);

        public const string Button_Options_ToolTip = nameof (Button_Options_ToolTip);

        /// <summary>
        /// Button_Page_Delete_Undo_ToolTip adds a third part, Undo, between Delete and ToolTip. Its
        /// value keeps that order, so it never equals the Button_Page_Delete_ToolTip text above it.
        /// </summary>
        public const string Button_Page_Confirm_ToolTip = nameof (Button_Page_Confirm_ToolTip);
        public const string Button_Page_Delete_ToolTip = nameof (Button_Page_Delete_ToolTip);
        public const string Button_Page_Delete_Undo_ToolTip = nameof (Button_Page_Delete_Undo_ToolTip);
        public const string Button_Page_First_ToolTip = nameof (Button_Page_First_ToolTip);
        public const string Button_Page_Last_ToolTip = nameof (Button_Page_Last_ToolTip);
        public const string Button_Page_Next_ToolTip = nameof (Button_Page_Next_ToolTip);
        public const string Button_Page_Previous_ToolTip = nameof (Button_Page_Previous_ToolTip);
        public const string Button_Page_Unconfirm_ToolTip = nameof (Button_Page_Unconfirm_ToolTip);

        /// <summary>
        /// Button_Resize_Pagewidth_ToolTip has a lowercase w, while Button_Zoom_PageWidth_ToolTip
        /// further down has an uppercase W. Each value copies its own identifier, so the two texts
        /// differ in case as well as in the area part.
        /// </summary>
        public const string Button_Resize_AutoZoom_ToolTip = nameof (Button_Resize_AutoZoom_ToolTip);
        public const string Button_Resize_FullPage_ToolTip = nameof (Button_Resize_FullPage_ToolTip);
        public const string Button_Resize_Pagewidth_ToolTip = nameof (Button_Resize_Pagewidth_ToolTip);
        public const string Button_Resize_RetainCurrentZoom_ToolTip = nameof (Button_Resize_RetainCurrentZoom_ToolTip);

        public const string Button_Result_Next_ToolTip = nameof (Button_Result_Next_ToolTip);
        public const string Button_Result_Previous_ToolTip = nameof (Button_Result_Previous_ToolTip);

        public const string Button_Save = nameof (Button_Save);

        /// <summary>
        /// Button_Start_Search_ToolTip and Button_Search_Start_ToolTip are two distinct constants
        /// whose values differ only in word order, and Start_Search_ToolTip further down is a
        /// third. A reference to one never yields another's text.
        /// </summary>
        public const string Button_Start_Search_ToolTip = nameof (Button_Start_Search_ToolTip);

        public const string Button_Search_Start_ToolTip = nameof (Button_Search_Start_ToolTip);
        public const string Button_Search_Clear_ToolTip = nameof (Button_Search_Clear_ToolTip);

        /// <summary>
        /// The four Button_Zone_ entries name DescriptionValue, FieldName, NoHeader and Preview.
        /// These are separate values from the Fields_Header_ entries that reuse some of the same
        /// words.
        /// </summary>
        public const string Button_Zone_DescriptionValue_ToolTip = nameof (Button_Zone_DescriptionValue_ToolTip);
        public const string Button_Zone_FieldName_ToolTip = nameof (Button_Zone_FieldName_ToolTip);
        public const string Button_Zone_NoHeader_ToolTip = nameof (Button_Zone_NoHeader_ToolTip);
        public const string Button_Zone_Preview_ToolTip = nameof (Button_Zone_Preview_ToolTip);

        /// <summary>
        /// The eight Button_Zoom_ entries include Page, FullPage, PageWidth and Width as separate
        /// values. None of them is an alias of the Button_Resize_ entries above.
        /// </summary>
        public const string Button_Zoom_Area_ToolTip = nameof (Button_Zoom_Area_ToolTip);
        public const string Button_Zoom_FullPage_ToolTip = nameof (Button_Zoom_FullPage_ToolTip);
        public const string Button_Zoom_In_ToolTip = nameof (Button_Zoom_In_ToolTip);
        public const string Button_Zoom_Out_ToolTip = nameof (Button_Zoom_Out_ToolTip);
        public const string Button_Zoom_Page_ToolTip = nameof (Button_Zoom_Page_ToolTip);
        public const string Button_Zoom_PageWidth_ToolTip = nameof (Button_Zoom_PageWidth_ToolTip);
        public const string Button_Zoom_Width_ToolTip = nameof (Button_Zoom_Width_ToolTip);
        public const string Button_Zoom_Zone_ToolTip = nameof (Button_Zoom_Zone_ToolTip);

        /// <summary>
        /// This block uses string literals instead of nameof, so a value need not match its
        /// identifier. Button_Add holds "Button_Add_ToolTip" and Button_Clear holds
        /// "Button_Clear_ToolTip", while Button_No, Button_Yes and Button_Edit_ToolTip happen to
        /// match their names. Renaming any of these constants leaves its value unchanged, and
        /// editing a literal changes the text without touching the name.
        /// </summary>
        public const string Button_Add = "Button_Add_ToolTip";
        public const string Button_Clear = "Button_Clear_ToolTip";
        public const string Button_No = "Button_No";
        public const string Button_Yes = "Button_Yes";
        public const string Button_Edit_ToolTip = "Button_Edit_ToolTip";

        /// <summary>
        /// Close is also a literal, with value "Close". It has no Button_ prefix, unlike
        /// MonitorStrings.Button_Close, which holds "Button_Close".
        /// </summary>
        public const string Close = "Close";

        /// <summary>
        /// The ContextMenu_ entries have no _ToolTip partners. The document and page groups are
        /// told apart only by the second part of the name, e.g. ContextMenu_Page_SplitCopyFields
        /// against ContextMenu_Document_Duplicate.
        /// </summary>
        public const string ContextMenu_Document_Duplicate = nameof (ContextMenu_Document_Duplicate);
        public const string ContextMenu_Document_MergePrevious = nameof (ContextMenu_Document_MergePrevious);
        public const string ContextMenu_Document_Reclassify = nameof (ContextMenu_Document_Reclassify);
        public const string ContextMenu_Document_Remove = nameof (ContextMenu_Document_Remove);
        public const string ContextMenu_Page_Remove = nameof (ContextMenu_Page_Remove);
        public const string ContextMenu_Page_SplitClearFields = nameof (ContextMenu_Page_SplitClearFields);
        public const string ContextMenu_Page_SplitCopyFields = nameof (ContextMenu_Page_SplitCopyFields);

        /// <summary>
        /// Document_Next and Document_Previous are separate from Button_Document_Next_ToolTip and
        /// Button_Document_Previous_ToolTip above. They hold the shorter texts "Document_Next" and
        /// "Document_Previous".
        /// </summary>
        public const string Document_Next = nameof (Document_Next);
        public const string Document_Previous = nameof (Document_Previous);
        /// <summary>
        /// Document_Title and Documents_Title differ by one letter in both name and value.
        /// </summary>
        public const string Document_Title = nameof (Document_Title);
        public const string Documents_Title = nameof (Documents_Title);
        public const string DocumentStructure_Title = nameof (DocumentStructure_Title);
        public const string Dossier_Title = nameof (Dossier_Title);

        /// <summary>
        /// These entries mix three prefixes: FieldsLocation_, Fields_Header_ and FieldsCollection_.
        /// "FieldsLocation_Title" and "FieldsCollection_Title" do not start with "Fields_", and
        /// FieldsCollection_Title sits between header entries. Order has no effect on any value.
        /// </summary>
        public const string FieldsLocation_Title = nameof (FieldsLocation_Title);
        public const string Fields_Header_DescriptionValue = nameof (Fields_Header_DescriptionValue);
        public const string Fields_Header_DisplayValue = nameof (Fields_Header_DisplayValue);
        public const string Fields_Header_Value = nameof (Fields_Header_Value);
        public const string FieldsCollection_Title = nameof (FieldsCollection_Title);
        public const string Fields_Header_Type = nameof (Fields_Header_Type);
        public const string Fields_Header_NoHeader = nameof (Fields_Header_NoHeader);
        public const string Fields_Header_FieldName = nameof (Fields_Header_FieldName);

        /// <summary>
        /// FreeText comes as a bare name plus _Option and _ToolTip forms, giving three independent
        /// values.
        /// </summary>
        public const string FreeText = nameof (FreeText);
        public const string FreeText_Option = nameof (FreeText_Option);
        public const string FreeText_ToolTip = nameof (FreeText_ToolTip);

        public const string Languages_Title = nameof (Languages_Title);
        /// <summary>
        /// Message_Batch_Save is a separate value from Button_Batch_Save_ToolTip. Shared words in
        /// the names create no link between them.
        /// </summary>
        public const string Message_Batch_Save = nameof (Message_Batch_Save);
        public const string Message_BlackList_Zones_Result = nameof (Message_BlackList_Zones_Result);
        /// <summary>
        /// This is the first of several pairs ending in _Confirm and _Title. The pattern recurs for
        /// RemoveDocument and RemovePage, and ForceField adds a third, bare Message_ForceField.
        /// Each member of a pair is its own constant.
        /// </summary>
        public const string Message_CloseBatch_Confirm = nameof (Message_CloseBatch_Confirm);
        public const string Message_CloseBatch_Title = nameof (Message_CloseBatch_Title);
        /// <summary>
        /// The Message_Error_ entries run from here to Message_Error_Lookup. They are not in
        /// alphabetical order, e.g. Message_Error_BatchAccess follows
        /// Message_Error_BatchSuspending, and the trailing PageTextLoad, View_Update and Lookup
        /// break the sequence.
        /// </summary>
        public const string Message_Error_BatchChangedExternally = nameof (Message_Error_BatchChangedExternally);
        public const string Message_Error_BatchClosing = nameof (Message_Error_BatchClosing);
        public const string Message_Error_BatchFieldsLoad = nameof (Message_Error_BatchFieldsLoad);
        public const string Message_Error_BatchOpenAlready = nameof (Message_Error_BatchOpenAlready);
        public const string Message_Error_BatchOpening = nameof (Message_Error_BatchOpening);
        public const string Message_Error_BatchRejecting = nameof (Message_Error_BatchRejecting);
        public const string Message_Error_BatchSaving = nameof (Message_Error_BatchSaving);
        public const string Message_Error_BatchSuspending = nameof (Message_Error_BatchSuspending);
        public const string Message_Error_BatchAccess = nameof (Message_Error_BatchAccess);
        public const string Message_Error_BlackList = nameof (Message_Error_BlackList);
        public const string Message_Error_Confirmation = nameof (Message_Error_Confirmation);
        public const string Message_Error_DeleteField = nameof (Message_Error_DeleteField);
        public const string Message_Error_DialogLookup = nameof (Message_Error_DialogLookup);
        public const string Message_Error_DocumentFieldsLoad = nameof (Message_Error_DocumentFieldsLoad);
        public const string Message_Error_DocumentValidationFailed = nameof (Message_Error_DocumentValidationFailed);
        public const string Message_Error_DownloadOriginalMail = nameof (Message_Error_DownloadOriginalMail);
        public const string Message_Error_DownloadOriginalDocument = nameof (Message_Error_DownloadOriginalDocument);
        public const string Message_Error_DownloadPDFDocument = nameof (Message_Error_DownloadPDFDocument);
        public const string Message_Error_EmptyDocuments = nameof (Message_Error_EmptyDocuments);
        public const string Message_Error_Extrapolation = nameof (Message_Error_Extrapolation);
        public const string Message_Error_ExtrapolationIncompatibility = nameof (Message_Error_ExtrapolationIncompatibility);
        public const string Message_Error_FieldValidation = nameof (Message_Error_FieldValidation);
        /// <summary>
        /// The three HQImage errors differ only in their tail: Create, OriginalDocumentNotPDF and
        /// Read.
        /// </summary>
        public const string Message_Error_HQImageCreate = nameof (Message_Error_HQImageCreate);
        public const string Message_Error_HQImageOriginalDocumentNotPDF = nameof (Message_Error_HQImageOriginalDocumentNotPDF);
        public const string Message_Error_HQImageRead = nameof (Message_Error_HQImageRead);
        public const string Message_Error_MissingOriginalImportedObject = nameof (Message_Error_MissingOriginalImportedObject);
        public const string Message_Error_NoOriginalDocumentFile = nameof (Message_Error_NoOriginalDocumentFile);
        public const string Message_Error_RemovingDocument = nameof (Message_Error_RemovingDocument);
        public const string Message_Error_RenamingDocument = nameof (Message_Error_RenamingDocument);
        public const string Message_Error_Script = nameof (Message_Error_Script);
        public const string Message_Error_SearchContent = nameof (Message_Error_SearchContent);
        public const string Message_Error_TempExportField = nameof (Message_Error_TempExportField);
        public const string Message_Error_WhiteList = nameof (Message_Error_WhiteList);
        public const string Message_Error_WhiteListIncompatibility = nameof (Message_Error_WhiteListIncompatibility);
        public const string Message_Error_ZoneDeletion = nameof (Message_Error_ZoneDeletion);
        public const string Message_Error_PageTextLoad = nameof (Message_Error_PageTextLoad);
        public const string Message_Error_View_Update = nameof (Message_Error_View_Update);
        public const string Message_Error_Lookup = nameof (Message_Error_Lookup);
        /// <summary>
        /// Result texts are spread across the Message_ family and share only the _Result suffix:
        /// Message_BlackList_Zones_Result, Message_Extrapolation_Result,
        /// Message_SearchContent_Result and Message_WhiteList_Result.
        /// </summary>
        public const string Message_Extrapolation_Result = nameof (Message_Extrapolation_Result);
        /// <summary>
        /// The Message_Field entries from here to Message_FieldRemovedForTraining have no
        /// underscore after Field, so "Message_FieldNotValid" does not start with "Message_Field_".
        /// </summary>
        public const string Message_FieldNeverUsedForExtraction = nameof (Message_FieldNeverUsedForExtraction);
        public const string Message_FieldNotEnabledForTraining = nameof (Message_FieldNotEnabledForTraining);
        public const string Message_FieldNotLinkedNoTraining = nameof (Message_FieldNotLinkedNoTraining);
        public const string Message_FieldNotRemovedForExtraction = nameof (Message_FieldNotRemovedForExtraction);
        public const string Message_FieldNotRemovedFromTraining = nameof (Message_FieldNotRemovedFromTraining);
        public const string Message_FieldNotValid = nameof (Message_FieldNotValid);
        public const string Message_FieldNowEnabledForTraining = nameof (Message_FieldNowEnabledForTraining);
        public const string Message_FieldRemovedForTraining = nameof (Message_FieldRemovedForTraining);
        public const string Message_ForceField = nameof (Message_ForceField);
        public const string Message_ForceField_Title = nameof (Message_ForceField_Title);
        public const string Message_ForceField_Confirm = nameof (Message_ForceField_Confirm);
        /// <summary>
        /// The four Message_Part_ entries line up by name with the four Action_Sub_ entries. The
        /// invalid-documents pair differs, though: AllInvalidDocuments in one family and
        /// InvalidDocuments in the other.
        /// </summary>
        public const string Message_Part_AllDocuments = nameof (Message_Part_AllDocuments);
        public const string Message_Part_CurrentDocument = nameof (Message_Part_CurrentDocument);
        public const string Message_Part_CurrentPage = nameof (Message_Part_CurrentPage);
        public const string Message_Part_InvalidDocuments = nameof (Message_Part_InvalidDocuments);
        public const string Message_RemoveDocument_Confirm = nameof (Message_RemoveDocument_Confirm);
        public const string Message_RemoveDocument_Title = nameof (Message_RemoveDocument_Title);
        public const string Message_RemovePage_Confirm = nameof (Message_RemovePage_Confirm);
        public const string Message_RemovePage_Title = nameof (Message_RemovePage_Title);
        /// <summary>
        /// Message_Spinner_GenerateHQImage stands apart from the four Message_Spinner_Process_
        /// entries, which differ only in their last part.
        /// </summary>
        public const string Message_Spinner_GenerateHQImage = nameof (Message_Spinner_GenerateHQImage);
        public const string Message_Spinner_Process_DocumentLoaded = nameof (Message_Spinner_Process_DocumentLoaded);
        public const string Message_Spinner_Process_BatchLoaded = nameof (Message_Spinner_Process_BatchLoaded);
        public const string Message_Spinner_Process_DocumentValidated = nameof (Message_Spinner_Process_DocumentValidated);
        public const string Message_Spinner_Process_BatchClosed = nameof (Message_Spinner_Process_BatchClosed);
        public const string Message_SearchContent_Result = nameof (Message_SearchContent_Result);
        public const string Message_Table_Lookup_Title = nameof (Message_Table_Lookup_Title);
        public const string Message_TableCannotBeEmpty = nameof (Message_TableCannotBeEmpty);

        /// <summary>
        /// The six Message_Undo_ entries are kept together. They are separate from Action_Undo and
        /// Action_Undo_ToolTip in the Action_ family.
        /// </summary>
        public const string Message_Undo_Add = nameof (Message_Undo_Add);
        public const string Message_Undo_Assign = nameof (Message_Undo_Assign);
        public const string Message_Undo_BlackList = nameof (Message_Undo_BlackList);
        public const string Message_Undo_Confirm = nameof (Message_Undo_Confirm);
        public const string Message_Undo_DescriptionValue = nameof (Message_Undo_DescriptionValue);
        public const string Message_Undo_Remove = nameof (Message_Undo_Remove);

        public const string Message_WhiteList_Result = nameof (Message_WhiteList_Result);
        public const string Message_Zones_Confirmed = nameof (Message_Zones_Confirmed);
        public const string Message_Zones_Deleted = nameof (Message_Zones_Deleted);

        /// <summary>
        /// NewDocumentName, Notes and Options_Title sit outside any multi-entry family and still
        /// hold their own identifiers.
        /// </summary>
        public const string NewDocumentName = nameof (NewDocumentName);

        public const string Notes = nameof (Notes);

        public const string Options_Title = nameof (Options_Title);

        /// <summary>
        /// Predefined mirrors the FreeText layout but has no _Option form, so it has only a bare
        /// and a _ToolTip value.
        /// </summary>
        public const string Predefined = nameof (Predefined);
        public const string Predefined_ToolTip = nameof (Predefined_ToolTip);

        public const string RefusalGround_Title = nameof (RefusalGround_Title);
        public const string Reject = nameof (Reject);
        public const string RenameDocument_Title = nameof (RenameDocument_Title);
        /// <summary>
        /// Result_Next and Result_Previous are distinct from Button_Result_Next_ToolTip and
        /// Button_Result_Previous_ToolTip above.
        /// </summary>
        public const string Result_Next = nameof (Result_Next);
        public const string Result_Previous = nameof (Result_Previous);

        /// <summary>
        /// The three Search_Header_ entries name Document, Found and Page. Search_Placeholder and
        /// SearchDocuments_Title are separate, and "SearchDocuments_Title" does not start with
        /// "Search_".
        /// </summary>
        public const string Search_Header_Document = nameof (Search_Header_Document);
        public const string Search_Header_Found = nameof (Search_Header_Found);
        public const string Search_Header_Page = nameof (Search_Header_Page);
        public const string Search_Placeholder = nameof (Search_Placeholder);
        public const string SearchDocuments_Title = nameof (SearchDocuments_Title);
        public const string Start_Search_ToolTip = nameof (Start_Search_ToolTip);

        public const string SuspendAndSave = nameof (SuspendAndSave);
        public const string SuspendNoSave = nameof (SuspendNoSave);

        /// <summary>
        /// All six TrainingIndicator_ entries end in _ToolTip and have no bare partners.
        /// </summary>
        public const string TrainingIndicator_FieldCanBeTrained_ToolTip = nameof (TrainingIndicator_FieldCanBeTrained_ToolTip);
        public const string TrainingIndicator_FieldHasNoLinkedZone_ToolTip = nameof (TrainingIndicator_FieldHasNoLinkedZone_ToolTip);
        public const string TrainingIndicator_FieldWasTrained_ToolTip = nameof (TrainingIndicator_FieldWasTrained_ToolTip);
        public const string TrainingIndicator_FieldWillBeRemoved_ToolTip = nameof (TrainingIndicator_FieldWillBeRemoved_ToolTip);
        public const string TrainingIndicator_FieldWillBeTrained_ToolTip = nameof (TrainingIndicator_FieldWillBeTrained_ToolTip);
        public const string TrainingIndicator_FieldWillNeverBeExtracted_ToolTip = nameof (TrainingIndicator_FieldWillNeverBeExtracted_ToolTip);

        /// <summary>
        /// Zone_Title and Zoom_Title differ by a single letter in both name and value.
        /// </summary>
        public const string Zone_Title = nameof (Zone_Title);
        public const string Zoom_Title = nameof (Zoom_Title);
    }
}
