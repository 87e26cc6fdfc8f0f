using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// The workbook's styles part: cell formats (cellXfs), named cell styles, the font, fill, border and
/// differential-format lists, and the number format codes. A workbook without a styles part reads as
/// Excel's defaults.
/// </summary>
public sealed class ExcelStyles
{
    private static readonly CellFormat DefaultFormat = new(0, 0, 0, 0, null, null);

    // The built-in number formats that a workbook uses by id without writing them out.
    private static readonly Dictionary<int, string> BuiltinFormats = new()
    {
        [0] = "General", [1] = "0", [2] = "0.00", [3] = "#,##0", [4] = "#,##0.00",
        [5] = "$#,##0_);($#,##0)", [6] = "$#,##0_);[Red]($#,##0)",
        [7] = "$#,##0.00_);($#,##0.00)", [8] = "$#,##0.00_);[Red]($#,##0.00)",
        [9] = "0%", [10] = "0.00%", [11] = "0.00E+00", [12] = "# ?/?", [13] = "# ??/??",
        [14] = "mm-dd-yy", [15] = "d-mmm-yy", [16] = "d-mmm", [17] = "mmm-yy",
        [18] = "h:mm AM/PM", [19] = "h:mm:ss AM/PM", [20] = "h:mm", [21] = "h:mm:ss", [22] = "m/d/yy h:mm",
        [37] = "#,##0 ;(#,##0)", [38] = "#,##0 ;[Red](#,##0)",
        [39] = "#,##0.00;(#,##0.00)", [40] = "#,##0.00;[Red](#,##0.00)",
        [45] = "mm:ss", [46] = "[h]:mm:ss", [47] = "mmss.0", [48] = "##0.0E+0", [49] = "@",
    };

    // The English names of the built-in cell styles and their builtinId.
    private static readonly Dictionary<string, int> BuiltinStyles = BuildBuiltinStyles();

    private readonly IReadOnlyList<XElement> cellXfs;
    private readonly IReadOnlyList<XElement> cellStyles;
    private readonly Dictionary<int, string> customFormats;

    public ExcelStyles(XElement? stylesRoot)
    {
        IReadOnlyList<XElement> List(string collection, string item) =>
            stylesRoot?.Element(Xl.Main + collection)?.Elements(Xl.Main + item).ToList() ?? [];

        cellXfs = List("cellXfs", "xf");
        cellStyles = List("cellStyles", "cellStyle");
        Dxfs = List("dxfs", "dxf");
        Fonts = List("fonts", "font");
        Fills = List("fills", "fill");
        Borders = List("borders", "border");
        customFormats = new Dictionary<int, string>();
        foreach (var format in List("numFmts", "numFmt"))
            customFormats.TryAdd(Xl.Int(format.Attribute("numFmtId")?.Value, -1), format.Attribute("formatCode")?.Value ?? "");
    }

    public IReadOnlyList<XElement> Dxfs { get; }
    public IReadOnlyList<XElement> Fonts { get; }
    public IReadOnlyList<XElement> Fills { get; }
    public IReadOnlyList<XElement> Borders { get; }

    /// <summary>The cell format at a cell's style index; an index past the list reads as the default format.</summary>
    public CellFormat CellFormat(int xfIndex)
    {
        if (xfIndex < 0 || xfIndex >= cellXfs.Count) return DefaultFormat;
        var xf = cellXfs[xfIndex];
        return new CellFormat(
            Xl.Int(xf.Attribute("numFmtId")?.Value),
            Xl.Int(xf.Attribute("fontId")?.Value),
            Xl.Int(xf.Attribute("fillId")?.Value),
            Xl.Int(xf.Attribute("borderId")?.Value),
            xf.Attribute("xfId") is { } xfId ? Xl.Int(xfId.Value) : null,
            xf.Element(Xl.Main + "alignment"));
    }

    /// <summary>The named cell style a cell format is based on, or null when it names none.</summary>
    public NamedCellStyle? NamedStyleOf(CellFormat format)
    {
        if (format.XfId is not { } xfId) return null;
        var style = cellStyles.FirstOrDefault(s => Xl.Int(s.Attribute("xfId")?.Value, -1) == xfId);
        return style is null
            ? null
            : new NamedCellStyle(style.Attribute("name")?.Value ?? "", xfId,
                style.Attribute("builtinId") is { } id ? Xl.Int(id.Value) : null);
    }

    /// <summary>The format code of a number format id: the workbook's own first, then the built-in table.</summary>
    public string NumberFormatCode(int numFmtId) =>
        customFormats.TryGetValue(numFmtId, out var code) ? code
        : BuiltinFormats.TryGetValue(numFmtId, out var builtin) ? builtin
        : "General";

    /// <summary>The builtinId of an English built-in style name (Normal 0, Good 26, Heading 1 16, …); null for a custom name.</summary>
    public static int? BuiltinStyleId(string name) =>
        BuiltinStyles.TryGetValue(string.Join(' ', name.Split(' ', StringSplitOptions.RemoveEmptyEntries)), out var id) ? id : null;

    /// <summary>
    /// The decimals the first section of a format code shows: the digit placeholders after its
    /// decimal point, with quoted text, escaped characters and bracketed parts skipped. A code
    /// without any digit placeholder ("General", "@", a date) gives -1, which no request matches.
    /// </summary>
    public static int DecimalPlaces(string formatCode)
    {
        var decimals = 0;
        var placeholders = false;
        var afterPoint = false;
        for (var i = 0; i < formatCode.Length; i++)
        {
            var ch = formatCode[i];
            switch (ch)
            {
                case ';':
                    i = formatCode.Length;
                    break;
                case '"':
                    i = formatCode.IndexOf('"', i + 1) is var close and >= 0 ? close : formatCode.Length;
                    break;
                case '[':
                    i = formatCode.IndexOf(']', i + 1) is var end and >= 0 ? end : formatCode.Length;
                    break;
                case '\\' or '_' or '*':
                    i++;
                    break;
                case '.':
                    afterPoint = true;
                    break;
                case '0' or '#' or '?':
                    placeholders = true;
                    if (afterPoint) decimals++;
                    break;
                default:
                    // The decimals end at the first other character (an exponent, a percent sign).
                    if (afterPoint && decimals > 0) return decimals;
                    break;
            }
        }
        return placeholders ? decimals : -1;
    }

    private static Dictionary<string, int> BuildBuiltinStyles()
    {
        var styles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            ["Normal"] = 0, ["Comma"] = 3, ["Currency"] = 4, ["Percent"] = 5, ["Comma [0]"] = 6,
            ["Currency [0]"] = 7, ["Hyperlink"] = 8, ["Followed Hyperlink"] = 9, ["Note"] = 10,
            ["Warning Text"] = 11, ["Title"] = 15, ["Heading 1"] = 16, ["Heading 2"] = 17,
            ["Heading 3"] = 18, ["Heading 4"] = 19, ["Input"] = 20, ["Output"] = 21, ["Calculation"] = 22,
            ["Check Cell"] = 23, ["Linked Cell"] = 24, ["Total"] = 25, ["Good"] = 26, ["Bad"] = 27,
            ["Neutral"] = 28, ["Explanatory Text"] = 53,
        };
        // Accent1..6 each come with their 20%, 40% and 60% tints, four ids apart.
        for (var accent = 1; accent <= 6; accent++)
        {
            var id = 29 + (accent - 1) * 4;
            styles[$"Accent{accent}"] = id;
            styles[$"20% - Accent{accent}"] = id + 1;
            styles[$"40% - Accent{accent}"] = id + 2;
            styles[$"60% - Accent{accent}"] = id + 3;
        }
        return styles;
    }
}
