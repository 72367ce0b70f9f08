/*
 * Defines string constants for the zone selection page, almost all set with nameof so that each
 * value is exactly its own identifier: Button_Yes holds "Button_Yes". The values are names rather
 * than wording, so the text a user sees has to be looked up elsewhere under these names. Because
 * they are const, the compiler copies each value into every assembly that uses it, and a changed
 * value reaches those callers only after they are rebuilt. Three members do not follow the rule
 * that value equals name, and each is noted where it stands.
 */
namespace CyteNix.Resources.Pages
{
    /// <summary>
    /// A static class with only const members holds no state and cannot be instantiated. Const
    /// strings can also be used as switch case labels and as attribute arguments, which static
    /// readonly fields cannot.
    /// </summary>
    public static class ZoneSelectionStrings
    { 
        #region Process Names

        #region Header Actions

        /// <summary>
        /// Most header actions come in pairs: a base constant and the same name with _ToolTip
        /// added, as with Action_BlackList and Action_BlackList_ToolTip, whose values are
        /// "Action_BlackList" and "Action_BlackList_ToolTip". A new action normally gets both
        /// constants.
        /// </summary>
        public const string Action_BlackList = nameof(Action_BlackList);

        /// <summary>
        /// nameof follows the symbol, so renaming this constant with a refactoring tool also
        /// changes its value, for example to "Action_Blocklist_ToolTip". Any text stored outside C#
        /// symbols that matched the old value has to be changed by hand.
        /// </summary>
        public const string Action_BlackList_ToolTip = nameof(Action_BlackList_ToolTip);

        /// <summary>
        /// Action_ClearAllUnconfidentZones and Action_ClearAllZones below are two separate values
        /// that share only the Action_ClearAll start, so each one has to be used exactly.
        /// </summary>
        public const string Action_ClearAllUnconfidentZones = nameof(Action_ClearAllUnconfidentZones);

        public const string Action_ClearAllUnconfidentZones_ToolTip = nameof(Action_ClearAllUnconfidentZones_ToolTip);

        public const string Action_ClearAllZones = nameof(Action_ClearAllZones);

        public const string Action_ClearAllZones_ToolTip = nameof(Action_ClearAllZones_ToolTip);

        public const string Action_ConfirmValues = nameof(Action_ConfirmValues);

        public const string Action_ConfirmValues_ToolTip = nameof(Action_ConfirmValues_ToolTip);

        public const string Action_DeleteValues = nameof(Action_DeleteValues);

        public const string Action_DeleteValues_ToolTip = nameof(Action_DeleteValues_ToolTip);

        /// <summary>
        /// Action_Extrapolate pairs with its tooltip like the other actions. Its error and result
        /// strings are separate constants further down, such as Message_Error_Extrapolation and
        /// Message_Extrapolation_Result.
        /// </summary>
        public const string Action_Extrapolate = nameof(Action_Extrapolate);

        public const string Action_Extrapolate_ToolTip = nameof(Action_Extrapolate_ToolTip);

        public const string Action_SetDescriptionValue = nameof(Action_SetDescriptionValue);

        public const string Action_SetDescriptionValue_ToolTip = nameof(Action_SetDescriptionValue_ToolTip);

        /// <summary>
        /// The four Action_Sub_ constants have no _ToolTip partner, unlike the actions around them.
        /// Their values still equal their names, for example "Action_Sub_AllDocuments".
        /// </summary>
        public const string Action_Sub_AllDocuments = nameof(Action_Sub_AllDocuments);

        public const string Action_Sub_AllInvalidDocuments = nameof(Action_Sub_AllInvalidDocuments);

        public const string Action_Sub_CurrentDocument = nameof(Action_Sub_CurrentDocument);

        public const string Action_Sub_CurrentPage = nameof(Action_Sub_CurrentPage);

        /// <summary>
        /// Action_Undo and its tooltip are separate from the Message_Undo_ constants later in the
        /// class, which all have values of their own.
        /// </summary>
        public const string Action_Undo = nameof(Action_Undo);

        public const string Action_Undo_ToolTip = nameof(Action_Undo_ToolTip);

        public const string Action_WhiteList = nameof(Action_WhiteList);

        public const string Action_WhiteList_ToolTip = nameof(Action_WhiteList_ToolTip);

        /// <summary>
        /// Actions_Title starts with Actions_ rather than Action_, so a search or filter on the
        /// Action_ prefix will not find it.
        /// </summary>
        public const string Actions_Title = nameof(Actions_Title);

        /// <summary>
        /// Action_DeleteSelectedZones has no _ToolTip partner and comes after Actions_Title. The
        /// order of members in the class has no effect on any value.
        /// </summary>
        public const string Action_DeleteSelectedZones = nameof(Action_DeleteSelectedZones);

        #endregion

        #region Buttons

        /// <summary>
        /// Button_Row_Add is singular and Button_Rows_Clear is plural, and the values keep that
        /// exact spelling. Code that writes the text by hand instead of using the constant must
        /// match it letter for letter.
        /// </summary>
        public const string Button_Row_Add = nameof(Button_Row_Add);

        public const string Button_Rows_Clear = nameof(Button_Rows_Clear);

        /// <summary>
        /// Button_No and Button_Yes have no tooltip partners, unlike Button_Cancel, which exists
        /// both as Button_Cancel and as Button_Cancel_ToolTip.
        /// </summary>
        public const string Button_No = nameof(Button_No);

        public const string Button_Yes = nameof(Button_Yes);

        public const string Button_Cancel = nameof(Button_Cancel);

        public const string Button_Cancel_ToolTip = nameof(Button_Cancel_ToolTip);

        public const string Button_Execute = nameof(Button_Execute);

        public const string Button_Help_ToolTip = nameof(Button_Help_ToolTip);

        public const string Button_Save = nameof(Button_Save);

        /// <summary>
        /// The search buttons have Start, Clear and Switch tooltips. Start_Search_ToolTip in the
        /// labels region is a different string from Button_Search_Start_ToolTip, even though both
        /// contain the same words.
        /// </summary>
        public const string Button_Search_Start_ToolTip = nameof(Button_Search_Start_ToolTip);

        public const string Button_Search_Clear_ToolTip = nameof(Button_Search_Clear_ToolTip);

        public const string Button_Add = nameof(Button_Add);

        public const string Button_Search_Switch_ToolTip = nameof(Button_Search_Switch_ToolTip);

        /// <summary>
        /// The space in nameof (...) is allowed and changes nothing: the value is still
        /// "Button_SelectAllDocuments_ToolTip".
        /// </summary>
        public const string Button_SelectAllDocuments_ToolTip = nameof (Button_SelectAllDocuments_ToolTip);

        /// <summary>
        /// BatchClose_Title sits in the Buttons region without a Button_ prefix. A #region only
        /// groups source in the editor and has no effect on names, values or access.
        /// </summary>
        public const string BatchClose_Title = nameof (BatchClose_Title);

        public const string Button_Actions_Collapse_ToolTip = nameof(Button_Actions_Collapse_ToolTip);

        public const string Button_Actions_Expand_ToolTip = nameof(Button_Actions_Expand_ToolTip);

        /// <summary>
        /// The preview and CSV preview downloads for a batch have separate tooltip strings, and the
        /// document-level preview has a third.
        /// </summary>
        public const string Button_Batch_DownloadPreview_ToolTip = nameof(Button_Batch_DownloadPreview_ToolTip);

        public const string Button_Batch_DownloadPreviewCsv_ToolTip = nameof(Button_Batch_DownloadPreviewCsv_ToolTip);

        public const string Button_Batch_Training_DownloadModel_ToolTip = nameof(Button_Batch_Training_DownloadModel_ToolTip);

        public const string Button_Batch_Training_DownloadFiles_ToolTip = nameof(Button_Batch_Training_DownloadFiles_ToolTip);

        /// <summary>
        /// The four box tooltips cover decrease and increase for both height and top, each with its
        /// own value.
        /// </summary>
        public const string Button_Box_DecreaseHeight_ToolTip = nameof(Button_Box_DecreaseHeight_ToolTip);

        public const string Button_Box_DecreaseTop_ToolTip = nameof(Button_Box_DecreaseTop_ToolTip);

        public const string Button_Box_IncreaseHeight_ToolTip = nameof(Button_Box_IncreaseHeight_ToolTip);

        public const string Button_Box_IncreaseTop_ToolTip = nameof(Button_Box_IncreaseTop_ToolTip);

        public const string Button_Document_Delete_ToolTip = nameof(Button_Document_Delete_ToolTip);

        public const string Button_Document_DownloadPDF_ToolTip = nameof(Button_Document_DownloadPDF_ToolTip);

        public const string Button_Document_GenerateHQImage_ToolTip = nameof(Button_Document_GenerateHQImage_ToolTip);

        public const string Button_Document_DownloadPreview_ToolTip = nameof(Button_Document_DownloadPreview_ToolTip);

        public const string Button_Document_ConfirmAll_ToolTip = nameof(Button_Document_ConfirmAll_ToolTip);

        public const string Button_Document_MoveUp_ToolTip = nameof(Button_Document_MoveUp_ToolTip);

        public const string Button_Document_MoveDown_ToolTip = nameof(Button_Document_MoveDown_ToolTip);

        /// <summary>
        /// Button_Document_Next_ToolTip is a different value from Document_Next in the labels
        /// region and from Move_Next, so each of the three has its own text.
        /// </summary>
        public const string Button_Document_Next_ToolTip = nameof(Button_Document_Next_ToolTip);

        public const string Button_Document_Previous_ToolTip = nameof(Button_Document_Previous_ToolTip);

        public const string Button_Document_Rename_ToolTip = nameof(Button_Document_Rename_ToolTip);

        public const string Button_Document_Note_ToolTip = nameof(Button_Document_Note_ToolTip);

        public const string Button_Document_Properties_ToolTip = nameof(Button_Document_Properties_ToolTip);

        public const string Button_Document_Duplicate_ToolTip = nameof(Button_Document_Duplicate_ToolTip);

        public const string Button_Document_MergeToPrevious_ToolTip = nameof(Button_Document_MergeToPrevious_ToolTip);

        public const string Button_Document_Tags_ToolTip = nameof(Button_Document_Tags_ToolTip);

        /// <summary>
        /// Button_Documents_ (plural) and Button_Document_ (singular) are separate prefixes. A
        /// search on one does not find members that use the other.
        /// </summary>
        public const string Button_Documents_Collapse_ToolTip = nameof(Button_Documents_Collapse_ToolTip);

        public const string Button_Documents_Expand_ToolTip = nameof(Button_Documents_Expand_ToolTip);

        /// <summary>
        /// Button_Documents_Previous_Page_ToolTip and Button_Page_Previous_ToolTip are separate
        /// values even though they share words, so using one in place of the other changes which
        /// string is used.
        /// </summary>
        public const string Button_Documents_Previous_Page_ToolTip = nameof(Button_Documents_Previous_Page_ToolTip);

        public const string Button_Documents_Next_Page_ToolTip = nameof(Button_Documents_Next_Page_ToolTip);

        public const string Button_Dossier_CloseBatch_ToolTip = nameof(Button_Dossier_CloseBatch_ToolTip);

        public const string Button_Dossier_SaveBatch_ToolTip = nameof(Button_Dossier_SaveBatch_ToolTip);

        public const string Button_Mode_Panning_ToolTip = nameof(Button_Mode_Panning_ToolTip);

        public const string Button_Mode_Selection_ToolTip = nameof(Button_Mode_Selection_ToolTip);

        public const string Button_AutoLoadNextBatch_ToolTip = nameof(Button_AutoLoadNextBatch_ToolTip);

        public const string Button_ShowBatchFields_ToolTip = nameof(Button_ShowBatchFields_ToolTip);

        public const string Button_ShowDocumentFields_ToolTip = nameof(Button_ShowDocumentFields_ToolTip);

        public const string Button_ShowPageText_ToolTip = nameof(Button_ShowPageText_ToolTip);

        /// <summary>
        /// The page confirm and unconfirm tooltips are two values, as are
        /// Button_Page_Delete_ToolTip and its _Undo partner.
        /// </summary>
        public const string Button_Page_Confirm_ToolTip = nameof(Button_Page_Confirm_ToolTip);

        public const string Button_Page_Delete_ToolTip = nameof(Button_Page_Delete_ToolTip);

        public const string Button_Page_Delete_Undo_ToolTip = nameof(Button_Page_Delete_Undo_ToolTip);

        public const string Button_Page_First_ToolTip = nameof(Button_Page_First_ToolTip);

        public const string Button_Page_Last_ToolTip = nameof(Button_Page_Last_ToolTip);

        public const string Button_Page_Next_ToolTip = nameof(Button_Page_Next_ToolTip);

        public const string Button_Page_Previous_ToolTip = nameof(Button_Page_Previous_ToolTip);

        public const string Button_Page_Unconfirm_ToolTip = nameof(Button_Page_Unconfirm_ToolTip);

        public const string Button_Page_RotateRight_ToolTip = nameof(Button_Page_RotateRight_ToolTip);

        public const string Button_Page_RotateLeft_ToolTip = nameof(Button_Page_RotateLeft_ToolTip);

        /// <summary>
        /// SplitAndKeep and SplitAndClear are separate tooltip strings. The split confirmation and
        /// error strings are separate constants in the messages region.
        /// </summary>
        public const string Button_Page_SplitAndKeep_ToolTip = nameof(Button_Page_SplitAndKeep_ToolTip);

        public const string Button_Page_SplitAndClear_ToolTip = nameof(Button_Page_SplitAndClear_ToolTip);

        public const string Button_Page_MovePrev_ToolTip = nameof(Button_Page_MovePrev_ToolTip);

        public const string Button_Page_MoveNext_ToolTip = nameof(Button_Page_MoveNext_ToolTip);

        /// <summary>
        /// Button_Result_Next_ToolTip and Button_Result_Previous_ToolTip differ from Result_Next
        /// and Result_Previous in the labels region.
        /// </summary>
        public const string Button_Result_Next_ToolTip = nameof(Button_Result_Next_ToolTip);

        public const string Button_Result_Previous_ToolTip = nameof(Button_Result_Previous_ToolTip);

        public const string Button_HighContrast_ToolTip = nameof(Button_HighContrast_ToolTip);

        public const string Button_Zone_DescriptionValue_ToolTip = nameof(Button_Zone_DescriptionValue_ToolTip);

        public const string Button_Zone_FieldName_ToolTip = nameof(Button_Zone_FieldName_ToolTip);

        public const string Button_Zone_NoHeader_ToolTip = nameof(Button_Zone_NoHeader_ToolTip);

        public const string Button_Zone_Preview_ToolTip = nameof(Button_Zone_Preview_ToolTip);

        public const string Button_Zone_Previous_ToolTip = nameof(Button_Zone_Previous_ToolTip);

        public const string Button_Zone_Next_ToolTip = nameof(Button_Zone_Next_ToolTip);

        /// <summary>
        /// The five zoom tooltips, for area, in, out, page and width, are separate from Zoom_Title.
        /// </summary>
        public const string Button_Zoom_Area_ToolTip = nameof(Button_Zoom_Area_ToolTip);

        public const string Button_Zoom_In_ToolTip = nameof(Button_Zoom_In_ToolTip);

        public const string Button_Zoom_Out_ToolTip = nameof(Button_Zoom_Out_ToolTip);

        public const string Button_Zoom_Page_ToolTip = nameof(Button_Zoom_Page_ToolTip);

        public const string Button_Zoom_Width_ToolTip = nameof(Button_Zoom_Width_ToolTip);

        #endregion

        #region Labels and Titles

        /// <summary>
        /// Close and ClosePartial are short names whose values are simply "Close" and
        /// "ClosePartial".
        /// </summary>
        public const string Close = nameof(Close);

        public const string ClosePartial = nameof(ClosePartial);

        public const string Dossier_Title = nameof(Dossier_Title);

        /// <summary>
        /// Message_Unconfident sits among the labels even though it has the Message_ prefix. A
        /// region does not affect the value.
        /// </summary>
        public const string Message_Unconfident = nameof(Message_Unconfident);

        public const string Document_Next = nameof(Document_Next);

        public const string Document_Previous = nameof(Document_Previous);

        public const string Document_Title = nameof(Document_Title);

        public const string Documents_Title = nameof(Documents_Title);

        public const string Documents_PartA = nameof(Documents_PartA);

        public const string Documents_PartB = nameof(Documents_PartB);

        public const string Document_CaptionPages = nameof(Document_CaptionPages);

        public const string FieldsLocation_Title = nameof(FieldsLocation_Title);

        public const string Fields_Header_DescriptionValue = nameof(Fields_Header_DescriptionValue);

        public const string Fields_Header_DisplayValue = nameof(Fields_Header_DisplayValue);

        public const string Fields_Header_Value = nameof(Fields_Header_Value);

        public const string FieldsCollection_Title = nameof(FieldsCollection_Title);

        /// <summary>
        /// FreeText, FreeText_Option and FreeText_ToolTip are three distinct values built on the
        /// same base name.
        /// </summary>
        public const string FreeText = nameof(FreeText);

        public const string FreeText_Option = nameof(FreeText_Option);

        public const string FreeText_ToolTip = nameof(FreeText_ToolTip);

        /// <summary>
        /// The Grids_ constants are separate from the List_ constants in the Grid Column Names
        /// region. Grids_Id holds "Grids_Id" and List_Id holds "List_Id", so the two are not
        /// interchangeable.
        /// </summary>
        public const string Grids_Id = nameof(Grids_Id);

        public const string Grids_Tag1 = nameof(Grids_Tag1);

        public const string Grids_Tag6 = nameof(Grids_Tag6);

        public const string Grids_State = nameof(Grids_State);

        public const string Grids_Note = nameof(Grids_Note);

        public const string Grids_Account = nameof(Grids_Account);

        public const string Grids_Process = nameof(Grids_Process);

        public const string Grids_User = nameof(Grids_User);

        public const string Grids_Priority = nameof(Grids_Priority);

        public const string Grids_NumberOfDocs = nameof(Grids_NumberOfDocs);

        public const string Grids_Created = nameof(Grids_Created);

        /// <summary>
        /// The Group_ constants run G0 to G4 and then G9, with no members for G5 to G8. A string
        /// built as "Group_G" followed by any of those numbers would equal none of these values.
        /// </summary>
        public const string Group_G0 = nameof(Group_G0);

        public const string Group_G1 = nameof(Group_G1);

        public const string Group_G2 = nameof(Group_G2);

        public const string Group_G3 = nameof(Group_G3);

        public const string Group_G4 = nameof(Group_G4);

        public const string Group_G9 = nameof(Group_G9);

        /// <summary>
        /// These Button_ tooltips for bulk selection and bulk delete sit in the labels region
        /// rather than in Buttons, which changes nothing about their values.
        /// </summary>
        public const string Button_BulkClearSelection_ToolTip = nameof(Button_BulkClearSelection_ToolTip);

        public const string Button_BulkAddAllSelection_ToolTip = nameof(Button_BulkAddAllSelection_ToolTip);

        public const string Button_Batch_BulkDelete_ToolTip = nameof(Button_Batch_BulkDelete_ToolTip);

        public const string Bulk_OperationCount = nameof(Bulk_OperationCount);

        public const string Bulk_SearchResult = nameof(Bulk_SearchResult);

        public const string Bulk_AllDocuments = nameof(Bulk_AllDocuments);

        public const string Bulk_Select = nameof(Bulk_Select);

        public const string Bulk_Deselect = nameof(Bulk_Deselect);

        public const string Bulk_Current = nameof(Bulk_Current);

        public const string Bulk_Complete = nameof(Bulk_Complete);

        public const string Bulk_Selection = nameof(Bulk_Selection);

        #endregion

        #region Confirmations and Errors

        /// <summary>
        /// Message_Bulk_AllDocuments and Message_Bulk_Selection differ from Bulk_AllDocuments and
        /// Bulk_Selection above, so the Message_ prefix is part of each value.
        /// </summary>
        public const string Message_Bulk_AllDocuments = nameof(Message_Bulk_AllDocuments);

        public const string Message_Bulk_Selection = nameof(Message_Bulk_Selection);

        public const string Message_BlackList_Zones_Result = nameof(Message_BlackList_Zones_Result);

        public const string Message_BlackList_Zones_Confirm = nameof(Message_BlackList_Zones_Confirm);

        public const string Message_BlackList_Title = nameof(Message_BlackList_Title);

        public const string Message_ClearFields_Title = nameof(Message_ClearFields_Title);

        public const string Message_ClearFields_Confirm = nameof(Message_ClearFields_Confirm);

        public const string Message_CloseBatch_Confirm = nameof(Message_CloseBatch_Confirm);

        public const string Message_CloseBatch_Title = nameof(Message_CloseBatch_Title);

        public const string Message_ConfirmAllPages = nameof(Message_ConfirmAllPages);

        public const string Message_Confirm_Document_Title = nameof(Message_Confirm_Document_Title);

        public const string Message_DeleteFields_Title = nameof(Message_DeleteFields_Title);

        public const string Message_DeleteValues_Confirm = nameof(Message_DeleteValues_Confirm);

        /// <summary>
        /// The Confirm_ group comes in pairs of a _Title and a _Message string. The Message_
        /// confirmations nearby use _Title with _Confirm instead, so the suffix depends on which
        /// group a constant belongs to.
        /// </summary>
        public const string Confirm_SplitDocument_Title = nameof(Confirm_SplitDocument_Title);

        public const string Confirm_SplitDocument_Message = nameof(Confirm_SplitDocument_Message);

        public const string Confirm_PageDelete_Title = nameof(Confirm_PageDelete_Title);

        public const string Confirm_PageDelete_Message = nameof(Confirm_PageDelete_Message);

        public const string Confirm_MergeDocument_Title = nameof(Confirm_MergeDocument_Title);

        public const string Confirm_MergeDocument_Message = nameof(Confirm_MergeDocument_Message);

        public const string Confirm_LargeDownload_Title = nameof(Confirm_LargeDownload_Title);

        public const string Confirm_LargeDownload_Message = nameof(Confirm_LargeDownload_Message);

        public const string Message_Spinner_Download_CreateParts = nameof(Message_Spinner_Download_CreateParts);

        public const string Message_Spinner_Download_DownloadParts = nameof(Message_Spinner_Download_DownloadParts);

        public const string Message_Error_GeneratingPreview_NoZones = nameof(Message_Error_GeneratingPreview_NoZones);

        public const string Message_Error_GeneratingPreview = nameof(Message_Error_GeneratingPreview);

        public const string Message_Error_GeneratingPreviewCsv = nameof(Message_Error_GeneratingPreviewCsv);

        /// <summary>
        /// Message_Error_RemoveLastDocument and Message_Error_DeleteLastDoc are two different
        /// values, so choosing one over the other selects different text.
        /// </summary>
        public const string Message_Error_RemoveLastDocument = nameof(Message_Error_RemoveLastDocument);

        public const string Message_Error_MergeDocument = nameof(Message_Error_MergeDocument);

        public const string Message_Error_PageDeletion = nameof(Message_Error_PageDeletion);

        public const string Message_Error_SplitDocument = nameof(Message_Error_SplitDocument);

        public const string Message_Error_DuplicateDocument = nameof(Message_Error_DuplicateDocument);
        
        public const string Message_Error_ReclassifyDocument = nameof(Message_Error_ReclassifyDocument);

        public const string Message_Error_BatchChangedExternally = nameof(Message_Error_BatchChangedExternally);

        public const string Message_Error_BatchClosing = nameof(Message_Error_BatchClosing);

        public const string Message_Error_BatchOpenAlready = nameof(Message_Error_BatchOpenAlready);

        public const string Message_Error_BatchNotFound = nameof(Message_Error_BatchNotFound);

        public const string Message_Error_BatchOpening = nameof(Message_Error_BatchOpening);

        public const string Message_Error_BatchRejecting = nameof(Message_Error_BatchRejecting);

        /// <summary>
        /// Message_Error_BatchSaving here and Message_Error_SavingBatch further down are distinct
        /// strings, just as Message_Error_BatchClosing is distinct from anything named CloseBatch.
        /// </summary>
        public const string Message_Error_BatchSaving = nameof(Message_Error_BatchSaving);

        public const string Message_Error_BatchSuspending = nameof(Message_Error_BatchSuspending);
        
        public const string Message_Error_BatchAccess = nameof(Message_Error_BatchAccess);

        public const string Message_Error_BlackList = nameof(Message_Error_BlackList);

        public const string Message_Error_Confirmation = nameof(Message_Error_Confirmation);

        public const string Message_Error_DeleteField = nameof(Message_Error_DeleteField);

        public const string Message_Error_DialogLookup = nameof(Message_Error_DialogLookup);

        public const string Message_Error_DocumentValidationFailed = nameof(Message_Error_DocumentValidationFailed);

        public const string Message_Error_EmptyDocuments = nameof(Message_Error_EmptyDocuments);

        public const string Message_Error_Extrapolation = nameof(Message_Error_Extrapolation);

        public const string Message_Error_ExtrapolationIncompatibility = nameof(Message_Error_ExtrapolationIncompatibility);

        public const string Message_Error_FieldValidation = nameof(Message_Error_FieldValidation);

        public const string Message_Error_HelpFileNotFound = nameof(Message_Error_HelpFileNotFound);

        /// <summary>
        /// The three HQImage errors cover create, a non-PDF original document and read. Each has
        /// its own value.
        /// </summary>
        public const string Message_Error_HQImageCreate = nameof(Message_Error_HQImageCreate);

        public const string Message_Error_HQImageOriginalDocumentNotPDF = nameof(Message_Error_HQImageOriginalDocumentNotPDF);

        public const string Message_Error_HQImageRead = nameof(Message_Error_HQImageRead);

        public const string Message_Error_RemovingDocument = nameof(Message_Error_RemovingDocument);

        public const string Message_Error_RenamingDocument = nameof(Message_Error_RenamingDocument);

        public const string Message_Error_ShowDocumentNote = nameof(Message_Error_ShowDocumentNote);

        public const string Message_Error_ShowDocumentTags = nameof(Message_Error_ShowDocumentTags);

        public const string Message_Error_Script = nameof(Message_Error_Script);

        public const string Message_Error_SearchContent = nameof(Message_Error_SearchContent);

        public const string Message_Error_TempExportField = nameof(Message_Error_TempExportField);

        public const string Message_Error_WhiteList = nameof(Message_Error_WhiteList);

        public const string Message_Error_WhiteListIncompatibility = nameof(Message_Error_WhiteListIncompatibility);

        public const string Message_Error_ZoneDeletion = nameof(Message_Error_ZoneDeletion);

        public const string Message_Error_DownloadOriginalMail = nameof(Message_Error_DownloadOriginalMail);

        public const string Message_Error_NoOriginalDocumentFile = nameof(Message_Error_NoOriginalDocumentFile);

        public const string Message_Error_DownloadOriginalDocument = nameof(Message_Error_DownloadOriginalDocument);

        public const string Message_Error_DownloadPDFDocument = nameof(Message_Error_DownloadPDFDocument);

        public const string Message_Error_MissingOriginalImportedObject = nameof(Message_Error_MissingOriginalImportedObject);

        public const string Message_Error_BatchFieldsLoad = nameof(Message_Error_BatchFieldsLoad);

        public const string Message_Error_DocumentFieldsLoad = nameof(Message_Error_DocumentFieldsLoad);

        public const string Message_Error_PageTextLoad = nameof(Message_Error_PageTextLoad);

        public const string Message_Error_OverlappingFields = nameof(Message_Error_OverlappingFields);

        public const string Message_Error_ZoneSelection = nameof(Message_Error_ZoneSelection);

        public const string Message_Error_View_Update = nameof(Message_Error_View_Update);

        public const string Message_Error_GeneralError = nameof(Message_Error_GeneralError);
        
        public const string Message_Error_MoveToDocument = nameof(Message_Error_MoveToDocument);
        
        public const string Message_Error_SavingBatch = nameof(Message_Error_SavingBatch);
        
        public const string Message_Error_DeleteLastDoc = nameof(Message_Error_DeleteLastDoc);

        public const string Message_Error_NoDocumentsBulkSelected = nameof(Message_Error_NoDocumentsBulkSelected);

        public const string Message_Extrapolation_Result = nameof(Message_Extrapolation_Result);

        /// <summary>
        /// The eight Message_Field constants have names that run parallel to the TrainingIndicator
        /// tooltips further down, but none of these values equals any of those.
        /// </summary>
        public const string Message_FieldNeverUsedForExtraction = nameof(Message_FieldNeverUsedForExtraction);

        public const string Message_FieldNotEnabledForTraining = nameof(Message_FieldNotEnabledForTraining);

        public const string Message_FieldNotLinkedNoTraining = nameof(Message_FieldNotLinkedNoTraining);

        public const string Message_FieldNotRemovedForExtraction = nameof(Message_FieldNotRemovedForExtraction);

        public const string Message_FieldNotRemovedFromTraining = nameof(Message_FieldNotRemovedFromTraining);

        public const string Message_FieldNotValid = nameof(Message_FieldNotValid);

        public const string Message_FieldNowEnabledForTraining = nameof(Message_FieldNowEnabledForTraining);

        public const string Message_FieldRemovedForTraining = nameof(Message_FieldRemovedForTraining);

        /// <summary>
        /// The four Message_Part_ constants end in InvalidDocuments, while the matching Action_Sub_
        /// constant ends in AllInvalidDocuments, so their suffixes differ as well as their
        /// prefixes.
        /// </summary>
        public const string Message_Part_AllDocuments = nameof(Message_Part_AllDocuments);

        public const string Message_Part_CurrentDocument = nameof(Message_Part_CurrentDocument);

        public const string Message_Part_CurrentPage = nameof(Message_Part_CurrentPage);

        public const string Message_Part_InvalidDocuments = nameof(Message_Part_InvalidDocuments);

        /// <summary>
        /// The singular and plural RemoveDocument constants, each with _Confirm and _Title, make
        /// four separate values.
        /// </summary>
        public const string Message_RemoveDocument_Confirm = nameof(Message_RemoveDocument_Confirm);

        public const string Message_RemoveDocuments_Confirm = nameof(Message_RemoveDocuments_Confirm);

        public const string Message_RemoveDocument_Title = nameof(Message_RemoveDocument_Title);

        public const string Message_RemoveDocuments_Title = nameof(Message_RemoveDocuments_Title);

        public const string Message_RemovePage_Confirm = nameof(Message_RemovePage_Confirm);

        public const string Message_RemovePage_Title = nameof(Message_RemovePage_Title);

        public const string Message_SavingBatch_Result = nameof(Message_SavingBatch_Result);

        public const string Message_SavingBatchWithDelete_Result = nameof(Message_SavingBatchWithDelete_Result);

        public const string Message_SearchContent_Result = nameof(Message_SearchContent_Result);

        public const string Message_Spinner_Duplicating = nameof(Message_Spinner_Duplicating);

        public const string Message_Spinner_RemovingPage = nameof(Message_Spinner_RemovingPage);
        
        public const string Message_Spinner_MovingPagePrev = nameof (Message_Spinner_MovingPagePrev);

        public const string Message_Spinner_MovingPageNext = nameof(Message_Spinner_MovingPageNext);

        public const string Message_Spinner_SplittingDoc = nameof(Message_Spinner_SplittingDoc);

        public const string Message_Spinner_MergingDoc = nameof (Message_Spinner_MergingDoc);

        public const string Message_Spinner_Extrapolating = nameof(Message_Spinner_Extrapolating);

        public const string Message_Spinner_Extrapolating_Doc = nameof (Message_Spinner_Extrapolating_Doc);

        public const string Message_Spinner_Searching_Doc = nameof(Message_Spinner_Searching_Doc);

        /// <summary>
        /// The four Message_Spinner_Process_ constants cover a loaded document, a loaded batch, a
        /// validated document and a closed batch.
        /// </summary>
        public const string Message_Spinner_Process_DocumentLoaded = nameof(Message_Spinner_Process_DocumentLoaded);

        public const string Message_Spinner_Process_BatchLoaded = nameof(Message_Spinner_Process_BatchLoaded);

        public const string Message_Spinner_Process_DocumentValidated = nameof(Message_Spinner_Process_DocumentValidated);

        public const string Message_Spinner_Process_BatchClosed = nameof(Message_Spinner_Process_BatchClosed);

        /// <summary>
        /// Unlike its neighbours, this value is a literal and does not equal the identifier. The
        /// string is "Message_Spinner_ProcessingAction", without the underscore between Processing
        /// and Action, and renaming the constant with a refactoring tool leaves the string
        /// unchanged.
        /// </summary>
        public const string Message_Spinner_Processing_Action = "Message_Spinner_ProcessingAction";

        public const string Message_Spinner_GenerateHQImage = nameof(Message_Spinner_GenerateHQImage);

        public const string Message_Spinner_Process_ContentSearch = nameof(Message_Spinner_Process_ContentSearch);

        public const string Message_Spinner_PreviewCsv_Generating = nameof(Message_Spinner_PreviewCsv_Generating);

        public const string Message_Spinner_PreviewBatch_Generating = nameof(Message_Spinner_PreviewBatch_Generating);

        public const string Message_Spinner_PreviewDoc_Generating = nameof(Message_Spinner_PreviewDoc_Generating);

        public const string Message_Spinner_Training_Generating = nameof(Message_Spinner_Training_Generating);

        /// <summary>
        /// This is also a literal: the value "Message_Spinner_Training_Downloading" drops the _Pdf
        /// ending of the identifier. The _Csv and _Json constants that follow use nameof, so their
        /// values keep their suffixes.
        /// </summary>
        public const string Message_Spinner_Training_Downloading_Pdf = "Message_Spinner_Training_Downloading";

        public const string Message_Spinner_Training_Downloading_Csv = nameof(Message_Spinner_Training_Downloading_Csv);

        public const string Message_Spinner_Training_Downloading_Json = nameof(Message_Spinner_Training_Downloading_Json);

        public const string Message_Spinner_Zip_Save = nameof(Message_Spinner_Zip_Save);

        public const string Message_Spinner_Zip_Download = nameof(Message_Spinner_Zip_Download);

        public const string Message_Spinner_Zip_Cleanup = nameof(Message_Spinner_Zip_Cleanup);

        public const string Message_Spinner_RotatingPage = nameof(Message_Spinner_RotatingPage);

        public const string Message_SelectTags = nameof(Message_SelectTags);
        public const string Message_Table_Lookup_Title = nameof(Message_Table_Lookup_Title);

        public const string Message_TableCannotBeEmpty = nameof(Message_TableCannotBeEmpty);

        public const string Message_Undo_Add = nameof(Message_Undo_Add);

        public const string Message_Undo_Assign = nameof(Message_Undo_Assign);

        public const string Message_Undo_BlackList = nameof(Message_Undo_BlackList);

        /// <summary>
        /// Message_Undo_Confirm and Message_Confirm_Undo hold the same words in a different order
        /// and are two different values.
        /// </summary>
        public const string Message_Undo_Confirm = nameof(Message_Undo_Confirm);

        public const string Message_Undo_DescriptionValue = nameof(Message_Undo_DescriptionValue);

        public const string Message_Undo_Remove = nameof(Message_Undo_Remove);

        public const string Message_Undo_Title = nameof(Message_Undo_Title);

        public const string Message_Confirm_Undo = nameof(Message_Confirm_Undo);
        
        public const string Message_WhiteList_Result = nameof(Message_WhiteList_Result);

        public const string Message_Zones_Confirmed = nameof(Message_Zones_Confirmed);

        public const string Message_Zones_Deleted = nameof(Message_Zones_Deleted);

        /// <summary>
        /// The four Move_ constants split into plain and _Search forms, so Move_Next and
        /// Move_Next_Search are distinct.
        /// </summary>
        public const string Move_Next = nameof(Move_Next);

        public const string Move_Previous = nameof(Move_Previous);

        public const string Move_Next_Search = nameof(Move_Next_Search);

        public const string Move_Previous_Search = nameof(Move_Previous_Search);

        public const string NewDocumentName = nameof(NewDocumentName);

        public const string Notes = nameof(Notes);

        public const string Options_Title = nameof(Options_Title);

        public const string Predefined = nameof (Predefined);

        public const string Predefined_ToolTip = nameof (Predefined_ToolTip);

        /// <summary>
        /// RefusalGround_Title, Reject, MoveToError, MoveToProcessed and Delete follow the same
        /// rule, so Delete holds just "Delete".
        /// </summary>
        public const string RefusalGround_Title = nameof(RefusalGround_Title);

        public const string Reject = nameof(Reject);

        public const string MoveToError = nameof(MoveToError);

        public const string MoveToProcessed = nameof(MoveToProcessed);

        public const string Delete = nameof(Delete);

        public const string RenameDocument_Title = nameof(RenameDocument_Title);

        public const string DocumentNote_Title = nameof(DocumentNote_Title);

        public const string Tags = nameof(Tags);
        
        public const string DocumentTags_Title = nameof(DocumentTags_Title);

        public const string Result_Next = nameof(Result_Next);

        public const string Result_Previous = nameof(Result_Previous);

        public const string Search_Header_Document = nameof(Search_Header_Document);

        public const string Search_Header_Found = nameof(Search_Header_Found);

        public const string Search_Header_Page = nameof(Search_Header_Page);

        public const string Search_TextPlaceholder = nameof(Search_TextPlaceholder);
        /// <summary>
        /// Search_Placeholder is set to nameof(Search_TextPlaceholder), so its value is
        /// "Search_TextPlaceholder", the same as the constant above. Renaming
        /// Search_TextPlaceholder with a refactoring tool changes both values together, while
        /// renaming Search_Placeholder changes neither value.
        /// </summary>
        public const string Search_Placeholder = nameof(Search_TextPlaceholder);

        public const string Search_TagPlaceholder = nameof(Search_TagPlaceholder);

        public const string SearchDocuments_Title = nameof(SearchDocuments_Title);

        /// <summary>
        /// Start_Search_ToolTip is its own value, separate from Button_Search_Start_ToolTip in the
        /// Buttons region.
        /// </summary>
        public const string Start_Search_ToolTip = nameof(Start_Search_ToolTip);

        public const string Settings_Edit_Title = nameof(Settings_Edit_Title);

        public const string Settings_Show_ToolTip = nameof(Settings_Show_ToolTip);

        public const string SuspendAndSave = nameof(SuspendAndSave);

        public const string SuspendNoSave = nameof(SuspendNoSave);

        /// <summary>
        /// The six TrainingIndicator tooltips use nameof with a space, which yields the plain
        /// identifier.
        /// </summary>
        public const string TrainingIndicator_FieldCanBeTrained_ToolTip = nameof (TrainingIndicator_FieldCanBeTrained_ToolTip);

        public const string TrainingIndicator_FieldHasNoLinkedZone_ToolTip = nameof (TrainingIndicator_FieldHasNoLinkedZone_ToolTip);

        public const string TrainingIndicator_FieldWasTrained_ToolTip = nameof (TrainingIndicator_FieldWasTrained_ToolTip);

        public const string TrainingIndicator_FieldWillBeRemoved_ToolTip = nameof (TrainingIndicator_FieldWillBeRemoved_ToolTip);

        public const string TrainingIndicator_FieldWillBeTrained_ToolTip = nameof (TrainingIndicator_FieldWillBeTrained_ToolTip);

        public const string TrainingIndicator_FieldWillNeverBeExtracted_ToolTip = nameof (TrainingIndicator_FieldWillNeverBeExtracted_ToolTip);

        public const string Zone_Title = nameof(Zone_Title);

        public const string Zoom_Title = nameof(Zoom_Title);

        public const string ZonesOnPage_Title = nameof(ZonesOnPage_Title);

        public const string ZonesOnPage_Header_Text = nameof(ZonesOnPage_Header_Text);

        public const string ZonesOnPage_Header_RefusalGround = nameof(ZonesOnPage_Header_RefusalGround);

        #endregion

        #region HandleBatchError
        
        /// <summary>
        /// Dialog_BatchError_Title and Dialog_BatchError_Return form a title and button pair for
        /// one dialog.
        /// </summary>
        public const string Dialog_BatchError_Title = nameof(Dialog_BatchError_Title);

        public const string Dialog_BatchError_Return = nameof(Dialog_BatchError_Return);
        #endregion

        #region HandleBatchCloseImprecondition

        /// <summary>
        /// Confirm_BatchCloseFailed_Title has two message variants, _Empty and _Invalid, and each
        /// is a separate value.
        /// </summary>
        public const string Confirm_BatchCloseFailed_Title = nameof(Confirm_BatchCloseFailed_Title);

        public const string Confirm_BatchCloseFailed_Empty = nameof(Confirm_BatchCloseFailed_Empty);

        public const string Confirm_BatchCloseFailed_Invalid = nameof(Confirm_BatchCloseFailed_Invalid);
        #endregion

        #endregion
        
        #region Grid Column Names

        /// <summary>
        /// The Grid Column Names region lies outside the Process Names region. Nesting regions
        /// changes nothing, and most members here use the List_ prefix.
        /// </summary>
        public const string List_ActivityName = nameof(List_ActivityName);

        public const string List_Id = nameof(List_Id);

        public const string List_Note = nameof(List_Note);

        /// <summary>
        /// Account and Workflow have no prefix, so Account holds "Account", not "Grids_Account".
        /// </summary>
        public const string Account = nameof(Account);

        public const string Workflow = nameof(Workflow);

        public const string List_ObjectType = nameof(List_ObjectType);

        public const string List_ActivityState = nameof(List_ActivityState);

        public const string List_TypeString = nameof(List_TypeString);

        /// <summary>
        /// List_Priority is distinct from Grids_Priority.
        /// </summary>
        public const string List_Priority = nameof(List_Priority);

        #endregion
    }
}
