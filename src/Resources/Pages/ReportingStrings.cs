/*
 * Holds const key strings for the reporting pages: tracing columns and filters, report selection
 * and parameters, download actions and error texts. Values are copied into callers when compiled
 * and mostly repeat member names. Project, Account, Workflow, FileName, From, To and Name also
 * exist in other key classes with identical values.
 */
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using System.Resources;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Microsoft.AspNetCore.Http;
using System;

namespace CyteNix.Resources.Pages
{
    public static class ReportingStrings
    {
        public const string GeneralTracing = "GeneralTracing";
        public const string CustomReports = "CustomReports";
        /// <summary>
        /// Field label keys run from Received through ProcessCount, each as its own entry.
        /// </summary>
        public const string Received = "Received";
        public const string Processed = "Processed";
        public const string ImportType = "ImportType";
        public const string ObjectId = "ObjectId";
        public const string ProcessId = "ProcessId";
        public const string Sender = "Sender";
        public const string Recipient = "Recipient";
        public const string Subject = "Subject";
        public const string FileFolderName = "FileFolderName";
        public const string FileName = "FileName";
        public const string RootFolder = "RootFolder";
        public const string ProcessState = "ProcessState";
        public const string Project = "Project";
        public const string Account = "Account";
        public const string Workflow = "Workflow";
        public const string Clear = "Clear";
        public const string Run = "Run";
        public const string Action = "Action";
        public const string Period = "Period";
        public const string Note = "Note";
        public const string Flow = "Flow";
        public const string SourceMailFolder = "SourceMailFolder";
        /// <summary>
        /// LicUsage and AdvLicUsage keep their abbreviations in the values, so matching entries
        /// must use the same short forms.
        /// </summary>
        public const string LicUsage = "LicUsage";
        public const string AdvLicUsage = "AdvLicUsage";
        public const string ProcessStart = "ProcessStart";
        public const string ProcessEnd = "ProcessEnd";
        public const string Name = "Name";
        public const string DateReceived = "DateReceived";
        public const string InitProcessAction = "InitProcessAction";
        public const string ProcessCount = "ProcessCount";
        public const string From = "From";
        public const string To = "To";
        /// <summary>
        /// Custom report keys: selection, empty-list text, a parameter heading and required marker,
        /// template, and Excel and PDF download.
        /// </summary>
        public const string SelectReport = "SelectReport";
        public const string Reports = "Reports";
        public const string NoReportsAvailable = "NoReportsAvailable";
        public const string ReportParameters = "ReportParameters";
        public const string ReportParameterRequired = "ReportParameterRequired";
        public const string Template = "Template";
        public const string DownloadExcel = "DownloadExcel";
        public const string DownloadPdf = "DownloadPdf";

        /// <summary>
        /// Button_ keys here cover history, log download, download reactivation and search.
        /// </summary>
        public const string Button_History = "Button_History";
        public const string Button_DownloadLog = "Button_DownloadLog";
        public const string Button_ReactivateDownload = "Button_ReactivateDownload";
        public const string Button_Search = "Button_Search";

        public const string Description = "Description";
        /// <summary>
        /// Error_ keys cover access denial, a missing process, the search description, and three
        /// download availability cases.
        /// </summary>
        public const string Error_AccessDenied = "Error_AccessDenied";
        public const string Error_ProcessNotFound = "Error_ProcessNotFound";
        public const string Error_SearchDescription = "Error_SearchDescription";
        public const string Error_NoDownloadAvailable = "Error_NoDownloadAvailable";
        public const string Error_DownloadNoLongerAvailable = "Error_DownloadNoLongerAvailable";
        public const string Error_ReactivateDownload = "Error_ReactivateDownload";
        /// <summary>
        /// A download-ready notice and a history user label close the set.
        /// </summary>
        public const string Message_ProcessAvailableForDownload = "Message_ProcessAvailableForDownload";
        public const string ProcessHistory_User = "ProcessHistory_User";
    }
}
