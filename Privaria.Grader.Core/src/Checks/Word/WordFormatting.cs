/*
 * Flattens paragraph and run properties into ordinal-sorted dictionaries keyed
 * "element.attribute", such as "jc.val" or "sz.val". Two captures can then be compared with
 * Difference or printed with Describe. Read walks a key list over a PropertyChain, and Canonical
 * normalises each raw value. Paragraph adds the style and borders, Run adds the character style,
 * and Direct looks only at the run's own rPr.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

// The single property layer. It reads the effective property chain, so a directly applied
// property and one inherited from a style compare alike.
//
// One convention for every property: toggles are canonicalised to "on"/"off", and zero indents
// and spacings read as absent.
static class WordFormatting
{
    /// <summary>
    /// Each pair becomes one key. Only the toggle elements listed in IsToggle get on/off treatment.
    /// </summary>
    static readonly (string Element, string Attribute)[] ParagraphKeys =
    [
        ("jc", "val"), ("ind", "left"), ("ind", "start"), ("ind", "right"), ("ind", "end"),
        ("ind", "firstLine"), ("ind", "hanging"), ("spacing", "before"), ("spacing", "after"),
        ("spacing", "line"), ("spacing", "lineRule"), ("spacing", "beforeAutospacing"),
        ("spacing", "afterAutospacing"), ("contextualSpacing", "val"), ("shd", "fill"),
        ("keepNext", "val"), ("keepLines", "val"), ("outlineLvl", "val"),
    ];

    /// <summary>
    /// Here `spacing.val` is character spacing. Because its element is "spacing", a zero still
    /// reads as absent.
    /// </summary>
    static readonly (string Element, string Attribute)[] RunKeys =
    [
        ("rFonts", "ascii"), ("rFonts", "hAnsi"), ("sz", "val"), ("b", "val"), ("i", "val"),
        ("u", "val"), ("strike", "val"), ("caps", "val"), ("smallCaps", "val"), ("color", "val"),
        ("color", "themeColor"), ("highlight", "val"), ("shd", "fill"), ("vertAlign", "val"),
        ("spacing", "val"),
    ];

    public static SortedDictionary<string, string> Paragraph(WordParagraph paragraph)
    {
        var values = Read(paragraph.Properties, ParagraphKeys);
        // A paragraph with no resolved style reports "Normal".
        values["style"] = paragraph.Style?.Name ?? "Normal";
        var borders = paragraph.Properties.Element(WordNames.W + "pBdr");
        // Each border side is serialised as name:val:sz:color and the sides are joined by spaces.
        // A missing pBdr gives "".
        values["borders"] = borders is null
            ? ""
            : string.Join(" ", borders.Elements()
                .Select(b => $"{b.Name.LocalName}:{WordNames.Val(b)}:{WordNames.WAttr(b, "sz")}:{WordNames.WAttr(b, "color")}"));
        return values;
    }

    /// <summary>A run's effective properties; character style included even when absent from the list.</summary>
    public static SortedDictionary<string, string> Run(WordParagraph paragraph, XElement run)
    {
        var values = Read(paragraph.RunProperties(run), RunKeys);
        values["characterStyle"] = paragraph.CharacterStyle(run)?.Name ?? "";
        return values;
    }

    /// <summary>
    /// Only what the run states itself.
    /// </summary>
    public static SortedDictionary<string, string> Direct(XElement? runProperties)
    {
        // Wraps the single rPr in a one-element chain so style values are not inherited. The
        // character style here is the raw `w:rStyle` value, whereas Run reports the resolved
        // style's Name.
        var values = Read(new PropertyChain(runProperties is null ? [] : [runProperties]), RunKeys);
        values["characterStyle"] = (runProperties is null ? null : WordNames.Val(runProperties.Element(WordNames.W + "rStyle"))) ?? "";
        return values;
    }

    public static string? Difference(IReadOnlyDictionary<string, string> expected,
        IReadOnlyDictionary<string, string> actual)
    {
        // A key missing on one side counts as "". Each line reads "key actual ≠ expected", for
        // example "b.val off ≠ on". At most four differences are listed, and the result is null
        // when nothing differs.
        var diffs = expected.Keys.Union(actual.Keys)
            .Where(k => expected.GetValueOrDefault(k, "") != actual.GetValueOrDefault(k, ""))
            .Select(k => $"{k} {Show(actual.GetValueOrDefault(k, ""))} ≠ {Show(expected.GetValueOrDefault(k, ""))}")
            .ToList();
        return diffs.Count == 0 ? null : string.Join(", ", diffs.Take(4));
    }

    /// <summary>
    /// Drops empty values only. Toggles never read empty, so they always appear as on or off.
    /// </summary>
    public static string Describe(IReadOnlyDictionary<string, string> values)
        => string.Join("; ", values.Where(v => v.Value.Length > 0).Select(v => v.Key + "=" + v.Value));

    static SortedDictionary<string, string> Read(PropertyChain chain, (string, string)[] keys)
    {
        var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
        foreach (var (element, attribute) in keys)
        {
            var name = WordNames.W + element;
            var node = chain.Element(name);
            string? raw;
            // A present toggle is "on" only when OnOff returns true; any other result gives "off".
            // An absent toggle gives null here, which Canonical then turns into "off".
            if (attribute == "val" && IsToggle(element))
                raw = node is null ? null : (WordNames.OnOff(node) == true ? "on" : "off");
            else
                raw = chain.Attribute(name, WordNames.W + attribute);
            values[element + "." + attribute] = Canonical(element, raw);
        }
        return values;
    }

    static string Canonical(string element, string? value)
    {
        // Numeric ind and spacing values are reformatted, and zero reads as absent. Non-numeric
        // ones such as lineRule "auto" pass through unchanged.
        if (value is null) return IsToggle(element) ? "off" : "";
        if (NumberMatcher.TryParse(value, out var number) && element is "ind" or "spacing")
            return number == 0 ? "" : NumberMatcher.Format(number);
        return value;
    }

    static bool IsToggle(string element) => element is
        "strike" or "caps" or "smallCaps" or "keepLines" or "contextualSpacing" or "keepNext"
        or "b" or "i";

    /// <summary>
    /// An empty value shows as "(không)" in difference text.
    /// </summary>
    static string Show(string value) => value.Length == 0 ? "(không)" : value;
}
