using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// The target range copied the formatting of the source cell. Each listed aspect is compared as a
/// canonical whole-element signature, block by block, so a new style index with identical contents counts
/// and a single attribute differing inside an identical-looking element is still caught.
/// </summary>
[Check(ExamApp.Excel, "format_matches_cell")]
public sealed class FormatMatchesCellCheck : ExcelCheck<FormatMatchesCellParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, FormatMatchesCellParameters parameters)
    {
        var target = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var source = ExcelLocate.Worksheet(workbook, parameters.SourceSheet ?? parameters.Sheet);
        var targetRange = parameters.ParsedRange;
        var sourceRange = RangeRef.Parse(parameters.SourceRange);

        // Walk the two ranges in lockstep so a multi-cell source pastes in the same relative shape.
        var mismatched = new List<(CellRef Cell, FormatAspect Aspect)>();
        foreach (var cell in targetRange.Cells())
        {
            // For each target cell, this is the offset from the target start to the source start.
            // Example: target C5:D6 and source A1 give an offset of (-4, -2), so D6 reads from B2.
            var from = cell.Offset(
                sourceRange.Start.Row - targetRange.Start.Row,
                sourceRange.Start.Column - targetRange.Start.Column);

            // Only the first differing aspect in the listed order is recorded per cell. The -1
            // sentinel marks "no difference" and is not a defined aspect.
            var aspect = parameters.Aspects.FirstOrDefault(
                a => Signature(workbook, target, cell, a) != Signature(workbook, source, from, a),
                (FormatAspect)(-1));
            // A cell outside the source's shape still compares against whatever formatting its
            // offset position has, including the default style.
            if ((int)aspect >= 0) mismatched.Add((cell, aspect));
        }

        return CheckResult.From(
            mismatched.Count == 0,
            $"Định dạng {parameters.Range} giống {parameters.SourceRange} trên '{source.Name}'.",
            $"Định dạng ô {ExcelLocate.Cells(mismatched.Select(w => w.Cell).ToList())} chưa giống ô nguồn ({AspectName(mismatched.FirstOrDefault().Aspect)}).",
            expected: "giống ô nguồn",
            actual: mismatched.Count == 0 ? "giống ô nguồn" : "khác " + AspectName(mismatched[0].Aspect));
    }

    /// <summary>
    /// Any value other than the five named aspects is treated as Merge, matching the default branch
    /// in Signature.
    /// </summary>
    private static string AspectName(FormatAspect aspect) => aspect switch
    {
        FormatAspect.Font => "phông chữ",
        FormatAspect.Fill => "màu nền",
        FormatAspect.Border => "đường viền",
        FormatAspect.NumberFormat => "định dạng số",
        FormatAspect.Alignment => "căn lề",
        _ => "gộp ô",
    };

    /// <summary>Canonical form of one aspect's first-order style element for one cell.</summary>
    internal static string Signature(ExcelWorkbook workbook, ExcelWorksheet sheet, CellRef cell, FormatAspect aspect)
    {
        var styles = workbook.Styles;
        var style = styles.CellFormat(sheet.Cell(cell)?.StyleIndex ?? 0);

        switch (aspect)
        {
            case FormatAspect.Font:
                return Canonical(workbook, Element(styles.Fonts, style.FontId));
            case FormatAspect.Fill:
                return Canonical(workbook, Element(styles.Fills, style.FillId));
            case FormatAspect.Border:
                return Canonical(workbook, Element(styles.Borders, style.BorderId));
            case FormatAspect.NumberFormat:
                // The number format is compared by its resolved code, not its id, so two ids with
                // the same code match.
                return styles.NumberFormatCode(style.NumFmtId);
            case FormatAspect.Alignment:
                return Canonical(workbook, style.Alignment);
            default: // Merge: merged-cell anchoring, so it is read from the worksheet rather than from styles.xml.
                var region = sheet.MergedCells.FirstOrDefault(m => m.Contains(cell));
                // A cell that is not merged yields an empty signature. A merged cell yields its
                // region's size plus its position inside it, for example "2x3@1,0".
                return region.Count > 1
                    ? $"{region.Rows}x{region.Columns}@{cell.Row - region.Start.Row},{cell.Column - region.Start.Column}"
                    : "";
        }
    }

    /// <summary>
    /// An out-of-range style id gives null, which compares as an empty signature rather than
    /// throwing.
    /// </summary>
    private static XElement? Element(IReadOnlyList<XElement> list, int index) =>
        index >= 0 && index < list.Count ? list[index] : null;

    /// <summary>
    /// Colours are serialised by their resolved value rather than by raw attributes, so an RGB colour and a
    /// theme colour that resolve to the same value compare equal.
    /// </summary>
    private static string Canonical(ExcelWorkbook workbook, XElement? element)
    {
        if (element == null) return "";

        if (element.Name.LocalName is "color" or "fgColor" or "bgColor")
            return element.Name.LocalName + "=" + ResolveColor(workbook, element);

        // Attributes and children are sorted ordinally, so attribute and element order in the XML
        // never affects equality.
        var attributes = element.Attributes()
            .Where(a => !a.IsNamespaceDeclaration)
            .Select(a => a.Name.LocalName + "=" + a.Value)
            .Order(StringComparer.Ordinal);

        // Font identity elements (family, scheme, charset) are omitted on purpose: they describe the font's
        // face rather than its formatting, and are often serialised inconsistently for the same choice.
        var children = element.Elements()
            .Where(e => e.Name.LocalName is not ("family" or "scheme" or "charset"))
            .Select(e => Canonical(workbook, e))
            .Order(StringComparer.Ordinal);

        // The signature nests recursively. For example, a font gives
        // "font[](b[],color=…,sz[val=11])".
        return element.Name.LocalName + "[" + string.Join(",", attributes) + "](" + string.Join(";", children) + ")";
    }

    private static string ResolveColor(ExcelWorkbook workbook, XElement color)
    {
        // RGB wins over theme when both are present and the RGB value parses; a tint applies to
        // it as to a theme colour.
        if (color.Attribute("rgb")?.Value is { } rgb && Rgb.TryParse(rgb, out var parsed))
            return (Xl.Double(color.Attribute("tint")?.Value) is { } tint ? ColorMatcher.ApplyTint(parsed, tint) : parsed).ToString();

        if (color.Attribute("theme")?.Value is { } theme
            && workbook.ThemeColors.FindSpreadsheetIndex(Xl.Int(theme, 0)) is { } colour)
        {
            // A missing tint counts as 0, the untinted theme colour.
            return ColorMatcher.ApplyTint(colour, Xl.Double(color.Attribute("tint")?.Value) ?? 0).ToString();
        }

        // Indexed and automatic colours compare verbatim — all attributes, so neither `indexed` nor `auto`
        // is dropped.
        return string.Join(",", color.Attributes().Select(a => a.Name.LocalName + "=" + a.Value).Order(StringComparer.Ordinal));
    }
}
