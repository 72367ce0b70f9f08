/*
 * Backs the zone description dialog, which offers a free-text entry followed by the entries of a
 * tag dictionary. When a dictionary is given, index 0 of Items is the localized free-text option.
 * The constructor preselects the dictionary entry matching the current description, or index 0
 * when isFreeText is set. Choosing an entry through SelectedIndex or SelectedValue writes the
 * entry's replace value, or its key, into DescriptionValue.
 */
using CECommon.Structures;
using CEImport;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Shared;
using CyteNix.Pages;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class ZoneDescriptionTextDialogViewModel : IDisposable
    {
        #region Constructors

        public ZoneDescriptionTextDialogViewModel(string descriptionValue, CEActExtraction.Settings.ExtractionTypes.Dictionary dict, Action closeAction,
                                                IStringLocalizer<ZoneSelectionBatch> localizer, bool isFreeText)
        {
            this.CloseAction = closeAction;
            this.Localize = localizer;
            this.DescriptionValue = descriptionValue;

            if (dict != null)
            {
                dict.LoadDataList();

                // data not loaded yet, remove database to force reload
                if (!dict.DictionaryDataList.Any())
                {
                    dict.UnloadDatabase();
                    dict.LoadDataList();
                }

                // Added before the dictionary entries, so index 0 means free text throughout.
                Items.Add(new CECommon.Structures.DictionaryData(Localize["FreeText_Option"])); 
                int selIndex = 0;
                foreach (CECommon.Structures.DictionaryData item in dict.DictionaryDataList)
                {
                    Items.Add(item);
                    // Keys containing a parenthesis are matched on the text between the first '('
                    // and the next ')'. For key "Name (ABC)" the split gives "Name ", "ABC" and
                    // "", so a description of "abc" selects it. Other keys must match whole,
                    // ignoring case.
                    if (item.Key.Contains("("))
                    {
                        string[] words = item.Key.Split(new[] { '(', ')' });
                        if (words[1].Equals(descriptionValue, StringComparison.OrdinalIgnoreCase))
                        {
                            // items.Count - 1 is the index just added. Later matches overwrite
                            // earlier ones, so the last matching entry wins; with no match the
                            // free-text entry stays selected.
                            selIndex = items.Count - 1;
                        }
                    }
                    else if (item.Key.Equals(descriptionValue, StringComparison.OrdinalIgnoreCase))
                    {
                        selIndex = items.Count - 1;
                    }
                }
                // Assigning the field bypasses the SelectedIndex setter, so DescriptionValue keeps
                // the value passed in.
                this.selectedIndex = selIndex;
            }
            if(isFreeText)
            {
                // isFreeText overrides any match found above.
                selectedIndex = 0;
            }
        }

        #endregion

        #region Properties

        private IStringLocalizer<ZoneSelectionBatch> Localize { get; set; }
        internal Action CloseAction { get; set; }
        public string DescriptionValue { get; set; }

        private List<CECommon.Structures.DictionaryData> items;
        /// <summary>
        /// Created lazily. Without a dictionary it stays empty, and SelectedValue, which reads
        /// Items[SelectedIndex], needs at least one entry.
        /// </summary>
        public List<CECommon.Structures.DictionaryData> Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<CECommon.Structures.DictionaryData>();
                }
                return items;
            }
        }

        private int selectedIndex = 0;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            // Index 0 (free text) leaves DescriptionValue as typed; any higher index replaces it
            // with the entry's ReplaceValue, or its Key when ReplaceValue is blank.
            set
            {
                selectedIndex = value;
                if(value > 0)
                {
                    DescriptionValue = String.IsNullOrWhiteSpace(Items[selectedIndex].ReplaceValue) ? Items[selectedIndex].Key : Items[selectedIndex].ReplaceValue;
                }
            }
        }

        private string selectedValue;
        public string SelectedValue
        {
         
            get
            {
                return  Items[SelectedIndex].Key;
            }
            // Unknown values are ignored, and a key is found with case-sensitive Equals. Unlike
            // SelectedIndex, choosing the free-text entry here empties DescriptionValue.
            set
            {
                if (Items.FindIndex(p => p.Key.Equals(value)) > -1)
                {
                    SelectedIndex = Items.FindIndex(p => p.Key.Equals(value));
                    selectedValue = value;
                    if (SelectedIndex > 0)
                    {
                        DescriptionValue = String.IsNullOrWhiteSpace(Items[selectedIndex].ReplaceValue) ? Items[selectedIndex].Key : Items[selectedIndex].ReplaceValue;
                    }
                    else
                    {
                        DescriptionValue = "";
                    }
                }
            }
        }

        public bool ItemsVisibility
        {
            get { return items != null && items.Count > 0; }
        }

        /// <summary>
        /// True while the free-text entry is selected.
        /// </summary>
        public bool FreeTextVisibility
        {
            get
            {
                return selectedIndex == 0;
            }
        }
        #endregion

        #region IDisposable Support

        private bool isDisposed;

        public void Dispose()
        {
            Log.Debug("Disposing ZoneDescriptionTextDialog");
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Debug("Disposing ZoneDescriptionTextDialog {disposing}", disposing);
            if (isDisposed)
            {
                return;
            }

            // Items is emptied and then dropped; reading Items after disposal creates a fresh
            // empty list.
            if (disposing)
            {
                CloseAction = null;
                Items.Clear();
                items = null;
                Localize = null;
            }

            isDisposed = true;
        }
        #endregion

   }
}
