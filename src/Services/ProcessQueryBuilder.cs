/*
 * Turns a list of FilterCondition objects into LINQ expression predicates over Process or
 * StatsProcess queries, and evaluates the same kind of conditions in memory against
 * ExternalProcessInfo items. Each condition is matched on its normalized FieldName, or on its
 * OverviewState when that is not All and overview state is enabled, and an optional OrCondition is
 * joined to it with OR. Separate conditions are chained as successive Where calls, so they combine
 * with AND. The CanApply methods check conditions against per-query field lists before the Apply
 * methods build predicates. A condition that fails the check, or whose predicate comes back null,
 * leaves the query unchanged.
 */
using System.Globalization;
using System.Linq.Expressions;
using CECommon;
using CECommon.Structures;
using CyteNix.Pages;

namespace CyteNix.Services;

/// <summary>
/// Holds no fields; each method works only from its arguments.
/// </summary>
public static class ProcessQueryBuilder
{
    /// <summary>
    /// Conditions that CanApplyToProcessQuery rejects are skipped silently rather than raising an
    /// error, so the result can be wider than the full filter set asks for.
    /// CanApplyFiltersToProcessQuery reports ahead of time whether any condition would be dropped.
    /// A null list returns the query unchanged.
    /// </summary>
    public static IQueryable<Process> ApplySupportedFiltersToProcessQuery(IQueryable<Process> query, IEnumerable<FilterCondition> filterConditions, bool includeOverviewState = true)
    {
        foreach (var filterCondition in filterConditions ?? Enumerable.Empty<FilterCondition>())
        {
            if (CanApplyToProcessQuery(filterCondition, includeOverviewState))
            {
                // Each pass wraps the query in another Where, so conditions combine with AND in
                // list order.
                query = ApplyConditionToQuery(query, filterCondition, includeOverviewState);
            }
        }

        return query;
    }

    /// <summary>
    /// Returns false as soon as one condition is not supported, including any with a blank Value
    /// and any null entry. It checks field names only. A supported field whose value does not
    /// parse, such as a non-numeric priority, still counts as applicable, even though
    /// ApplyConditionToQuery then leaves the query unfiltered for it.
    /// </summary>
    public static bool CanApplyFiltersToProcessQuery(IEnumerable<FilterCondition> filterConditions, bool includeOverviewState = true)
    {
        foreach (var filterCondition in filterConditions ?? Enumerable.Empty<FilterCondition>())
        {
            // Conditions naming the "order" field are left out of the check, so they never make
            // the result false.
            if (IsNonQueryFilter(filterCondition))
            {
                continue;
            }

            if (!CanApplyToProcessQuery(filterCondition, includeOverviewState))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// The conditions the process query can take, applied to it.
    /// </summary>
    public static IQueryable<Process> ApplyFilters(this IQueryable<Process> query, IEnumerable<FilterCondition> filterConditions)
    {
        // Uses the default includeOverviewState of true, so OverviewState takes priority over
        // FieldName for these conditions.
        return ApplySupportedFiltersToProcessQuery(query, filterConditions);
    }

    public static IQueryable<StatsProcess> ApplyFilters(this IQueryable<StatsProcess> query, IEnumerable<FilterCondition> filterConditions)
    {
        // The stats path has no overview-state switch; CanApplySingleToStatsQuery shows how
        // OverviewState is treated there.
        return ApplySupportedFiltersToStatsQuery(query, filterConditions);
    }

    /// <summary>
    /// Same skip-and-chain loop as the process version, but checked against the smaller stats field
    /// list, which has no activityname, priority or activitystate.
    /// </summary>
    public static IQueryable<StatsProcess> ApplySupportedFiltersToStatsQuery(IQueryable<StatsProcess> query, IEnumerable<FilterCondition> filterConditions)
    {
        foreach (var filterCondition in filterConditions ?? Enumerable.Empty<FilterCondition>())
        {
            if (CanApplyToStatsQuery(filterCondition))
            {
                query = ApplyConditionToStatsQuery(query, filterCondition);
            }
        }

        return query;
    }

    /// <summary>
    /// Mirrors CanApplyFiltersToProcessQuery against the stats field list; a blank value or a null
    /// entry also makes it false.
    /// </summary>
    public static bool CanApplyFiltersToStatsQuery(IEnumerable<FilterCondition> filterConditions)
    {
        foreach (var filterCondition in filterConditions ?? Enumerable.Empty<FilterCondition>())
        {
            if (IsNonQueryFilter(filterCondition))
            {
                continue;
            }

            if (!CanApplyToStatsQuery(filterCondition))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds the main predicate first. If that is null, the OrCondition is never looked at and the
    /// query comes back unchanged, even when the OR branch alone could have been built. If only the
    /// OR branch fails to build, the main predicate is applied on its own, which is narrower than
    /// the OR. Example: processtag1 Contains "a" OR priority "x" gives just the tag filter, because
    /// "x" does not parse as an int.
    /// </summary>
    public static IQueryable<Process> ApplyConditionToQuery(IQueryable<Process> query, FilterCondition filterCondition, bool includeOverviewState)
    {
        var predicate = BuildProcessPredicate(filterCondition, includeOverviewState);
        if (predicate == null)
        {
            return query;
        }

        if (filterCondition.OrCondition != null)
        {
            var orPredicate = BuildProcessPredicate(filterCondition.OrCondition, includeOverviewState);
            if (orPredicate != null)
            {
                predicate = FilterPredicateBuilder.OrElse(predicate, orPredicate);
            }
        }

        return query.Where(predicate);
    }

    /// <summary>
    /// Every condition must pass (AND); a null or empty list matches every item. Null entries pass,
    /// because MatchesConditionOrPair treats them as no condition, while a null item fails every
    /// non-null condition.
    /// </summary>
    public static bool MatchesExternalProcessInfo(ExternalProcessInfo item, IEnumerable<FilterCondition> filterConditions, bool includeOverviewState)
    {
        foreach (var filterCondition in filterConditions ?? Enumerable.Empty<FilterCondition>())
        {
            if (!MatchesConditionOrPair(item, filterCondition, includeOverviewState))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Answers whether a condition, or its OR pair, could let downloadable items through, going by
    /// OverviewState and Condition only; FieldName and Value are not read. A null condition returns
    /// true. It is the counterpart of BuildOverviewStatePredicate, which turns Downloadable into a
    /// constant false or true, while the in-memory match reads ExternalProcessInfo.IsDownloadable.
    /// </summary>
    public static bool CanOverviewStateMatchDownloadable(FilterCondition filterCondition)
    {
        if (filterCondition == null)
        {
            return true;
        }

        if (filterCondition.OrCondition != null)
        {
            // With an OR pair, one side that can admit downloadable items is enough.
            return CanSingleOverviewStateMatchDownloadable(filterCondition) || CanSingleOverviewStateMatchDownloadable(filterCondition.OrCondition);
        }

        return CanSingleOverviewStateMatchDownloadable(filterCondition);
    }

    /// <summary>
    /// Same OR handling as ApplyConditionToQuery: a null main predicate drops the pair, and a null
    /// OR predicate leaves the main one standing alone.
    /// </summary>
    private static IQueryable<StatsProcess> ApplyConditionToStatsQuery(IQueryable<StatsProcess> query, FilterCondition filterCondition)
    {
        var predicate = BuildStatsPredicate(filterCondition);
        if (predicate == null)
        {
            return query;
        }

        if (filterCondition.OrCondition != null)
        {
            var orPredicate = BuildStatsPredicate(filterCondition.OrCondition);
            if (orPredicate != null)
            {
                predicate = FilterPredicateBuilder.OrElse(predicate, orPredicate);
            }
        }

        return query.Where(predicate);
    }

    /// <summary>
    /// All or null gives true. NotEqual gives true for any state but Downloadable, and false for
    /// NotEqual Downloadable. Any other condition gives true only for Downloadable. Example: Equal
    /// Queue returns false, while NotEqual Queue returns true.
    /// </summary>
    private static bool CanSingleOverviewStateMatchDownloadable(FilterCondition filterCondition)
    {
        if (filterCondition == null || filterCondition.OverviewState == OverviewStates.All)
        {
            return true;
        }

        if (filterCondition.Condition == FilterCondition.Conditions.NotEqual)
        {
            return filterCondition.OverviewState != OverviewStates.Downloadable;
        }

        return filterCondition.OverviewState == OverviewStates.Downloadable;
    }

    /// <summary>
    /// Both halves of an OR pair must be supported, or the whole pair is skipped, so an OR filter
    /// is never narrowed to just its main half. Without an OR pair, only the final check of the
    /// main half counts.
    /// </summary>
    private static bool CanApplyToProcessQuery(FilterCondition filterCondition, bool includeOverviewState)
    {
        if (filterCondition == null)
        {
            return false;
        }

        if (filterCondition.OrCondition != null)
        {
            if (!CanApplySingleToProcessQuery(filterCondition, includeOverviewState)
                || !CanApplySingleToProcessQuery(filterCondition.OrCondition, includeOverviewState))
            {
                return false;
            }
        }

        return CanApplySingleToProcessQuery(filterCondition, includeOverviewState);
    }

    /// <summary>
    /// A blank Value rejects the condition before anything else, even an overview-state condition.
    /// A field listed below that BuildProcessPredicate cannot build would pass this check yet
    /// filter nothing.
    /// </summary>
    private static bool CanApplySingleToProcessQuery(FilterCondition filterCondition, bool includeOverviewState)
    {
        if (filterCondition == null || string.IsNullOrWhiteSpace(filterCondition.Value))
        {
            return false;
        }

        // With includeOverviewState, any OverviewState other than All is accepted whatever
        // FieldName says; without it, OverviewState is ignored and only the field list counts.
        if (includeOverviewState && filterCondition.OverviewState != OverviewStates.All)
        {
            return true;
        }

        return NormalizeField(filterCondition.FieldName) switch
        {
            "all" => true,
            "processid" => true,
            "activityname" => true,
            "processstate" => true,
            "processtag1" => true,
            "processtag2" => true,
            "processtag3" => true,
            "processtag4" => true,
            "processtag5" => true,
            "datecreated" => true,
            "processtagdesc" => true,
            "note" => true,
            "user" => true,
            "account" => true,
            "workflow" => true,
            "priority" => true,
            "typestring" => true,
            "importobjecttype" => true,
            "activitystate" => true,
            _ => false
        };
    }

    private static bool CanApplyToStatsQuery(FilterCondition filterCondition)
    {
        if (filterCondition == null)
        {
            return false;
        }

        if (filterCondition.OrCondition != null)
        {
            if (!CanApplySingleToStatsQuery(filterCondition) || !CanApplySingleToStatsQuery(filterCondition.OrCondition))
            {
                return false;
            }
        }

        return CanApplySingleToStatsQuery(filterCondition);
    }

    /// <summary>
    /// Unlike the process check, any OverviewState other than All is accepted here unconditionally,
    /// yet BuildStatsPredicate never reads OverviewState. Such a condition filters by its FieldName
    /// if that is buildable, and otherwise leaves the query as it is. The field list lacks
    /// activityname, priority and activitystate.
    /// </summary>
    private static bool CanApplySingleToStatsQuery(FilterCondition filterCondition)
    {
        if (filterCondition == null || string.IsNullOrWhiteSpace(filterCondition.Value))
        {
            return false;
        }

        if (filterCondition.OverviewState != OverviewStates.All)
        {
            return true;
        }

        return NormalizeField(filterCondition.FieldName) switch
        {
            "all" => true,
            "processid" => true,
            "processtag1" => true,
            "processtag2" => true,
            "processtag3" => true,
            "processtag4" => true,
            "processtag5" => true,
            "datecreated" => true,
            "processtagdesc" => true,
            "note" => true,
            "user" => true,
            "account" => true,
            "workflow" => true,
            "typestring" => true,
            "importobjecttype" => true,
            "processstate" => true,
            _ => false
        };
    }

    /// <summary>
    /// Dispatches on the normalized field in a fixed order. Overview state comes first when
    /// enabled, then fields with their own builders (datecreated, user, all, activityname,
    /// typestring and importobjecttype), then plain string columns through BuildStringPredicate,
    /// and last the enum and integer equality fields. Any branch can return null, for an
    /// unsupported condition or an unparsable value, and callers treat null as no filter.
    /// </summary>
    private static Expression<Func<Process, bool>> BuildProcessPredicate(FilterCondition filterCondition, bool includeOverviewState)
    {
        if (filterCondition == null || string.IsNullOrWhiteSpace(filterCondition.Value))
        {
            return null;
        }

        // With includeOverviewState the overview state takes priority over FieldName. The value
        // still has to be non-blank for this branch to run.
        if (includeOverviewState && filterCondition.OverviewState != OverviewStates.All)
        {
            return BuildOverviewStatePredicate(filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "datecreated")
        {
            // Date fields accept only GreaterOrEqual and LessOrEqual; see BuildDatePredicate.
            return BuildDatePredicate<Process>(p => p.StartProcessTime, filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "user")
        {
            return BuildProcessUserPredicate(filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "all")
        {
            return BuildProcessAllPredicate(filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "activityname")
        {
            return BuildProcessActivityNamePredicate(filterCondition);
        }

        // Both field names go to one builder that maps the text to ImportObjectTypes values.
        if (NormalizeField(filterCondition.FieldName) == "typestring" || NormalizeField(filterCondition.FieldName) == "importobjecttype")
        {
            return BuildProcessTypePredicate(filterCondition);
        }

        // Fields reaching this point are plain string columns, and the selector is handed to
        // FilterPredicateBuilder, which applies the comparison. processid is compared as text
        // through Id.ToString().
        Expression<Func<Process, string>> selector = null;
        string normalizedFieldName = NormalizeField(filterCondition.FieldName);
        switch (normalizedFieldName)
        {
            case "processid":
                selector = p => p.Id.ToString();
                break;
            case "processtag1":
                selector = p => p.ProcessTag1;
                break;
            case "processtag2":
                selector = p => p.ProcessTag2;
                break;
            case "processtag3":
                selector = p => p.ProcessTag3;
                break;
            case "processtag4":
                selector = p => p.ProcessTag4;
                break;
            case "processtag5":
                selector = p => p.ProcessTag5;
                break;
            case "processtagdesc":
                selector = p => p.ProcessTagDescription;
                break;
            case "note":
                selector = p => p.ProcessNote;
                break;
            case "account":
                selector = p => p.Account.Name;
                break;
            case "workflow":
                selector = p => p.Workflow.Name;
                break;
        }

        if (selector != null)
        {
            return BuildStringPredicate(selector, filterCondition);
        }

        // Enum and integer fields support only equality. NotEqual negates, and every other
        // condition, Contains and StartsWith included, is treated as Equal. Enum.TryParse ignores
        // case and also accepts numeric text, so "error" parses for ActivityStates. A value that
        // parses to nothing returns null, and the condition is dropped.
        switch (NormalizeField(filterCondition.FieldName))
        {
            case "activitystate":
                if (Enum.TryParse(filterCondition.Value, true, out ActivityStates activityState))
                {
                    return filterCondition.Condition == FilterCondition.Conditions.NotEqual
                        ? p => p.ActivityState != activityState
                        : p => p.ActivityState == activityState;
                }
                break;
            case "processstate":
                if (Enum.TryParse(filterCondition.Value, true, out ProcessStates processState))
                {
                    return filterCondition.Condition == FilterCondition.Conditions.NotEqual
                        ? p => p.ProcessState != processState
                        : p => p.ProcessState == processState;
                }
                break;
            case "priority":
                // int.TryParse uses the current culture here; text such as "high" fails and the
                // condition filters nothing.
                if (int.TryParse(filterCondition.Value, out int priority))
                {
                    return filterCondition.Condition == FilterCondition.Conditions.NotEqual
                        ? p => p.Priority != priority
                        : p => p.Priority == priority;
                }
                break;
        }

        return null;
    }

    /// <summary>
    /// Same dispatch as BuildProcessPredicate, minus the overview-state branch and the
    /// activityname, activitystate and priority fields. StatsProcess is filtered on the same column
    /// names.
    /// </summary>
    private static Expression<Func<StatsProcess, bool>> BuildStatsPredicate(FilterCondition filterCondition)
    {
        if (filterCondition == null || string.IsNullOrWhiteSpace(filterCondition.Value))
        {
            return null;
        }

        if (NormalizeField(filterCondition.FieldName) == "datecreated")
        {
            return BuildDatePredicate<StatsProcess>(p => p.StartProcessTime, filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "user")
        {
            return BuildStatsUserPredicate(filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "all")
        {
            return BuildStatsAllPredicate(filterCondition);
        }

        if (NormalizeField(filterCondition.FieldName) == "typestring" || NormalizeField(filterCondition.FieldName) == "importobjecttype")
        {
            return BuildStatsTypePredicate(filterCondition);
        }

        Expression<Func<StatsProcess, string>> selector = null;
        string normalizedFieldName = NormalizeField(filterCondition.FieldName);
        switch (normalizedFieldName)
        {
            case "processid":
                selector = p => p.Id.ToString();
                break;
            case "processtag1":
                selector = p => p.ProcessTag1;
                break;
            case "processtag2":
                selector = p => p.ProcessTag2;
                break;
            case "processtag3":
                selector = p => p.ProcessTag3;
                break;
            case "processtag4":
                selector = p => p.ProcessTag4;
                break;
            case "processtag5":
                selector = p => p.ProcessTag5;
                break;
            case "processtagdesc":
                selector = p => p.ProcessTagDescription;
                break;
            case "note":
                selector = p => p.ProcessNote;
                break;
            case "account":
                selector = p => p.Account.Name;
                break;
            case "workflow":
                selector = p => p.Workflow.Name;
                break;
        }

        if (selector != null)
        {
            return BuildStringPredicate(selector, filterCondition);
        }

        // processstate is the only enum field on this path; the equality rules match the process
        // version.
        if (NormalizeField(filterCondition.FieldName) == "processstate" && Enum.TryParse(filterCondition.Value, true, out ProcessStates processState))
        {
            return filterCondition.Condition == FilterCondition.Conditions.NotEqual
                ? p => p.ProcessState != processState
                : p => p.ProcessState == processState;
        }

        return null;
    }

    /// <summary>
    /// A Value of "null" in any casing matches processes with no last active user, null or empty;
    /// for NotEqual it matches those that have one. Otherwise StartsWith and EndsWith keep their
    /// meaning, and NotEqual means "does not contain", or no user at all. Equal, Contains and
    /// Undefined all mean contains. Value is passed as typed, so case sensitivity depends on how
    /// the query provider translates these string calls.
    /// </summary>
    private static Expression<Func<Process, bool>> BuildProcessUserPredicate(FilterCondition filterCondition)
    {
        if (!IsStringCondition(filterCondition.Condition))
        {
            return null;
        }

        string value = filterCondition.Value ?? "";
        if (string.Equals(value, "null", StringComparison.OrdinalIgnoreCase))
        {
            return filterCondition.Condition != FilterCondition.Conditions.NotEqual
                ? p => p.LastActiveUser == null || p.LastActiveUser == ""
                : p => p.LastActiveUser != null && p.LastActiveUser != "";
        }

        return filterCondition.Condition switch
        {
            FilterCondition.Conditions.StartsWith => p => p.LastActiveUser != null && p.LastActiveUser.StartsWith(value),
            FilterCondition.Conditions.EndsWith => p => p.LastActiveUser != null && p.LastActiveUser.EndsWith(value),
            FilterCondition.Conditions.NotEqual => p => p.LastActiveUser == null || !p.LastActiveUser.Contains(value),
            _ => p => p.LastActiveUser != null && p.LastActiveUser.Contains(value)
        };
    }

    /// <summary>
    /// Same rules as BuildProcessUserPredicate, but both sides are lowercased before comparing, so
    /// the match ignores case whatever the provider does. Example: Value "Admin" becomes "admin"
    /// and matches a LastActiveUser of "SysADMIN" under Contains.
    /// </summary>
    private static Expression<Func<StatsProcess, bool>> BuildStatsUserPredicate(FilterCondition filterCondition)
    {
        if (!IsStringCondition(filterCondition.Condition))
        {
            return null;
        }

        string value = filterCondition.Value?.ToLower() ?? "";
        if (value == "null")
        {
            return filterCondition.Condition != FilterCondition.Conditions.NotEqual
                ? p => p.LastActiveUser == null || p.LastActiveUser == ""
                : p => p.LastActiveUser != null && p.LastActiveUser != "";
        }

        return filterCondition.Condition switch
        {
            FilterCondition.Conditions.StartsWith => p => p.LastActiveUser != null && p.LastActiveUser.ToLower().StartsWith(value),
            FilterCondition.Conditions.EndsWith => p => p.LastActiveUser != null && p.LastActiveUser.ToLower().EndsWith(value),
            FilterCondition.Conditions.NotEqual => p => p.LastActiveUser == null || !p.LastActiveUser.ToLower().Contains(value),
            _ => p => p.LastActiveUser != null && p.LastActiveUser.ToLower().Contains(value)
        };
    }

    /// <summary>
    /// Searches every text column of a process at once. A positive condition (anything but
    /// NotEqual) matches if any column contains the lowercased value, so StartsWith, EndsWith and
    /// Equal all act as contains here. NotEqual requires that no column does. Example: "error"
    /// matches processes whose tags or names contain "error". Because it also parses as
    /// ActivityStates.Error, it matches every process in the error state too.
    /// </summary>
    private static Expression<Func<Process, bool>> BuildProcessAllPredicate(FilterCondition filterCondition)
    {
        if (!IsStringCondition(filterCondition.Condition))
        {
            return null;
        }

        string value = filterCondition.Value?.ToLower() ?? "";
        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        // These flags and parsed values are worked out once, outside the expression. The lambdas
        // capture them, so the id, state and type checks take part only when the text actually
        // parses. Example: "12" adds Id == 12 on top of the text search.
        bool isNumeric = int.TryParse(value, out int processId);
        bool isActivityState = Enum.TryParse(value, true, out ActivityStates activityState);
        bool isProcessState = Enum.TryParse(value, true, out ProcessStates processState);
        // types can hold several import object types for one word (see
        // GetMatchingImportObjectTypes). The list is captured into the expression as a Contains
        // check.
        List<ImportObjectTypes> types = GetMatchingImportObjectTypes(value);

        if (positiveMatch)
        {
            // Activity names are searched both in NextActivityName and in the process steps,
            // leaving out steps of type ProcessFinished.
            return p => (p.Workflow != null && p.Workflow.Name != null && p.Workflow.Name.ToLower().Contains(value))
                        || (p.Account != null && p.Account.Name != null && p.Account.Name.ToLower().Contains(value))
                        || (isNumeric && p.Id == processId)
                        || (p.ProcessTag1 != null && p.ProcessTag1.ToLower().Contains(value))
                        || (p.ProcessTag2 != null && p.ProcessTag2.ToLower().Contains(value))
                        || (p.ProcessTag3 != null && p.ProcessTag3.ToLower().Contains(value))
                        || (p.ProcessTag4 != null && p.ProcessTag4.ToLower().Contains(value))
                        || (p.ProcessTag5 != null && p.ProcessTag5.ToLower().Contains(value))
                        || (p.ProcessTagDescription != null && p.ProcessTagDescription.ToLower().Contains(value))
                        || (p.ProcessNote != null && p.ProcessNote.ToLower().Contains(value))
                        || (p.NextActivityName != null && p.NextActivityName.ToLower().Contains(value))
                        || p.ProcessSteps.Any(s => s.ActivityName != null && s.ActivityType != ActivityTypes.ProcessFinished && s.ActivityName.ToLower().Contains(value))
                        || (p.LastActiveUser != null && p.LastActiveUser.ToLower().Contains(value))
                        || (isActivityState && p.ActivityState == activityState)
                        || (isProcessState && p.ProcessState == processState)
                        || (p.ImportedObject != null && types.Contains(p.ImportedObject.ObjectType));
        }

        // The negative form is the positive one negated term by term: each OR becomes AND and each
        // null guard flips, so a null column counts as not containing the value. A column added to
        // one form has to be added to the other to keep them exact opposites.
        return p => (p.Workflow == null || p.Workflow.Name == null || !p.Workflow.Name.ToLower().Contains(value))
                    && (p.Account == null || p.Account.Name == null || !p.Account.Name.ToLower().Contains(value))
                    && (!isNumeric || p.Id != processId)
                    && (p.ProcessTag1 == null || !p.ProcessTag1.ToLower().Contains(value))
                    && (p.ProcessTag2 == null || !p.ProcessTag2.ToLower().Contains(value))
                    && (p.ProcessTag3 == null || !p.ProcessTag3.ToLower().Contains(value))
                    && (p.ProcessTag4 == null || !p.ProcessTag4.ToLower().Contains(value))
                    && (p.ProcessTag5 == null || !p.ProcessTag5.ToLower().Contains(value))
                    && (p.ProcessTagDescription == null || !p.ProcessTagDescription.ToLower().Contains(value))
                    && (p.ProcessNote == null || !p.ProcessNote.ToLower().Contains(value))
                    && (p.NextActivityName == null || !p.NextActivityName.ToLower().Contains(value))
                    && !p.ProcessSteps.Any(s => s.ActivityName != null && s.ActivityType != ActivityTypes.ProcessFinished && s.ActivityName.ToLower().Contains(value))
                    && (p.LastActiveUser == null || !p.LastActiveUser.ToLower().Contains(value))
                    && (!isActivityState || p.ActivityState != activityState)
                    && (!isProcessState || p.ProcessState != processState)
                    && (p.ImportedObject == null || !types.Contains(p.ImportedObject.ObjectType));
    }

    /// <summary>
    /// Stats version of the all-fields search. It covers the same columns except activity names and
    /// activity state, which this path does not search. The positive and negative forms mirror each
    /// other as in BuildProcessAllPredicate.
    /// </summary>
    private static Expression<Func<StatsProcess, bool>> BuildStatsAllPredicate(FilterCondition filterCondition)
    {
        if (!IsStringCondition(filterCondition.Condition))
        {
            return null;
        }

        string value = filterCondition.Value?.ToLower() ?? "";
        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        bool isNumeric = int.TryParse(value, out int processId);
        bool isProcessState = Enum.TryParse(value, true, out ProcessStates processState);
        List<ImportObjectTypes> types = GetMatchingImportObjectTypes(value);

        if (positiveMatch)
        {
            return p => (p.Workflow != null && p.Workflow.Name != null && p.Workflow.Name.ToLower().Contains(value))
                        || (p.Account != null && p.Account.Name != null && p.Account.Name.ToLower().Contains(value))
                        || (isNumeric && p.Id == processId)
                        || (p.ProcessTag1 != null && p.ProcessTag1.ToLower().Contains(value))
                        || (p.ProcessTag2 != null && p.ProcessTag2.ToLower().Contains(value))
                        || (p.ProcessTag3 != null && p.ProcessTag3.ToLower().Contains(value))
                        || (p.ProcessTag4 != null && p.ProcessTag4.ToLower().Contains(value))
                        || (p.ProcessTag5 != null && p.ProcessTag5.ToLower().Contains(value))
                        || (p.ProcessTagDescription != null && p.ProcessTagDescription.ToLower().Contains(value))
                        || (p.ProcessNote != null && p.ProcessNote.ToLower().Contains(value))
                        || (p.LastActiveUser != null && p.LastActiveUser.ToLower().Contains(value))
                        || (isProcessState && p.ProcessState == processState)
                        || (p.ImportedObject != null && types.Contains(p.ImportedObject.ObjectType));
        }

        return p => (p.Workflow == null || p.Workflow.Name == null || !p.Workflow.Name.ToLower().Contains(value))
                    && (p.Account == null || p.Account.Name == null || !p.Account.Name.ToLower().Contains(value))
                    && (!isNumeric || p.Id != processId)
                    && (p.ProcessTag1 == null || !p.ProcessTag1.ToLower().Contains(value))
                    && (p.ProcessTag2 == null || !p.ProcessTag2.ToLower().Contains(value))
                    && (p.ProcessTag3 == null || !p.ProcessTag3.ToLower().Contains(value))
                    && (p.ProcessTag4 == null || !p.ProcessTag4.ToLower().Contains(value))
                    && (p.ProcessTag5 == null || !p.ProcessTag5.ToLower().Contains(value))
                    && (p.ProcessTagDescription == null || !p.ProcessTagDescription.ToLower().Contains(value))
                    && (p.ProcessNote == null || !p.ProcessNote.ToLower().Contains(value))
                    && (p.LastActiveUser == null || !p.LastActiveUser.ToLower().Contains(value))
                    && (!isProcessState || p.ProcessState != processState)
                    && (p.ImportedObject == null || !types.Contains(p.ImportedObject.ObjectType));
    }

    /// <summary>
    /// Matches the process's next activity name and the names of its non-finished steps. Value
    /// "null" asks for processes with no name on either side, and NotEqual "null" for those with
    /// one somewhere. Other values act as contains, or for NotEqual as "contained nowhere";
    /// StartsWith and EndsWith are reduced to contains as well.
    /// </summary>
    private static Expression<Func<Process, bool>> BuildProcessActivityNamePredicate(FilterCondition filterCondition)
    {
        if (!IsStringCondition(filterCondition.Condition))
        {
            return null;
        }

        string value = filterCondition.Value?.ToLower() ?? "";
        if (value == "null")
        {
            return filterCondition.Condition != FilterCondition.Conditions.NotEqual
                ? p => (p.NextActivityName == null || p.NextActivityName == "") && !p.ProcessSteps.Any(s => s.ActivityName != null && s.ActivityName != "" && s.ActivityType != ActivityTypes.ProcessFinished)
                : p => (p.NextActivityName != null && p.NextActivityName != "") || p.ProcessSteps.Any(s => s.ActivityName != null && s.ActivityName != "" && s.ActivityType != ActivityTypes.ProcessFinished);
        }

        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        if (positiveMatch)
        {
            return p => (p.NextActivityName != null && p.NextActivityName.ToLower().Contains(value))
                        || p.ProcessSteps.Any(s => s.ActivityName != null && s.ActivityType != ActivityTypes.ProcessFinished && s.ActivityName.ToLower().Contains(value));
        }

        return p => (p.NextActivityName == null || !p.NextActivityName.ToLower().Contains(value))
                    && !p.ProcessSteps.Any(s => s.ActivityName != null && s.ActivityType != ActivityTypes.ProcessFinished && s.ActivityName.ToLower().Contains(value));
    }

    /// <summary>
    /// The condition is not checked against IsStringCondition, so anything other than NotEqual
    /// means membership in the matching type list. A process with no imported object never matches
    /// positively and always matches NotEqual. Example: "il" selects both the mail family and the
    /// file family, since "mail" and "file" both contain it.
    /// </summary>
    private static Expression<Func<Process, bool>> BuildProcessTypePredicate(FilterCondition filterCondition)
    {
        List<ImportObjectTypes> types = GetMatchingImportObjectTypes(filterCondition.Value);
        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        if (!positiveMatch)
        {
            return p => p.ImportedObject == null || !types.Contains(p.ImportedObject.ObjectType);
        }

        return p => p.ImportedObject != null && types.Contains(p.ImportedObject.ObjectType);
    }

    /// <summary>
    /// Same logic as BuildProcessTypePredicate, applied to StatsProcess.
    /// </summary>
    private static Expression<Func<StatsProcess, bool>> BuildStatsTypePredicate(FilterCondition filterCondition)
    {
        List<ImportObjectTypes> types = GetMatchingImportObjectTypes(filterCondition.Value);
        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        if (!positiveMatch)
        {
            return p => p.ImportedObject == null || !types.Contains(p.ImportedObject.ObjectType);
        }

        return p => p.ImportedObject != null && types.Contains(p.ImportedObject.ObjectType);
    }

    /// <summary>
    /// Turns an OverviewState into a fixed predicate over process state, activity state and
    /// activity type, and NotEqual gives the exact logical negation. Downloadable becomes a
    /// constant here: false, or true for NotEqual, while MatchesOverviewState reads IsDownloadable
    /// instead. All and unknown states return null, so the condition is dropped.
    /// </summary>
    private static Expression<Func<Process, bool>> BuildOverviewStatePredicate(FilterCondition filterCondition)
    {
        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        switch (filterCondition.OverviewState)
        {
            case OverviewStates.Downloadable:
                return positiveMatch ? p => false : p => true;
            case OverviewStates.Processing:
                return positiveMatch
                    ? p => p.ProcessState != ProcessStates.Finished && p.ActivityState != ActivityStates.Error && !p.IsExternalActivityFinished
                    : p => p.ProcessState == ProcessStates.Finished || p.ActivityState == ActivityStates.Error || p.IsExternalActivityFinished;
            case OverviewStates.Queue:
                return positiveMatch
                    ? p => p.ProcessState != ProcessStates.Finished && p.ActivityState == ActivityStates.Pending && p.ActivityType == ActivityTypes.Manual
                    : p => p.ProcessState == ProcessStates.Finished || p.ActivityState != ActivityStates.Pending || p.ActivityType != ActivityTypes.Manual;
            // Completing covers two cases: an unfinished, non-error process whose external
            // activity is done, or any process whose activity state is Completing. The negative
            // form is the negation of that OR, turned into an AND.
            case OverviewStates.Completing:
                return positiveMatch
                    ? p => (p.ProcessState != ProcessStates.Finished && p.ActivityState != ActivityStates.Error && p.IsExternalActivityFinished)
                            || p.ActivityState == ActivityStates.Completing
                    : p => ((p.ProcessState == ProcessStates.Finished || p.ActivityState == ActivityStates.Error || !p.IsExternalActivityFinished)
                            && p.ActivityState != ActivityStates.Completing);
            // InUse, Suspended and the three module states each require ProcessState Finished
            // together with a given activity state or activity type. Each module state accepts
            // both its plain and its OnClient activity type.
            case OverviewStates.InUse:
                return positiveMatch
                    ? p => p.ProcessState == ProcessStates.Finished && p.ActivityState == ActivityStates.InUse
                    : p => p.ProcessState != ProcessStates.Finished || p.ActivityState != ActivityStates.InUse;
            case OverviewStates.Suspended:
                return positiveMatch
                    ? p => p.ProcessState == ProcessStates.Finished && p.ActivityState == ActivityStates.Pause
                    : p => p.ProcessState != ProcessStates.Finished || p.ActivityState != ActivityStates.Pause;
            case OverviewStates.ZoneSelectionModule:
                return positiveMatch
                    ? p => p.ProcessState == ProcessStates.Finished && (p.ActivityType == ActivityTypes.ZoneSelection || p.ActivityType == ActivityTypes.OnClientZoneSelection)
                    : p => p.ProcessState != ProcessStates.Finished || (p.ActivityType != ActivityTypes.ZoneSelection && p.ActivityType != ActivityTypes.OnClientZoneSelection);
            case OverviewStates.DocReviewModule:
                return positiveMatch
                    ? p => p.ProcessState == ProcessStates.Finished && (p.ActivityType == ActivityTypes.DocReview || p.ActivityType == ActivityTypes.OnClientDocReview)
                    : p => p.ProcessState != ProcessStates.Finished || (p.ActivityType != ActivityTypes.DocReview && p.ActivityType != ActivityTypes.OnClientDocReview);
            case OverviewStates.ValidationModule:
                return positiveMatch
                    ? p => p.ProcessState == ProcessStates.Finished && (p.ActivityType == ActivityTypes.Validation || p.ActivityType == ActivityTypes.OnClientValidation)
                    : p => p.ProcessState != ProcessStates.Finished || (p.ActivityType != ActivityTypes.Validation && p.ActivityType != ActivityTypes.OnClientValidation);
            // Error looks only at ActivityState, whatever the process state.
            case OverviewStates.Error:
                return positiveMatch ? p => p.ActivityState == ActivityStates.Error : p => p.ActivityState != ActivityStates.Error;
            default:
                return null;
        }
    }

    /// <summary>
    /// Returns null for GreaterOrEqual, LessOrEqual and any other non-string condition. The string
    /// comparison itself, including how Value is matched, is left to
    /// FilterPredicateBuilder.StringCondition.
    /// </summary>
    private static Expression<Func<T, bool>> BuildStringPredicate<T>(Expression<Func<T, string>> selector, FilterCondition filterCondition)
    {
        if (selector == null)
        {
            return null;
        }

        if (!IsStringCondition(filterCondition.Condition))
        {
            return null;
        }

        return FilterPredicateBuilder.StringCondition(selector, filterCondition.Condition, filterCondition.Value);
    }

    /// <summary>
    /// Only GreaterOrEqual and LessOrEqual produce a predicate; any other condition, or text that
    /// does not parse, returns null and filters nothing. Parsing uses the invariant culture with
    /// RoundtripKind, so text ending in Z comes back as Utc, an offset comes back as Local, and
    /// text without either stays Unspecified.
    /// </summary>
    private static Expression<Func<T, bool>> BuildDatePredicate<T>(Expression<Func<T, DateTime?>> selector, FilterCondition filterCondition)
    {
        if (filterCondition.Condition != FilterCondition.Conditions.GreaterOrEqual
            && filterCondition.Condition != FilterCondition.Conditions.LessOrEqual)
        {
            return null;
        }

        if (!DateTime.TryParse(filterCondition.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value))
        {
            return null;
        }

        return FilterPredicateBuilder.DateCondition(selector, filterCondition.Condition, value);
    }

    /// <summary>
    /// A null condition matches everything. With an OR pair, the second condition is evaluated only
    /// if the first one fails.
    /// </summary>
    private static bool MatchesConditionOrPair(ExternalProcessInfo item, FilterCondition filterCondition, bool includeOverviewState)
    {
        if (filterCondition == null)
        {
            return true;
        }

        bool matchesCondition = MatchesSingleCondition(item, filterCondition, includeOverviewState);
        if (filterCondition.OrCondition != null)
        {
            return matchesCondition || MatchesSingleCondition(item, filterCondition.OrCondition, includeOverviewState);
        }

        return matchesCondition;
    }

    /// <summary>
    /// In-memory counterpart of BuildProcessPredicate, and OverviewState wins over FieldName when
    /// enabled. A Value of "null" in any casing switches string fields to an emptiness test. Unlike
    /// the query builders, an empty Value is not rejected. An empty string is found in every
    /// candidate, so Contains with it matches all items and NotEqual matches none.
    /// </summary>
    private static bool MatchesSingleCondition(ExternalProcessInfo item, FilterCondition filterCondition, bool includeOverviewState)
    {
        if (item == null || filterCondition == null)
        {
            return false;
        }

        if (includeOverviewState && filterCondition.OverviewState != OverviewStates.All)
        {
            return MatchesOverviewState(item, filterCondition);
        }

        string value = filterCondition.Value ?? "";
        bool isEmpty = string.Equals(value, "null", StringComparison.OrdinalIgnoreCase);

        switch (NormalizeField(filterCondition.FieldName))
        {
            case "all":
                return MatchAll(item, filterCondition);
            // Numbers are compared as text, so processid Contains "12" also matches 112 and 1203.
            case "processid":
                return MatchString(item.ProcessId.ToString(), value, filterCondition.Condition, isEmpty);
            case "activityname":
                return MatchString(item.ActivityName, value, filterCondition.Condition, isEmpty);
            case "processtag1":
                return MatchString(item.ProcessTag1, value, filterCondition.Condition, isEmpty);
            case "processtag2":
                return MatchString(item.ProcessTag2, value, filterCondition.Condition, isEmpty);
            case "processtag3":
                return MatchString(item.ProcessTag3, value, filterCondition.Condition, isEmpty);
            case "processtag4":
                return MatchString(item.ProcessTag4, value, filterCondition.Condition, isEmpty);
            case "processtag5":
                return MatchString(item.ProcessTag5, value, filterCondition.Condition, isEmpty);
            case "datecreated":
                return MatchDate(item.DateCreated, filterCondition);
            case "processtagdesc":
                return MatchString(item.ProcessTagDescription, value, filterCondition.Condition, isEmpty);
            case "note":
                return MatchString(item.ExternalProcessNote, value, filterCondition.Condition, isEmpty);
            // Either the current user or the creating user may match. For NotEqual, an item passes
            // when at least one of the two lacks the value. Example: NotEqual "adm" with User
            // "admin" and UserCreation "sys" passes, because "sys" does not contain it.
            case "user":
                return MatchString(item.User, value, filterCondition.Condition, isEmpty)
                    || MatchString(item.UserCreation, value, filterCondition.Condition, isEmpty);
            case "account":
                return MatchString(item.Account, value, filterCondition.Condition, isEmpty);
            case "workflow":
                return MatchString(item.Workflow, value, filterCondition.Condition, isEmpty);
            case "priority":
                return MatchString(item.Priority.ToString(), value, filterCondition.Condition, isEmpty);
            case "typestring":
                return MatchString(item.TypeString, value, filterCondition.Condition, isEmpty);
            // Matches the raw enum name or its translated text, so either wording finds the item.
            case "activitystate":
                return MatchString(item.ActivityState.ToString(), value, filterCondition.Condition, isEmpty)
                    || MatchString(item.ActivityStateTranslated, value, filterCondition.Condition, isEmpty);
            // Unknown fields keep every item, and so does importobjecttype, which has no case
            // here.
            default:
                return true;
        }
    }

    /// <summary>
    /// Same state tests as BuildOverviewStatePredicate, evaluated on the item's own fields, except
    /// Downloadable, which reads IsDownloadable directly. Unknown states count as a match, and
    /// NotEqual then turns that into no match.
    /// </summary>
    private static bool MatchesOverviewState(ExternalProcessInfo item, FilterCondition filterCondition)
    {
        bool positiveMatch = filterCondition.Condition != FilterCondition.Conditions.NotEqual;
        bool overviewMatch;
        switch (filterCondition.OverviewState)
        {
            case OverviewStates.Downloadable:
                overviewMatch = item.IsDownloadable;
                break;
            case OverviewStates.Processing:
                overviewMatch = item.ProcessState != ProcessStates.Finished && item.ActivityState != ActivityStates.Error && !item.IsExternalActivityFinished;
                break;
            case OverviewStates.Queue:
                overviewMatch = item.ProcessState != ProcessStates.Finished && item.ActivityState == ActivityStates.Pending && item.ActivityType == ActivityTypes.Manual;
                break;
            case OverviewStates.Completing:
                overviewMatch = (item.ProcessState != ProcessStates.Finished && item.ActivityState != ActivityStates.Error && item.IsExternalActivityFinished)
                    || item.ActivityState == ActivityStates.Completing;
                break;
            case OverviewStates.InUse:
                overviewMatch = item.ProcessState == ProcessStates.Finished && item.ActivityState == ActivityStates.InUse;
                break;
            case OverviewStates.Suspended:
                overviewMatch = item.ProcessState == ProcessStates.Finished && item.ActivityState == ActivityStates.Pause;
                break;
            case OverviewStates.ZoneSelectionModule:
                overviewMatch = item.ProcessState == ProcessStates.Finished && (item.ActivityType == ActivityTypes.ZoneSelection || item.ActivityType == ActivityTypes.OnClientZoneSelection);
                break;
            case OverviewStates.DocReviewModule:
                overviewMatch = item.ProcessState == ProcessStates.Finished && (item.ActivityType == ActivityTypes.DocReview || item.ActivityType == ActivityTypes.OnClientDocReview);
                break;
            case OverviewStates.ValidationModule:
                overviewMatch = item.ProcessState == ProcessStates.Finished && (item.ActivityType == ActivityTypes.Validation || item.ActivityType == ActivityTypes.OnClientValidation);
                break;
            case OverviewStates.Error:
                overviewMatch = item.ActivityState == ActivityStates.Error;
                break;
            default:
                overviewMatch = true;
                break;
        }

        return positiveMatch ? overviewMatch : !overviewMatch;
    }

    /// <summary>
    /// Free-text search across the item's text fields. StartsWith, EndsWith and Equal collapse into
    /// Contains, and one field containing the value is enough. NotEqual requires that no field
    /// contains it. isEmpty is passed as false, so "null" is searched here as the literal word.
    /// Priority and DateCreated are not part of this search.
    /// </summary>
    private static bool MatchAll(ExternalProcessInfo item, FilterCondition filterCondition)
    {
        string value = filterCondition.Value ?? "";
        FilterCondition.Conditions condition = filterCondition.Condition == FilterCondition.Conditions.NotEqual
            ? FilterCondition.Conditions.NotEqual
            : FilterCondition.Conditions.Contains;

        // Null entries are allowed; MatchString treats them as empty text.
        string[] values = new[]
        {
            item.Workflow,
            item.Account,
            item.ProcessId.ToString(),
            item.ProcessTag1,
            item.ProcessTag2,
            item.ProcessTag3,
            item.ProcessTag4,
            item.ProcessTag5,
            item.ProcessTagDescription,
            item.ExternalProcessNote,
            item.User,
            item.UserCreation,
            item.ActivityName,
            item.ActivityState.ToString(),
            item.ActivityStateTranslated,
            item.TypeString
        };

        return filterCondition.Condition == FilterCondition.Conditions.NotEqual
            ? values.All(v => MatchString(v, value, condition, false))
            : values.Any(v => MatchString(v, value, condition, false));
    }

    /// <summary>
    /// Compares ignoring case under invariant-culture rules. When isEmpty is set, only emptiness
    /// counts: null, empty or whitespace candidates match, and NotEqual inverts that. Otherwise
    /// StartsWith and EndsWith keep their meaning, every other condition, Equal included, is a
    /// substring test, and NotEqual negates it. Example: candidate "Invoice-A" with value "voice"
    /// gives true for Contains and Equal, false for StartsWith, and false for NotEqual.
    /// </summary>
    private static bool MatchString(string candidate, string value, FilterCondition.Conditions condition, bool isEmpty)
    {
        if (isEmpty)
        {
            bool isCandidateEmpty = string.IsNullOrWhiteSpace(candidate);
            return condition == FilterCondition.Conditions.NotEqual ? !isCandidateEmpty : isCandidateEmpty;
        }

        string candidateValue = candidate ?? "";
        StringComparison comparison = StringComparison.InvariantCultureIgnoreCase;
        bool positiveMatch = condition switch
        {
            FilterCondition.Conditions.StartsWith => candidateValue.StartsWith(value, comparison),
            FilterCondition.Conditions.EndsWith => candidateValue.EndsWith(value, comparison),
            _ => candidateValue.IndexOf(value ?? "", comparison) >= 0
        };

        return condition == FilterCondition.Conditions.NotEqual ? !positiveMatch : positiveMatch;
    }

    /// <summary>
    /// Text that does not parse keeps the item, and so does any condition other than GreaterOrEqual
    /// and LessOrEqual. For LessOrEqual, a value at exactly midnight, which is how a bare day
    /// parses, covers that whole day. The test becomes "strictly before the next midnight", so an
    /// item created at 18:30 that day still passes. A value with a time part is compared as given.
    /// </summary>
    private static bool MatchDate(DateTime dateCreated, FilterCondition filterCondition)
    {
        if (!DateTime.TryParse(filterCondition.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var value))
        {
            return true;
        }

        if (filterCondition.Condition == FilterCondition.Conditions.GreaterOrEqual)
        {
            return dateCreated >= value;
        }

        if (filterCondition.Condition == FilterCondition.Conditions.LessOrEqual)
        {
            return value.TimeOfDay == TimeSpan.Zero
                ? dateCreated < value.AddDays(1)
                : dateCreated <= value;
        }

        return true;
    }

    /// <summary>
    /// Undefined is accepted, and in MatchString and in the user, all-fields and activity-name
    /// builders it behaves as contains. GreaterOrEqual and LessOrEqual are left out, since they
    /// serve only dates.
    /// </summary>
    private static bool IsStringCondition(FilterCondition.Conditions condition)
    {
        return condition == FilterCondition.Conditions.Undefined
            || condition == FilterCondition.Conditions.Equal
            || condition == FilterCondition.Conditions.NotEqual
            || condition == FilterCondition.Conditions.Contains
            || condition == FilterCondition.Conditions.StartsWith
            || condition == FilterCondition.Conditions.EndsWith;
    }

    /// <summary>
    /// A null condition or field name normalizes to an empty string, so it is not treated as an
    /// order filter.
    /// </summary>
    private static bool IsNonQueryFilter(FilterCondition filterCondition)
    {
        return NormalizeField(filterCondition?.FieldName) == "order";
    }

    /// <summary>
    /// Maps free text to import object types by reverse substring: a type family is added when its
    /// keyword contains the text. So "ma" already selects the mail family, and "f" selects both
    /// file and folder. An empty value is contained in every keyword and selects all families.
    /// Last, the text is parsed as an ImportObjectTypes name ignoring case, so exact names such as
    /// "FileInZip" work. The duplicate check keeps a name already added by its family from
    /// appearing twice.
    /// </summary>
    private static List<ImportObjectTypes> GetMatchingImportObjectTypes(string value)
    {
        string typeValue = value?.ToLower() ?? "";
        List<ImportObjectTypes> types = [];
        if ("api".Contains(typeValue))
        {
            types.Add(ImportObjectTypes.API);
        }

        if ("mail".Contains(typeValue))
        {
            types.Add(ImportObjectTypes.Mail);
            types.Add(ImportObjectTypes.MailWithAttachment);
            types.Add(ImportObjectTypes.AttachmentInMail);
        }

        if ("file".Contains(typeValue))
        {
            types.Add(ImportObjectTypes.File);
            types.Add(ImportObjectTypes.AttachmentInZip);
            types.Add(ImportObjectTypes.FileInZip);
            types.Add(ImportObjectTypes.FileInMail);
        }

        if ("folder".Contains(typeValue))
        {
            types.Add(ImportObjectTypes.Folder);
        }

        if ("pst".Contains(typeValue))
        {
            types.Add(ImportObjectTypes.PST);
        }

        if (Enum.TryParse(value, true, out ImportObjectTypes importObjectType) && !types.Contains(importObjectType))
        {
            types.Add(importObjectType);
        }

        return types;
    }

    /// <summary>
    /// Trims and lowercases with invariant rules, so " ProcessTag1 " and "processtag1" dispatch the
    /// same way. Null becomes an empty string, which matches no field.
    /// </summary>
    private static string NormalizeField(string fieldName)
    {
        return (fieldName ?? "").Trim().ToLowerInvariant();
    }
}
