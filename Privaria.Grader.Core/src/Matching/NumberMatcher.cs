using System.Globalization;

namespace Privaria.Grader.Core.Matching;

/// <summary>
/// Numbers as the documents store them: parsed and written in the invariant culture, compared
/// within a tolerance.
/// </summary>
public static class NumberMatcher
{
    /// <summary>The tolerance when none is given: only floating-point noise is forgiven.</summary>
    public const double DefaultTolerance = 1e-9;

    public static bool TryParse(string? text, out double value) =>
        double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

    /// <summary>
    /// True when actual is within tolerance of expected, the bound included; a hair of
    /// floating-point noise over the bound still counts as within.
    /// </summary>
    public static bool Matches(double expected, double actual, double tolerance = DefaultTolerance) =>
        Math.Abs(expected - actual) <= tolerance + DefaultTolerance;

    /// <summary>Parses actual first; text that is not a number never matches.</summary>
    public static bool Matches(double expected, string? actual, double tolerance = DefaultTolerance) =>
        TryParse(actual, out double value) && Matches(expected, value, tolerance);

    /// <summary>Invariant culture, at most 15 significant digits, the way Excel's General format shows a number.</summary>
    public static string Format(double value) => value.ToString("G15", CultureInfo.InvariantCulture);
}
