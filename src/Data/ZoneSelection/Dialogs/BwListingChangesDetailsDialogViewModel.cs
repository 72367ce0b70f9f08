/*
 * Backs a dialog that lists blacklist, whitelist and refusal-ground changes in one paged,
 * searchable view. Each tab's filter method narrows its list by case-insensitive search text and
 * sorts it by document name. The paginated methods slice that result by PageNumber and PageSize,
 * and the selection methods reuse the same slice, so selecting all affects only the visible page.
 * UpdateTotalCount has to run after the search text or tab changes, because TotalPages and the
 * navigation limits are derived from TotalCount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CECommon.Interfaces;

namespace CyteNix.Data.ZoneSelection.Dialogs
{
    public class BwListingChangesDetailsDialogViewModel
    {
        public List<BwListingChange> BlacklistChanges { get; set; } = new List<BwListingChange>();
        public List<BwListingChange> WhitelistChanges { get; set; } = new List<BwListingChange>();
        public List<BwListingChange> RefusalGroundChanges { get; set; } = new List<BwListingChange>();

        public bool IsVisible { get; set; }

        // Pagination properties
        public int PageNumber { get; set; } = 0;
        public int PageSize { get; set; } = 10;
        public int TotalCount { get; set; } = 0;
        /// <summary>
        /// Holds the zero-based index of the last page, not a page count. With 25 items at 10 per
        /// page, (25 - 1) / 10 = 2, so the pages are 0 to 2; with no items the value is 0.
        /// </summary>
        public int TotalPages => TotalCount > 0 ? (TotalCount - 1) / PageSize : 0;
        public bool IsEditingPage { get; set; } = false;
        /// <summary>
        /// InputPage is 1-based, unlike PageNumber.
        /// </summary>
        public int InputPage { get; set; } = 1;
        public List<int> PageSizes { get; } = new List<int> { 5, 10, 20, 50, 100 };

        // Pagination control methods
        public void InitializePagination()
        {
            PageNumber = 0;
            IsEditingPage = false;
            InputPage = 1;
        }

        public void GoToPage(int page)
        {
            // Takes a 1-based page and clamps it into 0..TotalPages. With TotalPages 2, page 7
            // becomes 2 and page 0 becomes 0.
            var pageNumber = Math.Max(0, Math.Min(page - 1, TotalPages));
            PageNumber = pageNumber;
        }

        public void PreviousPage()
        {
            if (PageNumber > 0)
                PageNumber--;
        }

        public void NextPage()
        {
            // Stops at TotalPages because that is the last valid index.
            if (PageNumber < TotalPages)
                PageNumber++;
        }

        public void EnablePageEdit()
        {
            IsEditingPage = true;
            // Shows the current page 1-based in the edit value.
            InputPage = PageNumber + 1;
        }

        public void SubmitPageEdit()
        {
            IsEditingPage = false;
            // Clamps the typed 1-based page to 1..TotalPages + 1 before storing it 0-based. With
            // TotalPages 2, typing 9 lands on index 2.
            var validPage = Math.Max(1, Math.Min(InputPage, TotalPages + 1));
            PageNumber = validPage - 1;
        }

        public void CancelPageEdit()
        {
            IsEditingPage = false;
        }

        public void ChangePageSize(int newPageSize)
        {
            // TotalPages follows the new size at once, since it is computed from TotalCount on
            // each read.
            PageSize = newPageSize;
            PageNumber = 0; // Reset to first page with new page size
        }

        public void ResetToFirstPage()
        {
            PageNumber = 0;
        }

        // Filtering and sorting methods
        public IEnumerable<BwListingChange> GetFilteredBlacklistChanges(string searchText = "")
        {
            // A null list is treated as empty; the blacklist search matches Term only.
            var filtered = BlacklistChanges ?? new List<BwListingChange>();

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                filtered = filtered.Where(c =>
                    c.Term.Contains(searchText, StringComparison.OrdinalIgnoreCase))
                    .ToList();
            }

            // OrderBy is stable, so changes with the same document name keep their list order.
            var ordered = filtered.OrderBy(c => c.DocumentName).ToList();

            return ordered;
        }

        public IEnumerable<BwListingChange> GetFilteredWhitelistChanges(string searchText = "")
        {
            var filtered = WhitelistChanges ?? new List<BwListingChange>();

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // The whitelist search also matches DescriptionValue when that value is not blank.
                filtered = filtered.Where(c =>
                    c.Term.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrWhiteSpace(c.DescriptionValue) && c.DescriptionValue.Contains(searchText, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var ordered = filtered.OrderBy(c => c.DocumentName).ToList();

            return ordered;
        }

        public IEnumerable<BwListingChange> GetFilteredRefusalGroundChanges(string searchText = "")
        {
            var filtered = RefusalGroundChanges ?? new List<BwListingChange>();

            if (!string.IsNullOrWhiteSpace(searchText))
            {
                // The refusal-ground search matches Term, either description value, or the
                // document name.
                filtered = filtered.Where(c =>
                    c.Term.Contains(searchText, StringComparison.OrdinalIgnoreCase) ||
                    (!string.IsNullOrWhiteSpace(c.ExistingDescriptionValue) && c.ExistingDescriptionValue.Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrWhiteSpace(c.NewDescriptionValue) && c.NewDescriptionValue.Contains(searchText, StringComparison.OrdinalIgnoreCase)) ||
                    (!string.IsNullOrWhiteSpace(c.DocumentName) && c.DocumentName.Contains(searchText, StringComparison.OrdinalIgnoreCase)))
                    .ToList();
            }

            var ordered = filtered.OrderBy(c => c.DocumentName).ToList();

            return ordered;
        }

        // Paginated results
        public IEnumerable<BwListingChange> GetPaginatedBlacklistChanges(string searchText = "")
        {
            var filtered = GetFilteredBlacklistChanges(searchText);
            // PageNumber 2 with PageSize 10 skips 20 items and returns the next 10, or fewer on
            // the last page.
            return filtered.Skip(PageNumber * PageSize).Take(PageSize);
        }

        public IEnumerable<BwListingChange> GetPaginatedWhitelistChanges(string searchText = "")
        {
            var filtered = GetFilteredWhitelistChanges(searchText);
            return filtered.Skip(PageNumber * PageSize).Take(PageSize);
        }

        public IEnumerable<BwListingChange> GetPaginatedRefusalGroundChanges(string searchText = "")
        {
            var filtered = GetFilteredRefusalGroundChanges(searchText);
            return filtered.Skip(PageNumber * PageSize).Take(PageSize);
        }

        // Count methods for UI updates
        public void UpdateTotalCount(string activeTab, string searchText = "")
        {
            // The tab names are compared exactly; any other value, including null, counts as the
            // whitelist tab.
            if (activeTab == "blacklist")
                TotalCount = GetFilteredBlacklistChanges(searchText).Count();
            else if (activeTab == "refusalground")
                TotalCount = GetFilteredRefusalGroundChanges(searchText).Count();
            else
                TotalCount = GetFilteredWhitelistChanges(searchText).Count();
        }

        /// <summary>
        /// Makes the same choice as UpdateTotalCount but returns the count without storing it.
        /// </summary>
        public int GetCurrentTotalCount(string activeTab, string searchText = "")
        {
            if (activeTab == "blacklist")
                return GetFilteredBlacklistChanges(searchText).Count();
            else if (activeTab == "refusalground")
                return GetFilteredRefusalGroundChanges(searchText).Count();
            else
                return GetFilteredWhitelistChanges(searchText).Count();
        }

        // Selection methods - return current page changes
        public bool IsAllBlacklistSelected(string searchText = "")
        {
            var currentChanges = GetPaginatedBlacklistChanges(searchText).ToList();
            // An empty page reports false, so a page with nothing on it is never "all selected".
            return currentChanges.Any() && currentChanges.All(c => c.IsSelected);
        }

        public bool IsAllWhitelistSelected(string searchText = "")
        {
            var currentChanges = GetPaginatedWhitelistChanges(searchText).ToList();
            return currentChanges.Any() && currentChanges.All(c => c.IsSelected);
        }

        public bool IsAllRefusalGroundSelected(string searchText = "")
        {
            var currentChanges = GetPaginatedRefusalGroundChanges(searchText).ToList();
            return currentChanges.Any() && currentChanges.All(c => c.IsSelected);
        }

        public void ToggleAllBlacklist(bool isSelected, string searchText = "")
        {
            // Changes only the items on the current page of the filtered list; other pages keep
            // their selection.
            foreach (var change in GetPaginatedBlacklistChanges(searchText))
            {
                change.IsSelected = isSelected;
            }
        }

        public void ToggleAllWhitelist(bool isSelected, string searchText = "")
        {
            foreach (var change in GetPaginatedWhitelistChanges(searchText))
            {
                change.IsSelected = isSelected;
            }
        }

        public void ToggleAllRefusalGround(bool isSelected, string searchText = "")
        {
            foreach (var change in GetPaginatedRefusalGroundChanges(searchText))
            {
                change.IsSelected = isSelected;
            }
        }

        public int GetSelectedCount()
        {
            // Counts across all three full lists and ignores the search text and page, so it
            // includes selections made on other pages and tabs.
            return (BlacklistChanges?.Count(c => c.IsSelected) ?? 0) +
                   (WhitelistChanges?.Count(c => c.IsSelected) ?? 0) +
                   (RefusalGroundChanges?.Count(c => c.IsSelected) ?? 0);
        }
    }

    /// <summary>
    /// One detected term change. Term, DescriptionValue and PageNumber read through to Alternative,
    /// so Alternative must be set before any of them is read.
    /// </summary>
    public class BwListingChange
    {
        public IAlternative Alternative { get; set; }// This object holds all info about the detected alternative

        public bool IsSelected { get; set; }

        public string DocumentName { get; set; }

        public string Term => Alternative.Value;
        public string DescriptionValue => Alternative.DescriptionValue;
        /// <summary>
        /// Converts the 0-based PageIndex to a 1-based page number.
        /// </summary>
        public int PageNumber => Alternative.PageIndex + 1;

        /// <summary>
        /// The existing and new description values are set directly, and only the refusal-ground
        /// filter searches them.
        /// </summary>
        public string ExistingDescriptionValue { get; set; }
        public string NewDescriptionValue { get; set; }
    }
}
