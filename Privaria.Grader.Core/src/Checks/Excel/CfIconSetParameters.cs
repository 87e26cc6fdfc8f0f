namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Parameters for <see cref="CfIconSetCheck"/>.
/// Any rule of the iconSet type on Sheet/Range with an <c>&lt;cfIcon&gt;</c>
/// whose <c>iconSet</c> attribute equals IconSet exactly.
/// </summary>
public sealed record CfIconSetParameters : SheetRangeParameters
{
    /// <summary>Required icon-set name, exact case: Arrows3, Stars5, TrafficLights1, x14:IconSet99, ...</summary>
    public required string IconSet { get; init; }
}
