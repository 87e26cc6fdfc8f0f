using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

internal static class WordColors
{
    // Resolves a color element the way Word does: a theme reference first, then the sRGB value, and a
    // color that is absent or left on Automatic has nothing to report
    public static (Rgb? Color, bool Auto) Read(XElement? element, ThemeColors theme)
    {
        // A missing element is reported as Automatic, the same as an explicit "auto" value.
        if (element == null)
        {
            return (null, true);
        }

        // A theme reference wins over the sRGB attribute whenever the theme resolves it; a theme
        // name the theme cannot find falls through to the sRGB value.
        var themeName = element.WAttr("themeColor");
        if (themeName != null && theme.Find(themeName) is { } themed)
        {
            // Shade is tried before tint, so an element carrying both gets only the shade applied.
            if (byte.TryParse(element.WAttr("themeShade"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var shade))
            {
                themed = ColorMatcher.ApplyWordThemeShade(themed, shade);
            }
            else if (byte.TryParse(element.WAttr("themeTint"), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var tint))
            {
                themed = ColorMatcher.ApplyWordThemeTint(themed, tint);
            }

            return (themed, false);
        }

        var value = element.WAttr("color");
        if (value is not null and not "auto")
        {
            // A color value that does not parse is reported as Automatic rather than failing the
            // check.
            return Rgb.TryParse(value, out var color) ? (color, false) : (null, true);
        }

        return (null, true);
    }

    public static string Describe((Rgb? Color, bool Auto) color) =>
        color.Auto ? "Automatic" : color.Color?.ToString() ?? "?";
}

internal static class WordLengths
{
    // Word stores lengths in twips
    public static bool TryTwips(string? text, out double twips)
    {
        twips = 0;
        if (!Units.TryParseLength(text, out var emus))
        {
            return false;
        }

        // One twip is 635 EMU, so 1in (914400 EMU) gives 1440 twips and 14pt gives 280.
        twips = emus / Units.EmuPerTwip;
        return true;
    }

    /// <summary>
    /// Throws when the text is not a length; use Validate to collect messages instead.
    /// </summary>
    public static double Twips(string? text) =>
        TryTwips(text, out var twips)
            ? twips
            : throw new CheckParameterException($"'{text}' is not a length such as 1.25in, 0.5\", 2.54cm or 14pt");

    public static IEnumerable<string> Validate(string? text, string name)
    {
        // A null length means the parameter was left out, so it is not reported.
        if (text != null && !TryTwips(text, out _))
        {
            yield return $"{name} '{text}' is not a length such as 1.25in, 0.5\", 2.54cm or 14pt";
        }
    }

    // A measured width, read back in the inch units the page setup uses, since Word stores twips
    public static string Inches(double twips) => NumberMatcher.Format(Math.Round(Units.TwipsToInches(twips), 3)) + "\"";

    /// <summary>
    /// A missing or unparseable attribute reads as 0.
    /// </summary>
    public static double Attribute(XElement element, string name) =>
        NumberMatcher.TryParse(element.WAttr(name), out var value) ? value : 0;
}
