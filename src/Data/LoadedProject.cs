using CECommon.Structures;
using CEImport.Settings;
using System;
using System.Collections.Generic;

namespace CyteNix.Data
{
    /// <summary>
    /// Used to store project in memory
    /// </summary>
    public class LoadedProject
    {
        /// <summary>
        /// When the project was last modified / saved
        /// </summary>
        public DateTime LastModified { get; set; }

        /// <summary>
        /// Project settings
        /// </summary>
        public CEBaseSettings Settings { get; set; }

        /// <summary>
        /// Project ID
        /// </summary>
        public Guid ProjectGuid { get; set; }

        /// <summary>
        /// Project file
        /// </summary>
        public string ProjectPath { get; set; }

        /// <summary>
        /// Error during the loading
        /// </summary>
        public string LoadedNote { get; set; }

        /// <summary>
        /// When true, project is ok
        /// </summary>
        public bool IsLoaded { get; set; }

        /// <summary>
        /// Import fields kept per account in this project.
        /// </summary>
        public List<LoadedAccount> AccountList { get; set; }
    }

    /// <summary>
    /// Pairs an account with the API import fields it uses.
    /// </summary>
    public class LoadedAccount
    {
        public LoadedAccount(Guid accountId, List<ApiImportField> importFields)
        {
            this.AccountId = accountId;
            this.ApiImportFields = importFields;
        }

        public Guid AccountId { get; set; }
        public List<ApiImportField> ApiImportFields { get; set; }
    }

    /// <summary>
    /// One page of results, with totals for the whole query.
    /// </summary>
    public class PagedResult<T>
    {
        public List<T> Items { get; set; }
        public int TotalRecords { get; set; }
        public int TotalPages { get; set; }
    }
}
