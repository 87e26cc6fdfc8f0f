using System.Collections.Generic;
using System.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Chart Quick Layout.</summary>
public sealed record ChartQuickLayoutParameters : ChartParameters
{
    /// <summary>Target Quick Layout, 1 to 12.</summary>
    public required int Layout { get; init; }

    /// <summary>Chart elements whose presence is not checked.</summary>
    /// <remarks>Names are ChartLayoutFingerprint.Features; an unknown one is a spec error.</remarks>
    public IReadOnlyList<string> Ignore { get; init; } = [];

    public override IEnumerable<string> Validate()
    {
        // Both bounds are inclusive: 1 and 12 pass, 0 and 13 fail.
        var layoutError = Layout is < 1 or > 12
            ? ["layout is the Quick Layout number, 1 to 12"]
            : (IEnumerable<string>)[];
        // Base errors, the layout error and one error per unknown Ignore name are all returned
        // together, so a spec reports every fault at once.
        return base.Validate().Concat(layoutError)
            .Concat(Ignore.Where(i => !ChartLayoutFingerprint.Features.Contains(i))
                .Select(i => $"ignore '{i}' is not one of {string.Join(", ", ChartLayoutFingerprint.Features)}"));
    }
}
