/*
 * Holds the display data for one selectable action: names, tooltip, popup header, icon and its
 * size, and enabled and selected state. It also keeps a lazily created list of sub-items. Dispose
 * clears and drops that list once.
 */
using Serilog;
using System;
using System.Collections.Generic;

namespace CyteNix.Data.ZoneSelection
{
    public class ActionItem
    {
        List<ActionSubItem> items;
        bool isDisposed = false;

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ToolTip { get; set; }
        public string PopupHeader { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsSelected { get; set; }
        public string Icon { get; set; }
        public int IconWidth { get; set; }
        public int IconHeight { get; set; }
        public List<ActionSubItem> Items
        {
            get
            {
                if (items == null)
                {
                    items = new List<ActionSubItem>();
                }

                return items;
            }
        }

        /// <summary>
        /// The log call comes before the disposed check, so a second Dispose still logs but
        /// otherwise does nothing.
        /// </summary>
        public void Dispose()
        {
            Log.Information("Disposing ActionItem");
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            Log.Information("Disposing ActionItem {disposing}", disposing);

            if (this.isDisposed)
                return;

            if (disposing)
            {
                if (Items != null)
                {
                    Items.Clear();
                    items = null;
                }
            }

            isDisposed = true;
        }
    }
}
