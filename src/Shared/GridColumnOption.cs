namespace CyteNix.Shared;

/// <summary>
/// Kolomoptie voor de kolomkiezer: een Id en een titel.
/// </summary>
public class GridColumnOption
{
    /// <summary>
    /// Plain mutable holder; the column chooser matches these by Id against the selected ids, so
    /// Ids should be unique within one list.
    /// </summary>
    public GridColumnOption(int id, string title)
	{
        Id = id;
        Title = title;
	}

    public int Id { get; set; }
    public string Title { get; set; }
}

/// <summary>
/// Eén optie van een filter-select, met zijn echte string-waarde en display-tekst.
/// </summary>
public class SelectFilterOption
{
    /// <summary>
    /// Value is what the filter compares; Text is only shown to the user.
    /// </summary>
    public SelectFilterOption(string value, string text)
	{
        Value = value;
        Text = text;
	}

    public string Value { get; set; }
    public string Text { get; set; }
}
