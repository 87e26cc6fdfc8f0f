namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Chart title: the expected title text and whether the title overlays the chart.</summary>
public sealed record ChartTitleParameters : ChartParameters
{
    public string? Text { get; init; }
    /// <summary>
    /// Defaults to false, so a spec that omits it expects a title that does not overlay the chart.
    /// </summary>
    public bool Overlay { get; init; }
}


public sealed record DataLabelSettings(bool ShowValue, bool ShowOther, string Position);
