using System.Collections.Generic;
using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// 圖表類型（圖表樣式）參數。
/// <see cref="ChartType"/> 必填。
/// 可選限制：條列方向、群組化型式、資料標記是否顯示。
/// </summary>
public sealed record ChartTypeParameters
{
    /// <summary>要檢查的投影片。</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>投影片上要檢查第幾個含圖表的 shape（1-based）；可為空。</summary>
    public ShapeSelector? Shape { get; init; }

    /// <summary>圖表類型名稱（必填），例如 "BarChart"、"PieChart"。</summary>
    public required string ChartType { get; init; }

    /// <summary>條狀圖條列方向，例如 Bar 或 Col。</summary>
    public string? BarDirection { get; init; }

    /// <summary>群組化型式，例如 Standard/Stacked/PercentStacked（標準/堆疊/百分比堆疊）。</summary>
    public string? Grouping { get; init; }

    /// <summary>資料標記是否顯示：true/false。</summary>
    public bool? Markers { get; init; }
}

/// <summary>單一系列的名稱與數值。</summary>
public sealed record ChartSeriesValues
{
    /// <summary>系列名稱。</summary>
    public string? Name { get; init; }

    /// <summary>單一系列的資料點數值（依序）。</summary>
    public required IReadOnlyList<double> Values { get; init; }
}
