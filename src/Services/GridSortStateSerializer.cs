using System.Text.Json;
using Telerik.DataSource;
using Telerik.DataSource.Extensions;
using System.Linq;
namespace CyteNix.Services;

/// <summary>
/// Serializes and restores Telerik Grid sort descriptors for localStorage persistence.
/// Mirrors <see cref="GridFilterStateSerializer"/>.
/// </summary>
public static class GridSortStateSerializer
{
	/// <summary>
	/// Serializes pending sort descriptors into a JSON string for localStorage.
	/// </summary>
	public static string? Serialize(IEnumerable<SortDescriptor> sorts)
	{
		// Null descriptors and ones without a member are skipped; the list keeps the original
		// order, which sets sort priority.
		var settings = (sorts ?? []).Where(s => s != null && !string.IsNullOrWhiteSpace(s.Member)).Select(s => new GridColumnSortSetting
        {
			Member = s.Member,
			Direction = s.SortDirection.ToString(),
		}).ToList();
        // Returns null rather than "[]" when there is nothing to save.
        if (settings.Count != 0)
            return JsonSerializer.Serialize(settings);
        return null;
	}

	/// <summary>
	/// Deserializes a JSON sort state string back into sort descriptors.
	/// </summary>
	public static List<SortDescriptor> Deserialize(string json, ISet<string>? allowedMembers)
	{
		var result = new List<SortDescriptor>();
		if (string.IsNullOrWhiteSpace(json))
			return result;

		List<GridColumnSortSetting> settings;
		try
		{
			// Malformed JSON gives an empty result; a JSON null becomes an empty list.
			settings = JsonSerializer.Deserialize<List<GridColumnSortSetting>>(json) ?? [];
		}
		catch (JsonException)
		{
			return result;
		}

		foreach (var item in settings)
		{
			if (string.IsNullOrWhiteSpace(item?.Member))
				continue;

			if (allowedMembers != null && !allowedMembers.Contains(item.Member))
				continue;

			// Direction names match case-insensitively; a missing or unknown one defaults to
			// ascending rather than dropping the sort.
			var direction = Enum.TryParse(item.Direction, true, out ListSortDirection parsed)
				? parsed
				: ListSortDirection.Ascending;

			result.Add(new SortDescriptor
			{
				Member = item.Member,
				SortDirection = direction,
			});
		}

		return result;
	}
}
