/*
 * Backs the document tag dialog. Tags holds the document's chosen tags, and Items holds the
 * choices offered: tag dictionary keys, tags used by other documents and the document's own tags.
 * AddFreeText moves typed text from DescriptionValue into both lists.
 */
using CECommon.Structures;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Shared;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Pages;
using Serilog;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Text.Json;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class DocumentTagDialogViewModel
    {
        #region Constructors

        public DocumentTagDialogViewModel(CEActExtraction.Settings.ExtractionTypes.Dictionary dict, List<string> tags, List<string> customTags, IStringLocalizer<ZoneSelectionBatch> localizer, Action closeAction)
        {
            // Tags is a new list filled from the argument, so adding to it leaves the caller's
            // list untouched.
            this.Tags = new List<string>();
            this.Tags.AddRange(tags);
            this.CloseAction = closeAction;
            this.Localize = localizer;

            if (dict != null)
            {
                dict.LoadDataList();

                // data not loaded yet, remove database to force reload
                if (!dict.DictionaryDataList.Any())
                {
                    // If the first load yields nothing, the database is unloaded and loaded once
                    // more; a list that is still empty just contributes no dictionary items.
                    dict.UnloadDatabase();
                    dict.LoadDataList();
                }

                foreach(CECommon.Structures.DictionaryData item in dict.DictionaryDataList)
                {
                    // Dictionary keys are added without a duplicate check; the later loops skip
                    // entries already present, using a case-sensitive comparison.
                    Items.Add(item.Key);
                }
            }

            foreach(string customtag in customTags)
            {
                if (!Items.Contains(customtag))
                    Items.Add(customtag);
            }

            // Current tags are merged last, so each chosen tag is also offered as a choice.
            foreach(string tag in tags)
            {
                if (!Items.Contains(tag))
                    Items.Add(tag);
            }
        }

        #endregion

        #region Properties
       
        private IStringLocalizer<ZoneSelectionBatch> Localize { get; set; }
        // keep tags,  this is a subset from base items list
        public List<string> Tags { get; set; }

        public string DescriptionValue { get; set; }

        private List<string> items;
        /// <summary>
        /// Created on first read, so Items is never null for callers; ItemsVisibility reads the
        /// field and stays false without creating it.
        /// </summary>
        public List<string> Items { get 
            {
                if(items == null)
                {
                    items = new List<string>();
                }
                return items; 
            } 
            set
            {
                items = value;
            }
        }

        public bool ItemsVisibility
        {
            get { return items != null && items.Count > 0; }
        }

        internal Action CloseAction { get; set; }

        #endregion

        public void AddFreeText()
        {
            // Tags are compared ignoring case but Items exactly: with Tags holding "Foo", typing
            // "foo" adds nothing to Tags yet adds "foo" to Items.
            if(!String.IsNullOrWhiteSpace(DescriptionValue) && !Tags.Any(p => p.Equals(DescriptionValue, StringComparison.OrdinalIgnoreCase)))
            {
                Tags.Add(DescriptionValue);
                // After an add, the list is replaced by a fresh copy, so its reference changes.
                Tags = new List<string>(Tags);
            }

            if(!String.IsNullOrWhiteSpace(DescriptionValue) && !Items.Any(p => p.Equals(DescriptionValue)))
            {
                Items.Add(DescriptionValue);
                Items = new List<string>(Items);
            }

            // The input is cleared whether or not anything was added.
            DescriptionValue = "";
        }
    }
}
