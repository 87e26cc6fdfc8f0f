using System.Xml.Linq;

namespace Privaria.Grader.Core.Matching;

public static class ColorMatcher
{
    public const int DefaultTolerance = 3;

    public static bool Matches(Rgb expected, Rgb actual, int tolerance = DefaultTolerance)
    {
        // Each channel is checked on its own, so with tolerance 3 both (10,10,10) and (13,7,13)
        // match (10,10,10).
        return Math.Abs(expected.R - actual.R) <= tolerance
            && Math.Abs(expected.G - actual.G) <= tolerance
            && Math.Abs(expected.B - actual.B) <= tolerance;
    }

    /// <summary>
    /// DrawingML luminance modification: lumMod and lumOff applied by scaling and shifting HSL
    /// lightness. lumMod/lumOff are fractions, so a tint of 0.2 is lumMod 0.8 plus lumOff 0.2.
    /// </summary>
    public static Rgb ApplyLuminance(Rgb color, double lumMod, double lumOff)
    {
        (double hue, double saturation, double lightness) = ToHsl(color);
        // Lightness is clamped to 0..1, so lumOff 0.5 on white stays white, not an overflow.
        return FromHsl(hue, saturation, Math.Clamp(lightness * lumMod + lumOff, 0, 1));
    }

    /// <summary>
    /// A DrawingML tint (0..1) as its luminance pair: the channel moves towards white, which is
    /// lumMod (1 - tint) plus lumOff tint. A negative tint is a shade, the same pair pivoting on black.
    /// </summary>
    public static Rgb ApplyTint(Rgb color, double tint) =>
        tint < 0 ? ApplyLuminance(color, 1 + tint, 0) : ApplyLuminance(color, 1 - tint, tint);

    /// <summary>
    /// Word's theme shade and tint bytes as luminance modifications: a shade scales the lightness by
    /// shade/255 (0 is black, 255 the plain colour); a tint scales it by tint/255 and adds the rest
    /// (0 is white, 255 the plain colour).
    /// </summary>
    public static Rgb ApplyWordThemeShade(Rgb color, byte shade) => ApplyLuminance(color, shade / 255d, 0);

    /// <summary>
    /// With tint 255 this is lumMod 1 and lumOff 0, the plain colour; with tint 0 it is lumOff 1,
    /// white.
    /// </summary>
    public static Rgb ApplyWordThemeTint(Rgb color, byte tint) =>
        ApplyLuminance(color, tint / 255d, 1 - tint / 255d);

    /// <summary>
    /// Applies the OOXML palette colour transforms of a DrawingML colour element (srgbClr or
    /// schemeClr with lumMod, lumOff, shade, tint in thousandths of a percent). Shade and tint are
    /// linear-light multiplications towards black and white.
    /// </summary>
    public static Rgb? ResolveDrawingColor(XElement colorElement, ThemeColors theme)
    {
        Rgb? baseColor = colorElement.Name.LocalName switch
        {
            "srgbClr" => Rgb.TryParse(colorElement.Attribute("val")?.Value, out Rgb direct) ? direct : null,
            "sysClr" => Rgb.TryParse(colorElement.Attribute("lastClr")?.Value, out Rgb system) ? system : null,
            "schemeClr" => theme.Find(colorElement.Attribute("val")?.Value ?? ""),
            _ => null
        };
        if (baseColor is not Rgb color)
            return null;

        double lumMod = 1, lumOff = 0;
        foreach (XElement transform in colorElement.Elements())
        {
            // A transform whose val is missing or not a number is skipped, not treated as zero.
            if (!NumberMatcher.TryParse(transform.Attribute("val")?.Value, out double raw))
                continue;
            // Values come in thousandths of a percent, so 75000 becomes 0.75.
            double fraction = raw / 100000;
            switch (transform.Name.LocalName)
            {
                case "lumMod": lumMod = fraction; break;
                case "lumOff": lumOff = fraction; break;
                // Shade and tint are applied at once in element order, but lumMod and lumOff are
                // only collected here; a repeat overrides the earlier value, and both are applied
                // after all other transforms.
                case "shade": color = Linear(color, channel => channel * fraction); break;
                case "tint": color = Linear(color, channel => 1 - (1 - channel) * fraction); break;
            }
        }
        // Skipping the HSL round trip when no luminance change is present avoids rounding drift on
        // the colour.
        return lumMod == 1 && lumOff == 0 ? color : ApplyLuminance(color, lumMod, lumOff);
    }

    private static (double Hue, double Saturation, double Lightness) ToHsl(Rgb color)
    {
        double red = color.R / 255d, green = color.G / 255d, blue = color.B / 255d;
        double max = Math.Max(red, Math.Max(green, blue));
        double min = Math.Min(red, Math.Min(green, blue));
        double lightness = (max + min) / 2;
        // Greys have no hue; returning saturation 0 also avoids dividing by a zero delta.
        if (max == min)
            return (0, 0, lightness);
        double delta = max - min;
        double saturation = lightness > 0.5 ? delta / (2 - max - min) : delta / (max + min);
        // Adding 6 when green < blue keeps the red-sector hue positive before it is scaled to
        // 0..1.
        double hue = max == red
            ? (green - blue) / delta + (green < blue ? 6 : 0)
            : max == green
                ? (blue - red) / delta + 2
                : (red - green) / delta + 4;
        return (hue / 6, saturation, lightness);
    }

    private static Rgb FromHsl(double h, double s, double l)
    {
        static double Hue(double p, double q, double t)
        {
            // Hue is wrapped by one turn only, which is enough because callers shift h by at most
            // a third.
            t = t < 0 ? t + 1 : t > 1 ? t - 1 : t;
            return t < 1d / 6 ? p + (q - p) * 6 * t
                : t < 0.5 ? q
                : t < 2d / 3 ? p + (q - p) * (2d / 3 - t) * 6
                : p;
        }
        if (s == 0)
            return new Rgb(ToByte(l), ToByte(l), ToByte(l));
        double q = l < 0.5 ? l * (1 + s) : l + s - l * s;
        double p = 2 * l - q;
        return new Rgb(ToByte(Hue(p, q, h + 1d / 3)), ToByte(Hue(p, q, h)), ToByte(Hue(p, q, h - 1d / 3)));
    }

    private static Rgb Linear(Rgb color, Func<double, double> change)
    {
        byte Apply(byte channel)
        {
            double lightness = channel / 255d;
            // sRGB decoding to linear light; 0.04045 and 12.92 are the standard sRGB curve
            // constants.
            double decoded = lightness <= 0.04045 ? lightness / 12.92 : Math.Pow((lightness + 0.055) / 1.055, 2.4);
            // Clamped before re-encoding so Math.Pow never sees a negative base.
            double changed = Math.Clamp(change(decoded), 0, 1);
            return ToByte(changed <= 0.0031308 ? changed * 12.92 : 1.055 * Math.Pow(changed, 1d / 2.4) - 0.055);
        }
        return new Rgb(Apply(color.R), Apply(color.G), Apply(color.B));
    }

    /// <summary>
    /// Rounding away from zero makes a channel of exactly x.5 go up, e.g. 127.5 becomes 128.
    /// </summary>
    private static byte ToByte(double value) => (byte)Math.Round(Math.Clamp(value, 0, 1) * 255, MidpointRounding.AwayFromZero);
}
