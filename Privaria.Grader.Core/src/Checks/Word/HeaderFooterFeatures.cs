/*
 * Builds a sorted, duplicate-free list of string features describing a header or footer part's
 * XML. The features cover data-binding paths, paragraph borders and alignment, caps and theme
 * colours on runs, field codes, preset shapes and whether a table is present. Each feature is a
 * prefixed string such as "align:center", so two parts can be compared as plain string sets
 * regardless of element order.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

internal static class HeaderFooterFeatures
{
    /// <summary>Đặc trưng nội dung/định dạng của một part header/footer.</summary>
    public static IReadOnlyList<string> Read(XElement root)
    {
        // The ordinal SortedSet drops repeated features and fixes their order, so the returned
        // list depends only on which features occur.
        var features = new SortedSet<string>(StringComparer.Ordinal);
        foreach (var binding in root.Descendants(WordNames.W + "sdtPr").Select(sdtPr => sdtPr.Element(WordNames.W + "dataBinding")))
        {
            var xpath = binding == null ? null : WordNames.WAttr(binding, "xpath");
            if (xpath != null)
                features.Add("binding:" + Regex.Replace(xpath, "/[A-Za-z0-9_]+:", "/"));
        }
        foreach (var paragraph in root.Descendants(WordNames.W + "p"))
        {
            var pPr = paragraph.Element(WordNames.W + "pPr");
            var border = pPr?.Element(WordNames.W + "pBdr");
            if (border != null)
                features.Add("border:" + string.Join(",", border.Elements().Select(b => b.Name.LocalName + "=" + WordNames.Val(b))));
            if (WordNames.Val(pPr?.Element(WordNames.W + "jc")) is { } align)
                features.Add("align:" + align);
        }
        foreach (var rPr in root.Descendants(WordNames.W + "rPr"))
        {
            if (WordNames.OnOff(rPr.Element(WordNames.W + "caps")) == true) features.Add("caps");
            if (rPr.Element(WordNames.W + "color") is { } color && WordNames.WAttr(color, "themeColor") is { } theme)
                features.Add("color:" + theme);
        }
        foreach (var instruction in root.Descendants(WordNames.W + "instrText").Select(i => i.Value.Trim())
            .Concat(root.Descendants(WordNames.W + "fldSimple").Select(f => WordNames.WAttr(f, "instr")?.Trim() ?? "")))
            features.Add("field:" + instruction.Split(' ')[0].ToUpperInvariant());
        foreach (var shape in root.Descendants(WordNames.A + "prstGeom"))
            features.Add("shape:" + shape.Attribute("prst")?.Value);
        if (root.Descendants(WordNames.W + "tbl").Any())
            features.Add("table");
        return [.. features];
    }

}
