/*
 * Holds a flat list of public string constants, each initialized with nameof applied to itself, so
 * every value is exactly its own identifier, e.g. Activity_Reprocess holds "Activity_Reprocess".
 * Names fall into families by prefix: Activity_, Button_, List_, Message_, Confirm_, plus a few
 * standalone names. The class has no state and no methods, and const members are implicitly static
 * with values fixed at compile time.
 */
namespace CyteNix.Resources.Pages
{
    /// <summary>
    /// Button_Cancel here and DocReviewBatchStrings.Button_Cancel are separate constants with the
    /// same text. Renaming one leaves the other untouched.
    /// </summary>
    public class MonitorStrings
    {
        public const string Activity_Reprocess = nameof(Activity_Reprocess);
        public const string Activity_Remove = nameof(Activity_Remove);
        public const string Activity_RemoveAndMove = nameof(Activity_RemoveAndMove);
        public const string Activity_ChangeState = nameof(Activity_ChangeState);
        /// <summary>
        /// The four Activity_ChangeState_ entries name Ready, Reserved, Suspended and Completed.
        /// The Activity_Status_ group below has these four plus Processing and Error, so a
        /// ChangeState value never equals a Status value, e.g. "Activity_ChangeState_Ready" against
        /// "Activity_Status_Ready".
        /// </summary>
        public const string Activity_ChangeState_Ready = nameof(Activity_ChangeState_Ready);
        public const string Activity_ChangeState_Reserved = nameof(Activity_ChangeState_Reserved);
        public const string Activity_ChangeState_Suspended = nameof(Activity_ChangeState_Suspended);
        public const string Activity_ChangeState_Completed = nameof(Activity_ChangeState_Completed);
        public const string Activity_Rollback = nameof(Activity_Rollback);
        public const string Activity_ChangePriority = nameof(Activity_ChangePriority);
        /// <summary>
        /// The space in nameof (Activity_ShowLog) has no effect, and the value is still
        /// "Activity_ShowLog".
        /// </summary>
        public const string Activity_ShowLog = nameof (Activity_ShowLog);
        public const string Activity_ForceDeletion = nameof (Activity_ForceDeletion);
        public const string Activity_Refresh = nameof (Activity_Refresh);
        public const string Activity_ShowHistory = nameof(Activity_ShowHistory);

        public const string Button_Cancel = nameof (Button_Cancel);
        public const string Button_Close = nameof (Button_Close);
        public const string Button_Refresh = nameof (Button_Refresh);
        public const string Button_ResetColumns = nameof (Button_ResetColumns);

        public const string Activity_Status_Ready = nameof (Activity_Status_Ready);
        public const string Activity_Status_Suspended = nameof (Activity_Status_Suspended);
        public const string Activity_Status_Completed = nameof (Activity_Status_Completed);
        public const string Activity_Status_Processing = nameof (Activity_Status_Processing);
        public const string Activity_Status_Reserved = nameof (Activity_Status_Reserved);
        public const string Activity_Status_Error = nameof (Activity_Status_Error);

        /// <summary>
        /// The List_ entries come in two blocks split by a blank line. The split is only layout,
        /// and every entry keeps its own name as its value.
        /// </summary>
        public const string List_Activity = nameof (List_Activity);
        public const string List_ActivityState = nameof (List_ActivityState);
        public const string List_Note = nameof (List_Note);
        public const string List_Account = nameof (List_Account);
        public const string List_Flow = nameof (List_Flow);
        public const string List_User = nameof (List_User);
        public const string List_Priority = nameof (List_Priority);
        public const string List_NbrDocs = nameof (List_NbrDocs);

        public const string List_Id = nameof (List_Id);
        public const string List_Start = nameof (List_Start);
        public const string List_End = nameof (List_End);
        public const string List_State = nameof (List_State);
        public const string List_ImportObjectType = nameof (List_ImportObjectType);
        public const string List_CreationDate = nameof (List_CreationDate);

        public const string Monitor_Title = nameof(Monitor_Title);
        public const string Logging_Title = nameof(Logging_Title);
        public const string ProcessHistory_Title = nameof(ProcessHistory_Title);
        public const string ServiceLogs_Title = nameof (ServiceLogs_Title);
        public const string AutoScroll = nameof (AutoScroll);

        public const string Services = nameof (Services);
        public const string SelectService_Placeholder = nameof (SelectService_Placeholder);

        /// <summary>
        /// Some _batch entries have a partner without that tail, e.g. Message_Error_Reprocess_batch
        /// and Message_Error_Reprocess. For force deletion the stems differ, ForceDeletion_batch
        /// against ForceDelete, and the ChangeState, ChangeActivity and ChangePriority _batch
        /// entries have no partner.
        /// </summary>
        public const string Message_Error_MonitorLog_Initializing = nameof(Message_Error_MonitorLog_Initializing);
        public const string Message_Error_No_Service_Selected = nameof(Message_Error_No_Service_Selected);
        public const string Message_Error_Batch_Outdated = nameof(Message_Error_Batch_Outdated);
        public const string Message_Error_ProcessSteps_Load = nameof(Message_Error_ProcessSteps_Load);
        public const string Message_Error_DownloadLog = nameof(Message_Error_DownloadLog);
        public const string Message_Error_ShowHistory = nameof(Message_Error_ShowHistory);
        public const string Message_Error_Reprocess_batch = nameof(Message_Error_Reprocess_batch);
        public const string Message_Error_ForceDeletion_batch = nameof (Message_Error_ForceDeletion_batch);
        public const string Message_Error_MoveToFolder_batch = nameof(Message_Error_MoveToFolder_batch);
        public const string Message_Error_Delete_batch = nameof(Message_Error_Delete_batch);
        public const string Message_Error_ChangeState_batch = nameof(Message_Error_ChangeState_batch);
        public const string Message_Error_ChangeActivity_batch = nameof(Message_Error_ChangeActivity_batch);
        public const string Message_Error_ChangePriority_batch = nameof(Message_Error_ChangePriority_batch);
        /// <summary>
        /// Message_MoveToFolder_batch sits among the error entries but has no Error_ part, so its
        /// value does not start with "Message_Error_".
        /// </summary>
        public const string Message_MoveToFolder_batch = nameof(Message_MoveToFolder_batch);
        public const string Message_Error_Reprocess = nameof(Message_Error_Reprocess);
        public const string Message_Error_MoveToFolder = nameof(Message_Error_MoveToFolder);
        public const string Message_Error_ForceDelete = nameof (Message_Error_ForceDelete);
        public const string Message_Error_Delete = nameof(Message_Error_Delete);
        public const string Message_Error_BatchLocked = nameof(Message_Error_BatchLocked);
        public const string Message_Error_BatchOutofSync = nameof(Message_Error_BatchOutofSync);
        public const string Message_Error_BatchCorrupt = nameof(Message_Error_BatchCorrupt);
        public const string Message_Error_Remove_BatchProcessing = nameof(Message_Error_Remove_BatchProcessing);
        public const string Message_Error_BatchNotExist = nameof (Message_Error_BatchNotExist);

        public const string Message_Reprocessing = nameof (Message_Reprocessing);
        public const string Message_Reprocessing_Pending = nameof (Message_Reprocessing_Pending);
        /// <summary>
        /// Confirm_ entries come as _Title and _Message pairs for Reprocess, ForceDeletion,
        /// MoveToFolder, Delete, ChangeState and ChangeActivity. There is no Confirm_ pair for
        /// ChangePriority.
        /// </summary>
        public const string Confirm_Reprocess_Title = nameof (Confirm_Reprocess_Title);
        public const string Confirm_Reprocess_Message = nameof (Confirm_Reprocess_Message);

        public const string Confirm_ForceDeletion_Title = nameof (Confirm_ForceDeletion_Title);
        public const string Confirm_ForceDeletion_Message = nameof (Confirm_ForceDeletion_Message);

        public const string Confirm_MoveToFolder_Title = nameof (Confirm_MoveToFolder_Title);
        public const string Confirm_MoveToFolder_Message = nameof (Confirm_MoveToFolder_Message);

        public const string Confirm_Delete_Title = nameof (Confirm_Delete_Title);
        public const string Confirm_Delete_Message = nameof (Confirm_Delete_Message);
        public const string Message_Deletion_Pending = nameof (Message_Deletion_Pending);

        public const string Confirm_ChangeState_Title = nameof (Confirm_ChangeState_Title);
        public const string Confirm_ChangeState_Message = nameof (Confirm_ChangeState_Message);

        public const string Confirm_ChangeActivity_Title = nameof (Confirm_ChangeActivity_Title);
        public const string Confirm_ChangeActivity_Message = nameof (Confirm_ChangeActivity_Message);

        /// <summary>
        /// The six Message_Success_ entries use ForceDelete where the Confirm_ pair above uses
        /// ForceDeletion, so those values do not share that stem.
        /// </summary>
        public const string Message_Success_MoveToFolder = nameof (Message_Success_MoveToFolder);
        public const string Message_Success_ChangeState = nameof (Message_Success_ChangeState);
        public const string Message_Success_ChangeActivity = nameof (Message_Success_ChangeActivity);
        public const string Message_Success_ChangePriority = nameof (Message_Success_ChangePriority);
        public const string Message_Success_ForceDelete = nameof (Message_Success_ForceDelete);
        public const string Message_Success_Delete = nameof (Message_Success_Delete);

        /// <summary>
        /// Search is a bare name with value "Search", distinct from the Search_-prefixed entries in
        /// DocReviewBatchStrings.
        /// </summary>
        public const string Search = nameof (Search);
    }
}
