/*
 * Loads a SmartArt drawing's data model part and optional colors part through the relationship ids
 * on its graphic data. From the data model's points and parent-of connections it rebuilds the node
 * tree. Nodes walks that tree depth-first from the document point. NodeShapes pairs each node with
 * the shape property elements from its own point and from every presentation point associated with
 * it.
 */
namespace Privaria.Grader.Core.Checks.Word;

using System.Xml.Linq;
using Privaria.Grader.Core.Opc;

internal sealed class WordSmartArt
{
    private WordSmartArt(WordDrawing drawing, XDocument data, XDocument? colors)
    {
        Drawing = drawing;
        Data = data;
        Colors = colors;
    }

    public WordDrawing Drawing { get; }

    public XDocument Data { get; }

    public XDocument? Colors { get; }

    /// <summary>
    /// Taken from the uniqueId attribute on the colors part's root, and null when there is no
    /// colors part.
    /// </summary>
    public string? ColorsId => Colors?.Root?.Attribute("uniqueId")?.Value;

    private IEnumerable<XElement> Points => Data.Root?.Element(WordNames.Dgm + "ptLst")?.Elements(WordNames.Dgm + "pt") ?? [];

    private IEnumerable<XElement> Connections => Data.Root?.Element(WordNames.Dgm + "cxnLst")?.Elements(WordNames.Dgm + "cxn") ?? [];

    public static WordSmartArt Open(WordDrawing drawing)
    {
        if (drawing.Kind != DrawingKind.SmartArt)
        {
            throw new WordTargetNotFoundException($"{drawing} không phải SmartArt.");
        }

        var ids = drawing.GraphicData?.Element(WordNames.Dgm + "relIds");
        var view = drawing.View;

        XDocument? Part(string attribute)
        {
            // Internal relationships with a target part are read as XML; external, unknown or
            // missing ids give null.
            var relationship = view.Relationship(ids?.Attribute(WordNames.R + attribute)?.Value);
            return relationship is { IsExternal: false, TargetPart: { } part } ? view.Package.TryReadXml(part) : null;
        }

        // A missing data model throws a CheckErrorException, while a missing colors part just
        // leaves Colors null.
        return new WordSmartArt(
            drawing,
            Part("dm") ?? throw new CheckErrorException("SmartArt thiếu phần dữ liệu (data model).", null),
            Part("cs"));
    }

    // Node texts come from the data model's document points; ordered children give the hierarchy.
    public IReadOnlyList<SmartArtNode> Nodes(bool topLevelOnly = false)
    {
        // Points without modelId are skipped, and repeated modelId values make ToDictionary throw.
        var points = Points.Where(p => p.Attribute("modelId") != null).ToDictionary(p => p.Attribute("modelId")!.Value);
        // A connection with no type counts as parOf. Siblings are sorted by srcOrd, and unparsable
        // values sort as 0, so srcOrd 2, 0, 1 yields the order 0, 1, 2.
        var children = Connections
            .Where(c => (c.Attribute("type")?.Value ?? "parOf") == "parOf")
            .GroupBy(c => c.Attribute("srcId")?.Value ?? "")
            .ToDictionary(
                g => g.Key,
                g => g.OrderBy(c => int.TryParse(c.Attribute("srcOrd")?.Value, out var ord) ? ord : 0)
                    .Select(c => c.Attribute("destId")?.Value ?? "").ToList());

        // Only the first doc point serves as root; with none, the result is empty.
        var roots = Points.FirstOrDefault(p => p.Attribute("type")?.Value == "doc")?.Attribute("modelId")?.Value;
        var nodes = new List<SmartArtNode>();

        void Walk(string id, int depth)
        {
            foreach (var next in children.GetValueOrDefault(id) ?? [])
            {
                // Only points typed node, or with no type, are kept, and other points hide their
                // whole subtree. The depth check stops descent below 17 levels of nodes.
                if (depth <= 16 && points.TryGetValue(next, out var point) &&
                    (point.Attribute("type")?.Value ?? "node") == "node")
                {
                    // A node's text is all a:t descendants of its dgm:t joined without separators
                    // and then trimmed.
                    nodes.Add(new SmartArtNode(next, string.Concat(point.Element(WordNames.Dgm + "t")?.Descendants(WordNames.A + "t").Select(t => t.Value) ?? []).Trim(), point));

                    if (!topLevelOnly)
                    {
                        Walk(next, depth + 1);
                    }
                }
            }
        }

        if (roots != null)
        {
            Walk(roots, 0);
        }

        return nodes;
    }

    // Each node with the shape elements its own presentation and styling produced.
    public IReadOnlyList<(SmartArtNode Node, IReadOnlyList<XElement> Shapes)> NodeShapes()
    {
        var presentations = Points.Where(p => p.Attribute("type")?.Value == "pres").ToList();

        // The node's own spPr comes first, followed by the spPr of each matching presentation
        // point in point order. OfType drops entries where spPr is missing.
        return Nodes().Select(node => (node, (IReadOnlyList<XElement>)new[] { node.Point.Element(WordNames.Dgm + "spPr") }
            .Concat(presentations.Where(p => p.Element(WordNames.Dgm + "prSet")?.Attribute("presAssocID")?.Value == node.ModelId)
                .Select(p => p.Element(WordNames.Dgm + "spPr")))
            .OfType<XElement>()
            .ToList())).ToList();
    }
}
