/*
 * Orders process data for the monitor views, either as an Entity Framework query over Process rows
 * or as an in-memory list of ExternalProcessInfo items. Both sort paths take the first sort
 * condition whose field is supported, lower-case and trim its name, and then pick the matching key
 * by name. The condition's own direction wins, and the caller's default direction applies only
 * when no supported condition exists. Every keyed sort adds a secondary order by process id, so
 * rows with equal keys still come out in a fixed order. A shared normalizer makes field-name
 * matching ignore case and surrounding spaces.
 */
using CECommon.Structures;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;

namespace CyteNix.Services
{
    public partial class MonitorService
    {
        /// <summary>
        /// Builds the ordering into the query itself, so EF Core translates it and the database
        /// does the sorting, including the navigation keys Account.Name, Workflow.Name and
        /// ImportedObject.ObjectType.
        /// </summary>
        private static IOrderedQueryable<Process> ApplyProcessSort(
            IQueryable<Process> query,
            List<Pages.SortCondition> sortConditions,
            bool defaultDescending)
        {
            Pages.SortCondition primarySort = GetPrimarySort(sortConditions);
            string fieldName = NormalizeSortField(primarySort?.FieldName);
            // When a supported condition is found, its Descending value is used even if the
            // caller's default differs.
            bool descending = primarySort?.Descending ?? defaultDescending;

            switch (fieldName)
            {
                // Each branch adds ThenBy on Id in the same direction, so ties on the chosen
                // column still get a determinate order across repeated queries.
                case "processtag1":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessTag1).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessTag1).ThenBy(p => p.Id);

                case "processtag2":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessTag2).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessTag2).ThenBy(p => p.Id);

                case "processtag3":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessTag3).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessTag3).ThenBy(p => p.Id);

                case "processtag4":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessTag4).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessTag4).ThenBy(p => p.Id);

                case "processtag5":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessTag5).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessTag5).ThenBy(p => p.Id);

                case "processtagdesc":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessTagDescription).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessTagDescription).ThenBy(p => p.Id);

                case "note":
                    return descending
                        ? query.OrderByDescending(p => p.ProcessNote).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ProcessNote).ThenBy(p => p.Id);

                case "account":
                    return descending
                        ? query.OrderByDescending(p => p.Account.Name).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.Account.Name).ThenBy(p => p.Id);

                case "workflow":
                    return descending
                        ? query.OrderByDescending(p => p.Workflow.Name).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.Workflow.Name).ThenBy(p => p.Id);

                case "user":
                    return descending
                        ? query.OrderByDescending(p => p.LastActiveUser).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.LastActiveUser).ThenBy(p => p.Id);

                case "priority":
                    return descending
                        ? query.OrderByDescending(p => p.Priority).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.Priority).ThenBy(p => p.Id);

                // On this path "typestring" sorts by the same stored ObjectType column as
                // "importobjecttype", not by a computed text.
                case "importobjecttype":
                case "typestring":
                    return descending
                        ? query.OrderByDescending(p => p.ImportedObject.ObjectType).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ImportedObject.ObjectType).ThenBy(p => p.Id);

                case "datecreated":
                    return descending
                        ? query.OrderByDescending(p => p.StartProcessTime).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.StartProcessTime).ThenBy(p => p.Id);

                case "activitystate":
                    return descending
                        ? query.OrderByDescending(p => p.ActivityState).ThenByDescending(p => p.Id)
                        : query.OrderBy(p => p.ActivityState).ThenBy(p => p.Id);

                // Reached for "processid" and when no supported condition exists; here Id is the
                // only key.
                default:
                    return descending
                        ? query.OrderByDescending(p => p.Id)
                        : query.OrderBy(p => p.Id);
            }
        }


        /// <summary>
        /// Sorts an already loaded list in memory and returns a new list, except on the early exit.
        /// Text keys go through OrderByString and compare case-insensitively; numeric, date and
        /// state keys use their default comparers.
        /// </summary>
        private static List<ExternalProcessInfo> ApplyExternalProcessInfoSort(
            List<ExternalProcessInfo> list,
            List<Pages.SortCondition> sortConditions,
            bool defaultDescending)
        {
            // A null list yields a new empty list. A list of zero or one item is returned as the
            // same instance, because it needs no sorting.
            if (list == null || list.Count <= 1)
            {
                return list ?? new List<ExternalProcessInfo>();
            }

            Pages.SortCondition primarySort = GetPrimarySort(sortConditions);
            string fieldName = NormalizeSortField(primarySort?.FieldName);
            bool descending = primarySort?.Descending ?? defaultDescending;

            switch (fieldName)
            {
                case "processtag1":
                    return OrderByString(list, p => p.ProcessTag1, descending);

                case "processtag2":
                    return OrderByString(list, p => p.ProcessTag2, descending);

                case "processtag3":
                    return OrderByString(list, p => p.ProcessTag3, descending);

                case "processtag4":
                    return OrderByString(list, p => p.ProcessTag4, descending);

                case "processtag5":
                    return OrderByString(list, p => p.ProcessTag5, descending);

                case "processtagdesc":
                    return OrderByString(list, p => p.ProcessTagDescription, descending);

                case "note":
                    return OrderByString(list, p => p.ExternalProcessNote, descending);

                case "account":
                    return OrderByString(list, p => p.Account, descending);

                case "workflow":
                    return OrderByString(list, p => p.Workflow, descending);

                case "user":
                    // Uses the creating user when set and falls back to User only when
                    // UserCreation is null.
                    return OrderByString(list, p => p.UserCreation ?? p.User, descending);

                case "priority":
                    return descending
                        ? list.OrderByDescending(p => p.Priority).ThenByDescending(p => p.ProcessId).ToList()
                        : list.OrderBy(p => p.Priority).ThenBy(p => p.ProcessId).ToList();

                case "importobjecttype":
                    return descending
                        ? list.OrderByDescending(p => p.ImportObjectType).ThenByDescending(p => p.ProcessId).ToList()
                        : list.OrderBy(p => p.ImportObjectType).ThenBy(p => p.ProcessId).ToList();

                // Unlike the query path, this sorts by the text that SafeTypeString produces, so
                // the order follows the text rather than the underlying numeric type value.
                case "typestring":
                    return OrderByString(list, SafeTypeString, descending);

                case "datecreated":
                    return descending
                        ? list.OrderByDescending(p => p.DateCreated).ThenByDescending(p => p.ProcessId).ToList()
                        : list.OrderBy(p => p.DateCreated).ThenBy(p => p.ProcessId).ToList();

                case "activitystate":
                    return descending
                        ? list.OrderByDescending(p => p.ActivityState).ThenByDescending(p => p.ProcessId).ToList()
                        : list.OrderBy(p => p.ActivityState).ThenBy(p => p.ProcessId).ToList();

                // Covers "processid" and the case with no supported condition.
                default:
                    return descending
                        ? list.OrderByDescending(p => p.ProcessId).ToList()
                        : list.OrderBy(p => p.ProcessId).ToList();
            }
        }

        /// <summary>
        /// Orders by the selected text using InvariantCultureIgnoreCase, then by ProcessId in the
        /// same direction. With this comparer, null keys sort before any string when ascending and
        /// last when descending.
        /// </summary>
        private static List<ExternalProcessInfo> OrderByString(
            List<ExternalProcessInfo> list,
            Func<ExternalProcessInfo, string> selector,
            bool descending)
        {
            return descending
                ? list.OrderByDescending(selector, StringComparer.InvariantCultureIgnoreCase).ThenByDescending(p => p.ProcessId).ToList()
                : list.OrderBy(selector, StringComparer.InvariantCultureIgnoreCase).ThenBy(p => p.ProcessId).ToList();
        }

        /// <summary>
        /// Gives the typestring sort a key that does not throw. If reading TypeString raises any
        /// exception, it uses the ImportObjectType value's ToString instead. A null item or a null
        /// TypeString yields "".
        /// </summary>
        private static string SafeTypeString(ExternalProcessInfo item)
        {
            try
            {
                return item?.TypeString ?? "";
            }
            catch (Exception)
            {
                return item?.ImportObjectType.ToString() ?? "";
            }
        }

        /// <summary>
        /// Returns the first condition whose field name is non-blank and supported, and ignores
        /// every condition after it. For [" ", "Foo", "Note"] the result is the "Note" condition. A
        /// null list, or one with no match, gives null, and callers then use their default
        /// direction.
        /// </summary>
        private static Pages.SortCondition GetPrimarySort(IEnumerable<Pages.SortCondition> sortConditions)
        {
            return sortConditions?.FirstOrDefault(p =>
                !string.IsNullOrWhiteSpace(p?.FieldName) &&
                IsSupportedSortField(p.FieldName));
        }

        /// <summary>
        /// Reads the older way of asking for a direction: it returns true when any filter condition
        /// is named "order" (any case or padding) with value "desc" in any case, and otherwise
        /// returns the default.
        /// </summary>
        private static bool GetLegacyOrderDescending(
            IEnumerable<Pages.FilterCondition> filterConditions,
            bool defaultDescending = false)
        {
            return ((filterConditions?.Any(p =>
                NormalizeSortField(p?.FieldName) == "order" &&
                string.Equals(p.Value, "desc", StringComparison.OrdinalIgnoreCase)) ?? false) ||
                defaultDescending);
        }

        /// <summary>
        /// Lists the field names that GetPrimarySort accepts. "processid" is accepted here but has
        /// no case of its own in either sort method, so it sorts through their default branches by
        /// id.
        /// </summary>
        private static bool IsSupportedSortField(string fieldName)
        {
            switch (NormalizeSortField(fieldName))
            {
                case "processid":
                case "processtag1":
                case "processtag2":
                case "processtag3":
                case "processtag4":
                case "processtag5":
                case "datecreated":
                case "processtagdesc":
                case "note":
                case "user":
                case "account":
                case "workflow":
                case "priority":
                case "importobjecttype":
                case "typestring":
                case "activitystate":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Flags the overview fields whose sort key on the query path is a numeric or state value
        /// rather than text.
        /// </summary>
        private static bool IsNumericOverviewSortField(string fieldName)
        {
            string normalized = NormalizeSortField(fieldName);

            return normalized == "priority" ||
                   normalized == "importobjecttype" ||
                   normalized == "typestring" ||
                   normalized == "activitystate";
        }

        /// <summary>
        /// Maps null to "" and otherwise trims and lower-cases with invariant rules, so "
        /// ProcessTag1 " becomes "processtag1" and matches the case labels.
        /// </summary>
        private static string NormalizeSortField(string fieldName)
        {
            return (fieldName ?? "").Trim().ToLowerInvariant();
        }
    }
}
