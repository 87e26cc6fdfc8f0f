using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// A sheet and an A1 range on it.
/// </summary>
public record SheetRangeParameters : IValidatableParameters
{
    /// <summary>Sheet name. Required.</summary>
    public required string Sheet { get; init; }

    /// <summary>A1 range such as "D4:D7". Required.</summary>
    public required string Range { get; init; }

    [JsonIgnore]
    public RangeRef ParsedRange => RangeRef.Parse(Range);

    public virtual IEnumerable<string> Validate()
    {
        if (!RangeRef.TryParse(Range, out var range))
        {
            yield return $"range '{Range}' is not an A1 range such as D4:D7";
            yield break;
        }

        if (range.Count > 100_000)
        {
            yield return $"range '{Range}' is too large";
        }
    }
}

/// <summary>
/// A native Excel table (ListObject) on a sheet.
/// </summary>
public record TableParameters
{
    /// <summary>Sheet name. Required.</summary>
    public required string Sheet { get; init; }

    /// <summary>Table name. Optional.</summary>
    public string? Table { get; init; }
}

/// <summary>
/// Location of an embedded chart: by sheet and position, alt text, or title.
/// </summary>
public record ChartParameters : IValidatableParameters
{
    /// <summary>
    /// Sheet holding the chart. Required when Chart is given.
    /// </summary>
    public string? Sheet { get; init; }

    /// <summary>
    /// 1-based position of the chart within Sheet. Optional.
    /// </summary>
    public int? Chart { get; init; }

    /// <summary>
    /// Expected alt text of the chart. Optional.
    /// </summary>
    public string? AltText { get; init; }

    /// <summary>Expected chart title. Optional.</summary>
    public string? ChartTitle { get; init; }

    public virtual IEnumerable<string> Validate()
    {
        if (Sheet is null && AltText is null && ChartTitle is null)
        {
            yield return "give sheet, altText or chartTitle to locate the chart";
        }

        if (Chart is < 1)
        {
            yield return "chart is a 1-based position";
        }

        if (Chart is not null && Sheet is null)
        {
            yield return "chart (position) needs sheet";
        }
    }
}
