/*
 * Table-driven tests for the grader's matching helpers: hex colour parsing, theme colour lookup by
 * DrawingML, Word and spreadsheet names, colour resolution with luminance modifiers and tints,
 * text and URL normalisation, invariant-culture number parsing and tolerance, unit conversion to
 * EMU and exam units, and document-property name resolution. A single theme is parsed once and
 * shared by the colour tests. Each case states the input and the exact expected output, so the
 * rows document the accepted forms and the rejected ones.
 */
using System.Xml.Linq;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Tests.Core;

public sealed class MatchingTests
{
    /// <summary>
    /// Accepts six hex digits with an optional '#' and surrounding spaces, and eight digits read as
    /// ARGB with the alpha dropped. Output is always upper case; names, five digits and non-hex
    /// characters are rejected.
    /// </summary>
    [Theory]
    [InlineData("FF0000", "FF0000")]
    [InlineData("#00ff80", "00FF80")]
    [InlineData("FF1F4E79", "1F4E79")] // Excel ARGB
    [InlineData(" 0000ff ", "0000FF")]
    [InlineData(null, null)]
    [InlineData("red", null)]
    [InlineData("12345", null)]
    [InlineData("GG0000", null)]
    public void Rgb_reads_hex_rgb_and_argb_and_writes_upper_case_hex(string? text, string? expected)
    {
        Assert.Equal(expected is not null, Rgb.TryParse(text, out Rgb color));
        if (expected is not null)
            Assert.Equal(expected, color.ToString());
    }

    /// <summary>
    /// dk1 and lt1 use system colours, so their lastClr attribute supplies the RGB value that the
    /// lookups return.
    /// </summary>
    private static readonly ThemeColors Theme = ThemeColors.Parse(XDocument.Parse(
        $"""
        <a:theme xmlns:a="{OoxmlBuilder.A}"><a:themeElements><a:clrScheme name="Office">
          <a:dk1><a:sysClr val="windowText" lastClr="000000"/></a:dk1><a:lt1><a:sysClr val="window" lastClr="FFFFFF"/></a:lt1>
          <a:dk2><a:srgbClr val="44546A"/></a:dk2><a:lt2><a:srgbClr val="E7E6E6"/></a:lt2>
          <a:accent1><a:srgbClr val="4472C4"/></a:accent1><a:accent2><a:srgbClr val="ED7D31"/></a:accent2>
          <a:accent3><a:srgbClr val="A5A5A5"/></a:accent3><a:accent4><a:srgbClr val="FFC000"/></a:accent4>
          <a:accent5><a:srgbClr val="5B9BD5"/></a:accent5><a:accent6><a:srgbClr val="70AD47"/></a:accent6>
          <a:hlink><a:srgbClr val="0563C1"/></a:hlink><a:folHlink><a:srgbClr val="954F72"/></a:folHlink>
        </a:clrScheme></a:themeElements></a:theme>
        """));

    /// <summary>
    /// Aliases resolve to scheme slots: tx1 and text1 to dk1, bg1 to lt1, background2 to lt2, dark2
    /// to dk2, and hyperlink to hlink. Unknown names and the empty theme give null.
    /// </summary>
    [Theory]
    [InlineData("dk1", "000000")]
    [InlineData("tx1", "000000")]
    [InlineData("text1", "000000")]
    [InlineData("bg1", "FFFFFF")]
    [InlineData("background2", "E7E6E6")]
    [InlineData("dark2", "44546A")]
    [InlineData("accent6", "70AD47")]
    [InlineData("hyperlink", "0563C1")]
    [InlineData("followedHyperlink", "954F72")]
    [InlineData("folHlink", "954F72")]
    [InlineData("accent7", null)]
    public void ThemeColors_find_DrawingML_colour_map_and_Word_names(string name, string? expected)
    {
        Assert.Equal(expected, Theme.Find(name)?.ToString());
        Assert.Null(ThemeColors.Empty.Find(name));
    }

    /// <summary>
    /// Index 0 is lt1 and 1 is dk1, the reverse of the scheme's dk1/lt1 order, and likewise 2 and 3
    /// for lt2/dk2. Accents start at 4 and 11 is folHlink, so anything outside 0–11 is null.
    /// </summary>
    [Theory]
    [InlineData(0, "FFFFFF")]
    [InlineData(1, "000000")]
    [InlineData(2, "E7E6E6")]
    [InlineData(3, "44546A")]
    [InlineData(4, "4472C4")]
    [InlineData(11, "954F72")]
    [InlineData(12, null)]
    [InlineData(-1, null)]
    public void ThemeColors_spreadsheet_indexes_swap_the_light_and_dark_pairs(int index, string? expected) =>
        Assert.Equal(expected, Theme.FindSpreadsheetIndex(index)?.ToString());

    /// <summary>
    /// White with lumMod 85% gives luminance 0.85 × 255 ≈ 217 = D9. Black with lumMod 65% plus
    /// lumOff 35% gives 0.35 × 255 ≈ 89 = 59. An unknown scheme slot resolves to null.
    /// </summary>
    [Theory]
    [InlineData("<a:srgbClr val=\"FF0000\"/>", "FF0000")]
    [InlineData("<a:schemeClr val=\"accent1\"/>", "4472C4")]
    [InlineData("<a:schemeClr val=\"bg1\"><a:lumMod val=\"85000\"/></a:schemeClr>", "D9D9D9")]
    [InlineData("<a:schemeClr val=\"tx1\"><a:lumMod val=\"65000\"/><a:lumOff val=\"35000\"/></a:schemeClr>", "595959")]
    [InlineData("<a:schemeClr val=\"accent9\"/>", null)]
    public void ColorMatcher_resolves_DrawingML_colours_through_the_theme(string xml, string? expected)
    {
        // The wrapper element declares the a prefix so the fragment parses; the single child is
        // the colour element under test.
        XElement element = XElement.Parse($"<r xmlns:a=\"{OoxmlBuilder.A}\">{xml}</r>").Elements().Single();
        Assert.Equal(expected, ColorMatcher.ResolveDrawingColor(element, Theme)?.ToString());
    }

    [Fact]
    public void ColorMatcher_tolerates_a_few_units_per_channel_and_applies_tints()
    {
        // Channel differences of 3 (13 vs 10, 7 vs 10) still match, while a difference of 4 (14 vs
        // 10) does not.
        Assert.True(ColorMatcher.Matches(new Rgb(10, 10, 10), new Rgb(13, 7, 13)));
        Assert.False(ColorMatcher.Matches(new Rgb(10, 10, 10), new Rgb(14, 10, 10)));
        // A Word theme tint of 0 yields white, and a shade of 255 leaves the colour unchanged.
        Assert.Equal("FFFFFF", ColorMatcher.ApplyWordThemeTint(Rgb.Parse("4472C4"), 0).ToString());
        Assert.Equal("4472C4", ColorMatcher.ApplyWordThemeShade(Rgb.Parse("4472C4"), 255).ToString());
        Assert.True(ColorMatcher.Matches(Rgb.Parse("B4C7E7"), ColorMatcher.ApplyTint(Rgb.Parse("4472C4"), 0.5999938962981048)));
    }

    /// <summary>
    /// By default both sides are trimmed, whitespace runs collapse, and curly quotes become
    /// straight, while case still matters. "exact" turns those off, StripDollar drops the dollar
    /// sign, and a null actual never matches.
    /// </summary>
    [Theory]
    [InlineData("Báo cáo", "  Báo   cáo ", null, true)]
    [InlineData("“Hello”", "\"Hello\"", null, true)]
    [InlineData("it’s", "it's", null, true)]
    [InlineData("ABC", "abc", null, false)]
    [InlineData("ABC", "abc", "ignoreCase", true)]
    [InlineData("$1,234", "1,234", "stripDollar", true)]
    [InlineData("a b", "a  b", "exact", false)]
    [InlineData("x", null, null, false)]
    public void TextMatcher_normalises_both_sides_under_the_options(string expected, string? actual, string? mode, bool matches)
    {
        // A null options object means the defaults.
        TextMatchOptions? options = mode switch
        {
            "ignoreCase" => new TextMatchOptions { IgnoreCase = true },
            "stripDollar" => new TextMatchOptions { StripDollar = true },
            "exact" => new TextMatchOptions { Trim = false, CollapseWhitespace = false, NormalizeQuotes = false },
            _ => null,
        };
        Assert.Equal(matches, TextMatcher.Matches(expected, actual, options));
    }

    [Fact]
    public void TextMatcher_contains_and_starts_with_use_the_same_normalisation()
    {
        var ignoreCase = new TextMatchOptions { IgnoreCase = true };
        // The haystack is normalised too, so double spaces in it still contain a single-spaced
        // needle. Without IgnoreCase, differing case fails.
        Assert.True(TextMatcher.Contains("Tổng  kết  năm", "kết năm"));
        Assert.False(TextMatcher.Contains("Tổng kết", "KẾT"));
        Assert.True(TextMatcher.Contains("Tổng kết", "KẾT", ignoreCase));
        Assert.True(TextMatcher.StartsWith("  Chương 1: Mở đầu", "chương 1", ignoreCase));
        Assert.False(TextMatcher.StartsWith(null, "a"));
        // No-break spaces and tabs count as whitespace and collapse to one space, and curly single
        // and double quotes become straight.
        Assert.Equal("a 'b' \"c\"", TextMatcher.Normalize(" a\u00A0\t‘b’ “c” "));
    }

    /// <summary>
    /// Scheme and host case, a trailing slash, surrounding spaces and a missing http scheme on a
    /// www address are all ignored. Path case still matters, and a null actual fails.
    /// </summary>
    [Theory]
    [InlineData("https://example.com/", "HTTPS://Example.COM", true)]
    [InlineData("www.example.com", "http://www.example.com/", true)]
    [InlineData("http://example.com/Path", "http://example.com/path", false)]
    [InlineData("http://example.com/a", " http://example.com/a ", true)]
    [InlineData("http://example.com", null, false)]
    public void TextMatcher_UrlMatches_ignores_what_Office_changes(string expected, string? actual, bool matches) =>
        Assert.Equal(matches, TextMatcher.UrlMatches(expected, actual));

    /// <summary>
    /// Only the invariant culture applies: "1,5" is rejected, while exponents and surrounding
    /// spaces are accepted.
    /// </summary>
    [Theory]
    [InlineData("1.5", 1.5)]
    [InlineData(" -2 ", -2.0)]
    [InlineData("1e3", 1000.0)]
    [InlineData("1,5", null)]
    [InlineData("", null)]
    [InlineData(null, null)]
    public void NumberMatcher_parses_the_invariant_culture(string? text, double? expected)
    {
        Assert.Equal(expected.HasValue, NumberMatcher.TryParse(text, out double value));
        if (expected.HasValue) Assert.Equal(expected.Value, value);
    }

    [Fact]
    public void NumberMatcher_compares_within_an_inclusive_tolerance_and_formats_like_Excel()
    {
        // The default tolerance absorbs 0.1 + 0.2 but not a 0.01 gap. An explicit third argument
        // widens it, and text that is not a number, such as "A1", never matches.
        Assert.True(NumberMatcher.Matches(0.3, 0.1 + 0.2));
        Assert.False(NumberMatcher.Matches(0.3, 0.31));
        Assert.True(NumberMatcher.Matches(0.5, 0.51, 0.01));
        Assert.True(NumberMatcher.Matches(12, "12.0"));
        Assert.False(NumberMatcher.Matches(12, "A1"));
        // Format drops trailing zeros and switches to E notation for small values, as in 1E-05.
        Assert.Equal(["0.3", "1234.5", "-2", "1E-05"],
            new[] { 0.1 + 0.2, 1234.5, -2, 0.00001 }.Select(NumberMatcher.Format));
    }

    /// <summary>
    /// One inch is 914400 EMU and one point is 12700 EMU: 1.25in gives 1143000 and 14pt gives
    /// 177800, and 2.54cm and 25.4mm are both one inch. A bare number or a bare unit is rejected.
    /// </summary>
    [Theory]
    [InlineData("1.25in", 1143000.0)]
    [InlineData("0.5\"", 457200.0)]
    [InlineData("2.54cm", 914400.0)]
    [InlineData("25.4 mm", 914400.0)]
    [InlineData("14pt", 177800.0)]
    [InlineData("12", null)]
    [InlineData("in", null)]
    [InlineData(null, null)]
    public void Units_parse_lengths_into_emu(string? text, double? emu)
    {
        Assert.Equal(emu.HasValue, Units.TryParseLength(text, out double value));
        if (emu.HasValue) Assert.Equal(emu.Value, value, 6);
    }

    [Fact]
    public void Units_convert_stored_values_to_the_units_exams_use()
    {
        // The stored widths 9.140625 and 15.7109375 read as 8.43 and 15 characters.
        Assert.Equal(8.43, Units.ExcelColumnCharacters(9.140625));
        Assert.Equal(15, Units.ExcelColumnCharacters(15.7109375));
        // Line spacing is stored in 240ths of a line, so 360 is 1.5 lines. 70000 thousandths is 70
        // percent, and 1440 twips is one inch.
        Assert.Equal(1.5, Units.LineSpacingToLines(360));
        Assert.Equal(70, Units.ThousandthsToPercent(70000));
        Assert.Equal(1, Units.TwipsToInches(1440));
        Assert.Equal(1, Units.EmuToInches(Units.InchesToEmu(1)));
        Assert.Equal(2.5, Units.EmuToCentimeters(Units.CentimetersToEmu(2.5)), 9);
    }

    /// <summary>
    /// Names match case-insensitively and map to their canonical spelling within the Core or App
    /// set. A "custom:" prefix selects the custom set with the rest as the name, so an empty rest
    /// or an unknown name fails.
    /// </summary>
    [Theory]
    [InlineData("title", PropertySet.Core, "title")]
    [InlineData("LastModifiedBy", PropertySet.Core, "lastModifiedBy")]
    [InlineData("company", PropertySet.App, "company")]
    [InlineData("custom:Dự án", PropertySet.Custom, "Dự án")]
    [InlineData("custom:", null, null)]
    [InlineData("colour", null, null)]
    public void DocumentProperties_resolve_names_to_their_set(string name, PropertySet? set, string? canonical)
    {
        Assert.Equal(set.HasValue, DocumentProperties.TryResolve(name, out PropertyKey key));
        if (set.HasValue) Assert.Equal(new PropertyKey(set.Value, canonical!), key);
    }
}
