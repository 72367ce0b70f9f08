using System.Text.Json;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using System.Linq;
using System.Globalization;
using System.Collections;
namespace CyteNix.Services;

/// <summary>
/// A single serialized filter setting.
/// </summary>
public class GridColumnFilterSetting
{
    public string? Member { get; set; }
    public string? Operator1 { get; set; }
    public string? Value1 { get; set; }
    public string? Logic { get; set; }
    public string? Operator2 { get; set; }
    public string? Value2 { get; set; }
    public bool IsDate { get; set; }
}

/// <summary>
/// A single serialized sort setting.
/// </summary>
public class GridColumnSortSetting
{
	public string? Member { get; set; }
	public string? Direction { get; set; }
}

/// <summary>
/// Serializes and restores Telerik Grid filter descriptors for localStorage persistence.
/// Converts to/from a simple JSON string suitable for JS interop.
/// </summary>
public static class GridFilterStateSerializer
{
	/// <summary>
	/// Serializes pending filter descriptors into a JSON string for localStorage.
	/// </summary>
	public static string? Serialize(IEnumerable<IFilterDescriptor> filters)
	{
		var settings = new List<GridColumnFilterSetting>();

		foreach (var filter in (filters ?? Enumerable.Empty<IFilterDescriptor>()).OfType<CompositeFilterDescriptor>())
		{
			// Entries with null, blank-string or memberless values are dropped, and at most two
			// per column are kept, matching the two operator slots of a setting.
			var valid = filter.FilterDescriptors?.OfType<FilterDescriptor>()
				.Where(d => d.Value != null && !string.IsNullOrWhiteSpace(d.Member)
					&& (d.Value is not string s || !string.IsNullOrWhiteSpace(s)))
				.Take(2).ToList();

			if (valid is null || valid.Count == 0)
			{
				continue;
			}

			var setting = new GridColumnFilterSetting
			{
				Member = valid[0].Member,
				Operator1 = valid[0].Operator.ToString(),
				Value1 = ToInvariantString(valid[0].Value),
				IsDate = valid[0].Value is DateTime,
				Logic = filter.LogicalOperator.ToString(),
			};

			if (valid.Count > 1)
			{
				setting.Operator2 = valid[1].Operator.ToString();
				setting.Value2 = ToInvariantString(valid[1].Value);
				// IsDate is set if either value is a DateTime, and then both values are parsed as
				// dates on restore.
				setting.IsDate = setting.IsDate || valid[1].Value is DateTime;
			}

			settings.Add(setting);
		}

		// Returns null instead of "[]" when nothing is worth saving.
		if(settings.Count != 0)
			return JsonSerializer.Serialize(settings);
		return null;
	}

	/// <summary>
	/// Deserializes a JSON filter state string back into Telerik filter descriptors.
	/// </summary>
	public static List<IFilterDescriptor> Deserialize(string json, ISet<string>? allowedMembers)
	{
		var result = new List<IFilterDescriptor>();
		if (string.IsNullOrWhiteSpace(json))
			return result;

		List<GridColumnFilterSetting> settings;
		try
		{
			// Malformed JSON yields an empty list instead of an exception, and a JSON null becomes
			// an empty list.
			settings = JsonSerializer.Deserialize<List<GridColumnFilterSetting>>(json) ?? [];
		}
		catch (JsonException)
		{
			return result;
		}

		foreach (var item in settings)
		{
			if (string.IsNullOrWhiteSpace(item?.Member))
				continue;

			// When an allowed set is given, settings for other members are skipped so stale or
			// unknown columns are not restored.
			if (allowedMembers != null && !allowedMembers.Contains(item.Member))
				continue;

			var first = ToDescriptor(item.Member, item.Operator1, item.Value1, item.IsDate);
			if (first is null)
				continue;

			// Any logic other than "Or" restores as And.
			var composite = new CompositeFilterDescriptor
			{
				LogicalOperator = string.Equals(item.Logic, nameof(FilterCompositionLogicalOperator.Or),
					StringComparison.OrdinalIgnoreCase)
					? FilterCompositionLogicalOperator.Or
					: FilterCompositionLogicalOperator.And,
				FilterDescriptors =
				[
					first,
					ToDescriptor(item.Member, item.Operator2, item.Value2, item.IsDate)
						?? new FilterDescriptor
						{
							Member = item.Member,
							Operator = first.Operator,
							MemberType = first.MemberType,
							Value = null,
						}
				],
			};

			result.Add(composite);
		}

		return result;
	}

	/// <summary>
	/// Converts a filter descriptor value to an invariant-culture string for serialization.
	/// </summary>
	/// <param name="value">The filter value (may be DateTime, decimal, etc.).</param>
	/// <returns>An invariant-culture string representation.</returns>
	private static string? ToInvariantString(object? value)
	{
		return value is DateTime dateTime
			? dateTime.ToString("o", CultureInfo.InvariantCulture) // ISO 8601 — round-trips exactly
			: Convert.ToString(value, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Converts a serialized filter member/operator/value triple back into a filter descriptor.
	/// Parses date values with invariant culture and round-trip DateTime style to avoid locale-dependent
	/// ambiguity (e.g. MM/dd/yyyy vs dd/MM/yyyy).
	/// </summary>
	/// <param name="member">The Telerik member (column field name).</param>
	/// <param name="operatorName">The filter operator name as persisted.</param>
	/// <param name="value">The serialized value string.</param>
	/// <param name="isDate">Whether to parse the value as a DateTime.</param>
	/// <returns>The filter descriptor, or null if the value cannot be parsed.</returns>
	private static FilterDescriptor? ToDescriptor(string? member, string? operatorName, string? value, bool isDate)
	{
		if (string.IsNullOrWhiteSpace(operatorName) || string.IsNullOrWhiteSpace(value))
			return null;

		// Operator names are matched case-sensitively against FilterOperator.
		if (!Enum.TryParse(operatorName, out FilterOperator parsedOperator))
		{
			return null;
		}

		object parsedValue = value;
		var parameterType = typeof(string);

		// Non-date values are restored as strings, so numeric filters come back with a string
		// member type.
		if (isDate)
		{
			// Round-trip parsing keeps the kind recorded by the "o" format, so a UTC or local
			// value restores with the same kind.
			if (!DateTime.TryParse(value, CultureInfo.InvariantCulture,
					DateTimeStyles.RoundtripKind, out var parsedDate))
			{
				return null;
			}

			parsedValue = parsedDate;
			parameterType = typeof(DateTime);
		}

		return new FilterDescriptor()
		{
			Member = member,
			Operator = parsedOperator,
			Value = parsedValue,
			MemberType = parameterType,
		};
	}
}
