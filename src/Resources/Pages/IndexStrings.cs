/*
 * Holds const key strings for the main pages: navigation areas, list columns, activity states,
 * filters, download prompts, batch import and spinners. Each value is embedded into referencing
 * code at compile time, so changing a value takes effect only after callers are rebuilt. Values
 * mostly repeat member names, and the value is what leaves this class.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;

namespace CyteNix.Resources.Pages
{
    public static class IndexStrings
    {
        /// <summary>
        /// Four area keys, followed by general action keys.
        /// </summary>
        public const string Reporting = "Reporting";
        public const string Dashboard = "Dashboard";
        public const string Monitor = "Monitor";
        public const string Admin = "Admin";

        public const string LogIn = "Login";
        public const string LogOut = "Logout";
        public const string Refresh = "Refresh";
        public const string Import = "Import";
        public const string Overview = "Overview";
        public const string Search = "Search";
        
        /// <summary>
        /// Cancel is a separate key from AdminStrings.Button_Cancel, which has a different value.
        /// </summary>
        public const string Cancel = "Cancel";

        /// <summary>
        /// List_ keys label ten list columns, from Id to Priority. List_NbrDocs keeps its
        /// abbreviation in the value, so its entry must use the short form.
        /// </summary>
        public const string List_Id = "List_Id";
        public const string List_ActivityState = "List_ActivityState";
        public const string List_ActivityName = "List_ActivityName";
        public const string List_TypeString = "List_TypeString";
        public const string List_Note = "List_Note";
        public const string List_User = "List_User";
        public const string List_NbrDocs = "List_NbrDocs";
        public const string List_CreationDate = "List_CreationDate";
        public const string List_ObjectType = "List_ObjectType";
        public const string List_Priority = "List_Priority";


        /// <summary>
        /// Activity status keys; the three Processing keys are numbered 1 to 3 and are separate
        /// entries.
        /// </summary>
        public const string Activity_Status_Completed = "Activity_Status_Completed";
        public const string Activity_Status_Error = "Activity_Status_Error";
        public const string Activity_Status_Processing1 = "Activity_Status_Processing1";
        public const string Activity_Status_Processing2 = "Activity_Status_Processing2";
        public const string Activity_Status_Processing3 = "Activity_Status_Processing3";
        public const string Activity_Status_Rejected = "Activity_Status_Rejected";
        public const string Activity_Status_Imported = "Activity_Status_Imported";
        /// <summary>
        /// ModuleZoneSelection has Ready and Suspended keys, while ModuleDocReview and
        /// ModuleValidation have one key each.
        /// </summary>
        public const string ModuleZoneSelection_Ready = "ModuleZoneSelection_Ready";
        public const string ModuleZoneSelection_Suspended = "ModuleZoneSelection_Suspended";
        public const string ModuleDocReview = "ModuleDocReview";
        public const string ModuleValidation = "ModuleValidation";
        public const string Process = "Process";
        public const string Download = "Download";
        
        /// <summary>
        /// Settings keys: two titles and the Apply and Reset buttons.
        /// </summary>
        public const string UserSettings_Title = "UserSettings_Title";
        public const string Columns_Title = "Columns_Title";
        public const string Button_Apply = "Button_Apply";
        public const string Button_Reset = "Button_Reset";
        /// <summary>
        /// Eight filter keys: Contains, StartsWith, EndsWith, From, Until, And, Or and All.
        /// </summary>
        public const string Filter_Contains = "Filter_Contains";
        public const string Filter_StartsWith = "Filter_StartsWith";
        public const string Filter_EndsWith = "Filter_EndsWith";
        public const string Filter_From = "Filter_From";
        public const string Filter_Until = "Filter_Until";
        public const string Filter_And = "Filter_And";
        public const string Filter_Or = "Filter_Or";
        public const string Filter_All = "Filter_All";

        /// <summary>
        /// Download prompts come in two title and message pairs, normal and large. The part
        /// spinners pair CreateParts with DownloadParts.
        /// </summary>
        public const string Confirm_Download_Title = "Confirm_Download_Title";
        public const string Confirm_Download = "Confirm_Download";
        public const string Error_Download = "Error_Download";
        public const string Error_Refresh = "Error_Refresh";
        public const string Confirm_LargeDownload_Title = "Confirm_LargeDownload_Title";
        public const string Confirm_LargeDownload_Message = "Confirm_LargeDownload_Message";
        public const string Message_Spinner_Download_CreateParts = "Message_Spinner_Download_CreateParts";
        public const string Message_Spinner_Download_DownloadParts = "Message_Spinner_Download_DownloadParts";

        /// <summary>
        /// Batch import keys: process selectors with Select and no-available variants for project,
        /// account and workflow, followed by file table columns.
        /// </summary>
        public const string ImportBatch = "ImportBatch";
        public const string Back = "Back";
        public const string Project = "Project";
        public const string Account = "Account";
        public const string Workflow = "Workflow";
        public const string SelectProject = "SelectProject";
        public const string SelectAccount = "SelectAccount";
        public const string SelectWorkflow = "SelectWorkflow";
        public const string NoProjectsAvailable = "NoProjectAvailable";
        public const string NoAccountsAvailable = "NoAccountsAvailable";
        public const string NoWorkflowsAvailable = "NoWorkflowsAvailable";
        public const string AddFiles = "AddFiles";
        public const string AddFolder = "AddFolder";
        public const string FileName = "FileName";
        public const string FileSize = "FileSize";
        public const string FileState = "FileState";
        public const string FileInProgress = "FileInProgress";
        public const string BatchDescription = "BatchDescription";
        /// <summary>
        /// Error_ keys for import checks: a missing process, files, description or workflow, too
        /// many or empty files, upload failures and cancellation.
        /// </summary>
        public const string Error_NoProcess = "Error_NoProcess";
        public const string Error_NoFiles = "Error_NoFiles";
        public const string Error_TooManyFiles = "Error_TooManyFiles";
        public const string Error_NoDescription = "Error_NoDescription";
        public const string Error_UploadRetry = "Error_UploadRetry";
        public const string Error_Upload = "Error_Upload";
        public const string Error_NoWorkflow = "Error_NoWorkflow";
        public const string Error_EmptyFiles = "Error_EmptyFiles";
        /// <summary>
        /// Upload outcome keys, plus the waiting state label.
        /// </summary>
        public const string Message_Uploaded = "Message_Uploaded";
        public const string Message_Uploaded_Title = "Message_Uploaded_Title";
        public const string Message_Empty_Files = "Message_Empty_Files";
        public const string State_Waiting = "State_Waiting";
        public const string Error_Cancelled = "Error_Cancelled";

        /// <summary>
        /// Spinner keys for the import steps: files, start, commit, cancelling, retry and
        /// downloading.
        /// </summary>
        public const string Message_Spinner_Files = "Message_Spinner_Files";
        public const string Message_Spinner_Start = "Message_Spinner_Start";
        public const string Message_Spinner_Commit = "Message_Spinner_Commit";
        public const string Message_Spinner_Cancelling = "Message_Spinner_Cancelling";
        public const string Message_Spinner_Files_Retry = "Message_Spinner_Files_Retry";
        public const string Message_Spinner_Downloading = "Message_Spinner_Downloading";
        public const string Message_Spinner_Download_Complete = "Message_Spinner_Files_Retry";
        
    }
}
