using System.Globalization;

namespace Privaria.Grader.Core.Matching;

/// <summary>
/// An sRGB colour. Written as upper-case <c>RRGGBB</c>, the form the checks report and compare.
/// </summary>
public readonly record struct Rgb(byte R, byte G, byte B)
{
    /// <summary>
    /// Reads <c>RRGGBB</c> or <c>#RRGGBB</c>, and Excel's ARGB <c>AARRGGBB</c> with the alpha
    /// byte dropped. Null, blank or anything else gives false.
    /// </summary>
    public static bool TryParse(string? text, out Rgb color)
    {
        color = default;
        string hex = (text ?? "").Trim().TrimStart('#');
        if (hex.Length == 8)
            hex = hex[2..];
        if (hex.Length != 6 || !uint.TryParse(hex, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out uint value))
            return false;
        color = new Rgb((byte)(value >> 16), (byte)(value >> 8), (byte)value);
        return true;
    }

    public static Rgb Parse(string text) =>
        TryParse(text, out Rgb color) ? color : throw new FormatException($"'{text}' is not a hex color such as FF0000");

    public override string ToString() => $"{R:X2}{G:X2}{B:X2}";
}
