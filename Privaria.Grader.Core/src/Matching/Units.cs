using System.Globalization;

namespace Privaria.Grader.Core.Matching;

/// <summary>
/// Conversions between the units the documents store and the units exams are written in.
/// EMU (English Metric Units) is the common base: 914400 per inch.
/// </summary>
public static class Units
{
    public const double EmuPerInch = 914400;
    public const double EmuPerCentimeter = 360000;
    public const double EmuPerMillimeter = 36000;
    public const double EmuPerPoint = 12700;
    public const double EmuPerTwip = 635;

    /// <summary>Maximum digit width of the default Excel font (Calibri 11), in pixels.</summary>
    private const double ExcelDigitWidth = 7;

    /// <summary>Padding Excel adds to a stored column width, in pixels.</summary>
    private const double ExcelColumnPadding = 5;

    private static readonly (string Suffix, LengthUnit Unit)[] Suffixes =
    [
        ("in", LengthUnit.Inch), ("\"", LengthUnit.Inch), ("cm", LengthUnit.Centimeter),
        ("mm", LengthUnit.Millimeter), ("pt", LengthUnit.Point),
    ];

    /// <summary>
    /// Reads a length such as <c>1.25in</c>, <c>0.5"</c>, <c>2.54cm</c>, <c>25mm</c> or <c>14pt</c>
    /// into EMU. A unit is required; the number uses the invariant culture.
    /// </summary>
    public static bool TryParseLength(string? text, out double emu)
    {
        emu = 0;
        string value = (text ?? "").Trim();
        foreach ((string suffix, LengthUnit unit) in Suffixes)
        {
            if (!value.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                continue;
            if (!double.TryParse(value[..^suffix.Length].TrimEnd(), NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                || !double.IsFinite(number))
                return false;
            emu = number * EmuPer(unit);
            return true;
        }
        return false;
    }

    public static double EmuPer(LengthUnit unit) => unit switch
    {
        LengthUnit.Emu => 1,
        LengthUnit.Twip => EmuPerTwip,
        LengthUnit.Point => EmuPerPoint,
        LengthUnit.Inch => EmuPerInch,
        LengthUnit.Centimeter => EmuPerCentimeter,
        LengthUnit.Millimeter => EmuPerMillimeter,
        _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
    };

    public static double EmuToInches(double emu) => emu / EmuPerInch;

    public static double InchesToEmu(double inches) => inches * EmuPerInch;

    public static double CentimetersToEmu(double centimeters) => centimeters * EmuPerCentimeter;

    public static double EmuToCentimeters(double emu) => emu / EmuPerCentimeter;

    /// <summary>Twentieths of a point: 1440 to the inch.</summary>
    public static double TwipsToInches(double twips) => twips / 1440;

    /// <summary>DrawingML percentages are thousandths of a percent: 70000 is 70%.</summary>
    public static double ThousandthsToPercent(double thousandths) => thousandths / 1000;

    /// <summary>Word's auto line spacing is in 240ths of a line: 360 is 1.5 lines.</summary>
    public static double LineSpacingToLines(double value) => value / 240;

    /// <summary>
    /// A stored <c>&lt;col width&gt;</c> as the character count Excel's dialog shows: the pixel
    /// padding is taken off and the result rounded to hundredths, so 9.140625 gives 8.43.
    /// </summary>
    public static double ExcelColumnCharacters(double storedWidth)
    {
        double pixels = Math.Truncate(storedWidth * ExcelDigitWidth + 0.5);
        return Math.Max(0, Math.Truncate((pixels - ExcelColumnPadding) / ExcelDigitWidth * 100 + 0.5) / 100);
    }
}
