/*
 * Indexes the style elements of a Word styles part by style id, and reads the document defaults
 * and the default paragraph, character and table styles. It also looks styles up by id or by name
 * and follows basedOn links. PropertyChain reads a property from an ordered list of property
 * containers, taking the first container that has it, so earlier containers override later ones.
 */
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.Word;

internal sealed class WordStyles
{
    private readonly Dictionary<string, WordStyle> byId;
    /// <summary>
    /// A null document or root gives an empty index and null defaults. A style without a styleId is
    /// skipped, a missing type counts as paragraph, and a missing name falls back to the id. When
    /// ids repeat, the first style is kept.
    /// </summary>
    private WordStyles(XDocument? styles)
    {
        var root = styles?.Root;
        byId = new(StringComparer.Ordinal);
        foreach (var s in root?.Elements(WordNames.W + "style") ?? [])
        {
            var id = WordNames.WAttr(s, "styleId");
            if (id is null) continue;
            var style = new WordStyle(id, WordNames.WAttr(s, "type") ?? "paragraph",
                (WordNames.Val(s.Element(WordNames.W + "name")) ?? id),
                WordNames.Val(s.Element(WordNames.W + "basedOn")), s);
            byId.TryAdd(id, style);
        }
        var defaults = root?.Element(WordNames.W + "docDefaults");
        DefaultParagraphProperties = defaults?.Element(WordNames.W + "pPrDefault")?.Element(WordNames.W + "pPr");
        DefaultRunProperties = defaults?.Element(WordNames.W + "rPrDefault")?.Element(WordNames.W + "rPr");
        DefaultParagraphStyle = Default("paragraph");
        DefaultCharacterStyle = Default("character");
        DefaultTableStyle = Default("table");
        Root = root;
    }
    public XElement? Root { get; }
    public XElement? DefaultParagraphProperties { get; }
    public XElement? DefaultRunProperties { get; }
    public WordStyle? DefaultParagraphStyle { get; }
    public WordStyle? DefaultCharacterStyle { get; }
    public WordStyle? DefaultTableStyle { get; }
    public IEnumerable<WordStyle> All => byId.Values;
    public static WordStyles Parse(XDocument? styles) => new(styles);
    public static bool SameName(string? a, string? b) =>
        string.Equals(Compact(a), Compact(b), StringComparison.OrdinalIgnoreCase);
    public WordStyle? ById(string? id) => id is not null && byId.TryGetValue(id, out var s) ? s : null;
    /// <summary>
    /// Name matches over all styles are tried before any id match, so a style named like the input
    /// wins over another whose id is the input. Both compare case-insensitively with spaces
    /// removed, so "Heading 1" matches "heading1".
    /// </summary>
    public WordStyle? ByName(string name, string? type = null)
    {
        return byId.Values.FirstOrDefault(s => (type is null || s.Type == type) && SameName(s.Name, name))
            ?? byId.Values.FirstOrDefault(s => (type is null || s.Type == type) && SameName(s.Id, name));
    }
    public IReadOnlyList<WordStyle> Chain(WordStyle? style)
    {
        var chain = new List<WordStyle>();
        // The chain starts with the style itself. It stops at a missing or unknown basedOn id, at
        // a style already collected (a cycle), or after 32 styles.
        for (; style is not null && !chain.Contains(style) && chain.Count < 32; style = ById(style.BasedOn))
            chain.Add(style);
        return chain;
    }
    private WordStyle? Default(string type) => byId.Values.FirstOrDefault(s =>
        s.Type == type && s.Element.Attribute(WordNames.W + "default")?.Value is "1" or "true" or "on");
    private static string Compact(string? name) => (name ?? "").Replace(" ", "", StringComparison.Ordinal);
}

internal sealed class PropertyChain
{
    public PropertyChain(IReadOnlyList<XElement> containers) => Containers = containers;
    public IReadOnlyList<XElement> Containers { get; }
    public XElement? Element(XName name) => Containers.Select(c => c.Element(name)).FirstOrDefault(e => e is not null);
    public string? Attribute(XName name, XName attribute) => Containers.Select(c => c.Element(name)?.Attribute(attribute)?.Value).FirstOrDefault(v => v is not null);
    public string? Val(string name) => Attribute(WordNames.W + name, WordNames.W + "val");
    public bool IsOn(string name) => WordNames.OnOff(Element(WordNames.W + name)) == true;
}
