namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The chart's source data: one values range per series, in series order, and optionally
/// the category range every series shares.</summary>
public sealed record ChartDataRangeParameters : ChartParameters
{
    /// <summary>The sheet that references without a sheet name point at; by default the chart's own sheet.</summary>
    public string? DataSheet { get; init; }

    /// <summary>The values range of each series, such as <c>Data!B2:B5</c>.</summary>
    public required IReadOnlyList<string> Values { get; init; }

    /// <summary>The category range, or null not to check it.</summary>
    public string? Categories { get; init; }

    public override IEnumerable<string> Validate() =>
        base.Validate()
            .Concat(Values.Append(Categories).OfType<string>()
                .Where(r => !QualifiedRef.TryParse(r, out _))
                .Select(r => $"'{r}' is not a range"));
}

/// <summary>A chart moved to a chart sheet: the chart sheet's name, and optionally the sheet the
/// chart came from and the values range it draws.</summary>
public sealed record ChartOnChartsheetParameters
{
    /// <summary>The chart sheet's name, matched exactly.</summary>
    public required string Sheet { get; init; }

    /// <summary>The worksheet the chart was moved from.</summary>
    public string? From { get; init; }

    /// <summary>The values range of one of the chart's series.</summary>
    public string? Values { get; init; }
}

/// <summary>The chart's Alt Text.</summary>
public sealed record ChartAltTextParameters : ChartParameters
{
    public required string Text { get; init; }
}

/// <summary>The title of the value or category axis.</summary>
public sealed record ChartAxisTitleParameters : ChartParameters
{
    public ChartAxis Axis { get; init; } = ChartAxis.Value;

    public required string Text { get; init; }
}

/// <summary>The chart shows a data table, with or without legend keys.</summary>
public sealed record ChartDataTableParameters : ChartParameters
{
    /// <summary>Whether the data table shows the legend keys; by default it does.</summary>
    public bool ShowKeys { get; init; } = true;
}

/// <summary>The data labels show the values, optionally nothing else and at a given position.</summary>
public sealed record ChartDataLabelsParameters : ChartParameters
{
    /// <summary>The labels may show nothing but the value.</summary>
    public bool OnlyValue { get; init; }

    /// <summary>The OOXML label position (outEnd, ctr, inEnd, inBase, bestFit, t, b, l, r), or null for any.</summary>
    public string? Position { get; init; }
}
