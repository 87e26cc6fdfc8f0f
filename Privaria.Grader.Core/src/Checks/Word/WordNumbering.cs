/*
 * Builds lookups over a numbering XML part, with abstract definitions keyed by their string id and
 * concrete instances keyed by their integer id. It then resolves a paragraph's list id and level
 * into a ListLevel. Any level override on the concrete instance takes precedence over the abstract
 * definition's level. DisplayedNumbers replays the paragraphs in document order and keeps one
 * counter array per abstract id. Instances that share an abstract therefore continue a single
 * sequence. Parse is the only way to construct it, and a null document yields empty lookups, so
 * every later query returns null.
 */
namespace Privaria.Grader.Core.Checks.Word;

using System.Globalization;
using System.Xml.Linq;
using Privaria.Grader.Core.Matching;

internal sealed class WordNumbering
{
    /// <summary>
    /// Keyed by parsed numId, and TryAdd keeps the first entry when an id repeats.
    /// </summary>
    private readonly Dictionary<int, XElement> instances = new();
    /// <summary>
    /// Keyed by the raw abstractNumId string, compared ordinally, with the first duplicate kept.
    /// </summary>
    private readonly Dictionary<string, XElement> abstracts = new(StringComparer.Ordinal);

    private WordNumbering(XDocument? numbering)
    {
        var root = numbering?.Root;

        foreach (var abstractElement in root?.Elements(WordNames.W + "abstractNum") ?? [])
        {
            var id = WordNames.WAttr(abstractElement, "abstractNumId");
            if (id != null)
            {
                abstracts.TryAdd(id, abstractElement);
            }
        }

        foreach (var number in root?.Elements(WordNames.W + "num") ?? [])
        {
            if (int.TryParse(WordNames.WAttr(number, "numId"), out var id))
            {
                instances.TryAdd(id, number);
            }
        }
    }

    public static WordNumbering Parse(XDocument? numbering) => new(numbering);

    /// <summary>
    /// Returns null for numId 0, an unknown instance, a missing abstract id, or an abstract that
    /// cannot be resolved.
    /// </summary>
    public ListMembership? Membership(int numId, int level, WordStyles styles)
    {
        if (numId == 0 || !instances.TryGetValue(numId, out var instance))
        {
            return null;
        }

        var abstractId = WordNames.Val(instance.Element(WordNames.W + "abstractNumId"));
        var abstractDefinition = AbstractDefinition(abstractId, styles, 0);

        if (abstractId == null || abstractDefinition == null)
        {
            return null;
        }

        // Clamping keeps the level within the nine counters used by DisplayedNumbers, so a level
        // of 12 is treated as 8.
        level = Math.Clamp(level, 0, 8);
        var resolved = abstractDefinition.Elements(WordNames.W + "lvl").FirstOrDefault(
            l => WordNames.WAttr(l, "ilvl") == level.ToString(CultureInfo.InvariantCulture));

        var overridden = instance.Elements(WordNames.W + "lvlOverride")
            .FirstOrDefault(o => WordNames.WAttr(o, "ilvl") == level.ToString(CultureInfo.InvariantCulture));

        // An override's own lvl replaces the abstract's level as a whole, and its fields are not
        // merged; without an inner lvl the abstract's level stays.
        resolved = overridden?.Element(WordNames.W + "lvl") ?? resolved;

        // A missing start counts as 0, a missing format as "decimal" and missing level text as
        // empty.
        var start = ParseInt(WordNames.Val(resolved?.Element(WordNames.W + "start"))) ?? 0;
        var restart = ParseInt(WordNames.Val(resolved?.Element(WordNames.W + "lvlRestart")));

        var definition = new ListLevel(
            level,
            start,
            WordNames.Val(resolved?.Element(WordNames.W + "numFmt")) ?? "decimal",
            WordNames.Val(resolved?.Element(WordNames.W + "lvlText")) ?? "",
            restart,
            resolved?.Element(WordNames.W + "pPr"),
            resolved?.Element(WordNames.W + "rPr"));

        return new ListMembership(numId, abstractId, level, definition);
    }

    /// <summary>
    /// Reads only the override's startOverride value and ignores any lvl inside it; a level with no
    /// override gives null.
    /// </summary>
    public int? StartOverride(int numId, int level)
    {
        if (!instances.TryGetValue(numId, out var instance))
        {
            return null;
        }

        var overridden = instance.Elements(WordNames.W + "lvlOverride")
            .FirstOrDefault(o => WordNames.WAttr(o, "ilvl") == level.ToString(CultureInfo.InvariantCulture));

        return ParseInt(WordNames.Val(overridden?.Element(WordNames.W + "startOverride")));
    }

    /// <summary>
    /// With start 1, paragraphs at levels 0, 1, 1, 0, 1 get 1, 1, 2, 2, 1. The last one restarts
    /// because the second level-0 item cleared the finer counters.
    /// </summary>
    public IReadOnlyDictionary<WordParagraph, int> DisplayedNumbers(IEnumerable<WordParagraph> paragraphs)
    {
        var numbers = new Dictionary<WordParagraph, int>();
        var counters = new Dictionary<string, int?[]>(StringComparer.Ordinal);
        var overridesApplied = new HashSet<(int NumId, int Level)>();

        foreach (var paragraph in paragraphs)
        {
            if (paragraph.List is not { } membership)
            {
                continue;
            }

            if (!counters.TryGetValue(membership.AbstractNumId, out var current))
            {
                current = new int?[9];
                counters[membership.AbstractNumId] = current;
            }

            var level = membership.Level;

            // HashSet.Add is true only on the first sighting of a (numId, level) pair, so a start
            // override is applied once. Storing next - 1 makes the increment below produce exactly
            // next: an override of 5 stores 4, then shows 5.
            if (overridesApplied.Add((membership.NumId, level)) && StartOverride(membership.NumId, level) is { } next)
            {
                current[level] = next - 1;
            }

            current[level] = current[level] is { } shown ? shown + 1 : membership.Definition.Start;

            // Clearing every deeper level makes nested lists restart from their start value after
            // a shallower item.
            for (var finer = level + 1; finer < current.Length; finer++)
            {
                current[finer] = null;
            }

            numbers[paragraph] = current[level]!.Value;
        }

        return numbers;
    }

    /// <summary>
    /// The depth cap allows at most five hops through style links, which stops cycles between
    /// linked styles.
    /// </summary>
    private XElement? AbstractDefinition(string? abstractId, WordStyles styles, int depth)
    {
        if (abstractId == null || depth > 4 || !abstracts.TryGetValue(abstractId, out var definition))
        {
            return null;
        }

        // An abstract that only links to a style is resolved through the styles part.
        if (!definition.Elements(WordNames.W + "lvl").Any())
        {
            // Follows numStyleLink to the style's numPr numId, then to that instance's abstract.
            // If any step fails, the level-less definition itself is returned, and Membership then
            // falls back to default level values.
            var linked = WordNames.Val(definition.Element(WordNames.W + "numStyleLink"));
            if (linked != null &&
                WordNames.Val(styles.ById(linked)?.ParagraphProperties?.Element(WordNames.W + "numPr")?.Element(WordNames.W + "numId")) is { } concrete &&
                int.TryParse(concrete, out var concreteId) &&
                instances.TryGetValue(concreteId, out var concreteInstance))
            {
                return AbstractDefinition(WordNames.Val(concreteInstance.Element(WordNames.W + "abstractNumId")), styles, depth + 1);
            }
        }

        return definition;
    }

    /// <summary>
    /// Null whenever NumberMatcher.TryParse reports failure; otherwise the parsed number is cast to
    /// int.
    /// </summary>
    private static int? ParseInt(string? text) => NumberMatcher.TryParse(text, out var number) ? (int)number : null;
}
