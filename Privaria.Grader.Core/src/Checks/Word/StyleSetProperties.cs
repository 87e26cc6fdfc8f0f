using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Đọc "tập kiểu" theo ngữ nghĩa Word: thuộc tính paragraph/run đã giải
/// <em>basedOn</em> và mặc định tài liệu (<c>w:docDefaults</c>), kèm khung viền đoạn
/// (<c>w:pBdr</c>), cho các kiểu Normal/Title/Heading 1/Heading 2.</summary>
internal static class StyleSetProperties
{
    private static readonly string[] Styles = ["Normal", "Title", "heading 1", "heading 2"];

    /// <summary>(thuộc tính, các khóa val/attr) cho đoạn: dòng cách, căn lề, thụt lề, nền, khung viền.</summary>
    private static readonly (string Element, string[] Keys)[] ParagraphKeys =
    [
        ("spacing", ["before", "after", "line", "lineRule"]),
        ("jc", ["val"]), ("contextualSpacing", ["val"]), ("ind", ["left", "hanging"]),
        ("shd", ["fill", "themeFill"]), ("pBdr", []),
    ];

    /// <summary>(thuộc tính, các khóa) cho phần ký tự: font, cỡ, đậm/nghiêng, chữ HOA/HOA nhỏ,
    /// màu theme, dãn chữ, kerning.</summary>
    private static readonly (string Element, string[] Keys)[] RunKeys =
    [
        ("rFonts", ["asciiTheme", "ascii"]), ("sz", ["val"]), ("b", ["val"]), ("i", ["val"]),
        ("caps", ["val"]), ("smallCaps", ["val"]), ("color", ["themeColor", "themeShade", "themeTint"]),
        ("spacing", ["val"]), ("kern", ["val"]),
    ];

    public static SortedDictionary<string, string> Read(WordStyles styles)
    {
        var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
        // Document defaults alone form the baseline entry "defaults".
        var paras = new PropertyChain([.. new[] { styles.DefaultParagraphProperties }.OfType<XElement>()]);
        var runs = new PropertyChain([.. new[] { styles.DefaultRunProperties }.OfType<XElement>()]);
        Add(values, "defaults", paras, runs);
        foreach (var name in Styles)
        {
            var chain = styles.Chain(styles.ByName(name, "paragraph"));
            // Chain order puts the style first and its basedOn ancestors after, with docDefaults
            // last, so the nearest definition wins.
            var pc = new PropertyChain([.. chain.Select(s => s.ParagraphProperties).OfType<XElement>(), .. new[] { styles.DefaultParagraphProperties }.OfType<XElement>()]);
            var rc = new PropertyChain([.. chain.Select(s => s.RunProperties).OfType<XElement>(), .. new[] { styles.DefaultRunProperties }.OfType<XElement>()]);
            Add(values, name, pc, rc);
        }
        return values;
    }

    private static void Add(SortedDictionary<string, string> values, string style, PropertyChain paragraph, PropertyChain run)
    {
        foreach (var (element, keys) in ParagraphKeys)
        {
            // pBdr is stored as one string of per-side name:val:sz:colour, empty when no border is
            // defined anywhere in the chain.
            if (element == "pBdr")
            {
                // pBdr không dạng attribute — ghi lại "chữ ký" của từng cạnh
                values[$"{style}/pBdr"] = paragraph.Element(WordNames.W + "pBdr") is { } b
                    ? string.Join(" ", b.Elements().Select(e => $"{e.Name.LocalName}:{WordNames.Val(e)}:{WordNames.WAttr(e, "sz")}:{WordNames.WAttr(e, "themeColor") ?? WordNames.WAttr(e, "color")}"))
                    : "";
                continue;
            }
            foreach (var key in keys)
                values[$"{style}/p.{element}.{key}"] = paragraph.Attribute(WordNames.W + element, WordNames.W + key) ?? "";
        }
        foreach (var (element, keys) in RunKeys)
            foreach (var key in keys)
            {
                // Toggle properties are normalised to "on" or empty, so an element present without
                // val counts as on and an explicit off equals absent.
                var text = key is "val" && element is "b" or "i" or "caps" or "smallCaps"
                    ? WordNames.OnOff(run.Element(WordNames.W + element)) == true ? "on" : ""   // có mặt mà thiếu val = BẬT
                    : run.Attribute(WordNames.W + element, WordNames.W + key) ?? "";
                // khi có asciiTheme, font theo chủ đề thắng ascii — đưa ascii về rỗng.
                if (element == "rFonts" && key == "ascii" && run.Attribute(WordNames.W + element, WordNames.W + "asciiTheme") != null) text = "";
                values[$"{style}/r.{element}.{key}"] = text;
            }
    }

    /// <summary>Chỉ giữ các giá trị của <paramref name="set"/> khác với ít nhất một mẫu trong
    /// <paramref name="all"/>.</summary>
    public static IReadOnlyDictionary<string, string> Distinguishing(
        IReadOnlyDictionary<string, string> set, IEnumerable<IReadOnlyDictionary<string, string>> all)
    {
        var samples = all.ToList();
        // A value is kept if any sample differs, with missing keys treated as empty; if every
        // sample matches, or there are none, the result is empty.
        return set.Where(p => samples.Any(s => s.GetValueOrDefault(p.Key, "") != p.Value)).ToDictionary(p => p.Key, p => p.Value);
    }
}
