using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Expected colors of a conditional-format rule's differential format
/// (<c>&lt;dxf&gt;</c>): fill, font and border. An unset color means the
/// <c>&lt;dxf&gt;</c> must not carry that color either.
/// </summary>
public sealed record CfPreset
{
    /// <summary>Expected <c>fill</c> color (bgColor, else fgColor of the patternFill).</summary>
    public string? Fill { get; init; }

    /// <summary>Expected font colors (any-of), matched against <c>&lt;dxf&gt;&lt;font&gt;&lt;color&gt;</c>.</summary>
    public IReadOnlyList<string>? Font { get; init; }

    /// <summary>Expected border color, matched against the first <c>&lt;color&gt;</c> under <c>&lt;dxf&gt;&lt;border&gt;</c>.</summary>
    public string? Border { get; init; }

    public bool Matches(XElement? dxf, ThemeColors theme)
    {
        // A missing dxf fails even when every expectation is unset.
        if (dxf is null) return false;
        var patternFill = dxf.Descendants().FirstOrDefault(e => e.Name.LocalName == "patternFill");
        // bgColor wins over fgColor when a patternFill carries both.
        var fillColor = patternFill?.Elements().FirstOrDefault(e => e.Name.LocalName == "bgColor")
                        ?? patternFill?.Elements().FirstOrDefault(e => e.Name.LocalName == "fgColor");
        var fillRgb = ConditionalFormats.Color(fillColor, theme);
        var font = dxf.Elements().FirstOrDefault(e => e.Name.LocalName == "font");
        var fontColor = font?.Elements().FirstOrDefault(e => e.Name.LocalName == "color");
        var fontRgb = ConditionalFormats.Color(fontColor, theme);
        var border = dxf.Elements().FirstOrDefault(e => e.Name.LocalName == "border");
        // Only the first colour found under any border side is checked. Other sides are ignored.
        var borderColor = border?.Descendants().FirstOrDefault(e => e.Name.LocalName == "color");
        var borderRgb = ConditionalFormats.Color(borderColor, theme);

        return MatchAny(Fill is null ? null : new[] { Fill }, fillRgb)
            && MatchAny(Font, fontRgb)
            && MatchAny(Border is null ? null : new[] { Border }, borderRgb);
    }

    internal static bool MatchAny(IReadOnlyList<string>? expected, Rgb? actual)
    {
        // An unset expectation passes only when the dxf carries no such colour, so an unexpected
        // fill, font or border colour fails the rule.
        if (expected is null) return actual is null;
        // An empty expected list never matches. Each candidate is compared to the actual colour
        // with a tolerance of 3.
        return actual is { } rgb && expected.Any(e => ColorMatcher.Matches(Rgb.Parse(e), rgb, ColorMatcher.DefaultTolerance));
    }
}
