using System.Xml.Linq;

namespace Privaria.Grader.Core.Matching;

/// <summary>
/// The colour scheme of a document theme (<c>a:clrScheme</c>), looked up by the names DrawingML,
/// WordprocessingML and SpreadsheetML use for its twelve slots.
/// </summary>
public sealed class ThemeColors
{
    private static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";

    /// <summary>The twelve slots of a colour scheme, in schema order.</summary>
    private static readonly string[] Slots =
        ["dk1", "lt1", "dk2", "lt2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink"];

    /// <summary>
    /// Other names for the slots: the default colour map (tx1 on dk1, bg1 on lt1, …) and Word's
    /// <c>w:themeColor</c> values.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.OrdinalIgnoreCase)
    {
        ["tx1"] = "dk1", ["bg1"] = "lt1", ["tx2"] = "dk2", ["bg2"] = "lt2",
        ["dark1"] = "dk1", ["light1"] = "lt1", ["dark2"] = "dk2", ["light2"] = "lt2",
        ["text1"] = "dk1", ["background1"] = "lt1", ["text2"] = "dk2", ["background2"] = "lt2",
        ["hyperlink"] = "hlink", ["followedHyperlink"] = "folHlink",
    };

    /// <summary>SpreadsheetML theme indexes 0..11: the light/dark pairs come swapped.</summary>
    private static readonly string[] SpreadsheetOrder =
        ["lt1", "dk1", "lt2", "dk2", "accent1", "accent2", "accent3", "accent4", "accent5", "accent6", "hlink", "folHlink"];

    private readonly Dictionary<string, Rgb> colors;

    private ThemeColors(Dictionary<string, Rgb> colors) => this.colors = colors;

    /// <summary>A theme with no colours, for documents without a theme part.</summary>
    public static ThemeColors Empty { get; } = new(new Dictionary<string, Rgb>(StringComparer.OrdinalIgnoreCase));

    /// <summary>
    /// Reads <c>a:theme/a:themeElements/a:clrScheme</c>; each slot is an <c>a:srgbClr/@val</c> or an
    /// <c>a:sysClr/@lastClr</c>. A slot that holds neither is left out.
    /// </summary>
    public static ThemeColors Parse(XDocument themePart)
    {
        var colors = new Dictionary<string, Rgb>(StringComparer.OrdinalIgnoreCase);
        XElement? scheme = themePart.Root?.Element(A + "themeElements")?.Element(A + "clrScheme");
        foreach (string slot in Slots)
        {
            XElement? value = scheme?.Element(A + slot)?.Elements().FirstOrDefault();
            string? hex = value?.Name.LocalName switch
            {
                "srgbClr" => value.Attribute("val")?.Value,
                "sysClr" => value.Attribute("lastClr")?.Value,
                _ => null
            };
            if (Rgb.TryParse(hex, out Rgb color))
                colors[slot] = color;
        }
        return new ThemeColors(colors);
    }

    /// <summary>The colour of a slot by any of its names; null for an unknown name or empty slot.</summary>
    public Rgb? Find(string name) =>
        colors.TryGetValue(Aliases.GetValueOrDefault(name, name), out Rgb color) ? color : null;

    /// <summary>The colour of a SpreadsheetML <c>theme</c> index; null outside 0..11.</summary>
    public Rgb? FindSpreadsheetIndex(int index) =>
        index >= 0 && index < SpreadsheetOrder.Length ? Find(SpreadsheetOrder[index]) : null;
}
