using System.Globalization;
using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>A shape on one slide part, flattened out of any group it sits in.</summary>
/// <remarks>
/// The reader collects the whole <c>spTree</c> recursively: a group is itself a shape, and its
/// children are shapes too, so a check asking about text or a picture never misses one parked
/// inside a group. Each shape keeps its slide-absolute bounds, which are the group's own
/// coordinate mapped onto the slide through <c>chOff</c>/<c>chExt</c>.
/// </remarks>
internal sealed class PptShape
{
    private PptShape(
        PresentationView presentation, string ownerPart,
        XElement element, PptShape? parent, int order)
    {
        Presentation = presentation;
        OwnerPart = ownerPart;
        Element = element;
        Parent = parent;
        Order = order;

        // The non-visual block is the first child whose name starts with "nv", so one lookup
        // covers nvSpPr, nvPicPr, nvGrpSpPr, nvGraphicFramePr, nvCxnSpPr and the content part's
        // own.
        var nv = element.Elements().FirstOrDefault(e => e.Name.LocalName.StartsWith("nv", StringComparison.Ordinal));
        var props = nv?.Elements().FirstOrDefault(e => e.Name.LocalName == "cNvPr");
        // NumberStyles.None rejects signs, spaces and separators, so an id such as "-3" or " 4"
        // falls back to 0 rather than parsing.
        Id = int.TryParse(props?.Attribute("id")?.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var id) ? id : 0;
        Name = props?.Attribute("name")?.Value ?? "";
        AltText = props?.Attribute("descr")?.Value ?? "";
        NonVisualProperties = props;
        var nvPr = nv?.Elements().FirstOrDefault(e => e.Name.LocalName == "nvPr");
        NvPr = nvPr;

        var placeholder = nvPr?.Element(PptNs.P + "ph");
        if (placeholder != null)
        {
            IsPlaceholder = true;
            // A ph element without a type attribute is read as "obj", so an untyped content
            // placeholder still has a type to match against.
            PlaceholderType = placeholder.Attribute("type")?.Value ?? "obj";
            // The index stays null when absent or unparsable, which keeps "no idx" distinct from
            // an explicit idx of 0.
            PlaceholderIdx = uint.TryParse(placeholder.Attribute("idx")?.Value, NumberStyles.None,
                CultureInfo.InvariantCulture, out var idx) ? idx : null;
        }

        // The direct a:graphic child is tried first; any descendant graphicData is the fallback,
        // so a frame nesting it deeper still gets a URI.
        GraphicUri = element.Element(PptNs.A + "graphic")?.Element(PptNs.A + "graphicData")?.Attribute("uri")?.Value
            ?? element.Descendants(PptNs.A + "graphicData").FirstOrDefault()?.Attribute("uri")?.Value;

        Kind = KindOf(element, nvPr, GraphicUri);
        Geometry = element.Element(PptNs.P + "spPr")?.Element(PptNs.A + "prstGeom")?.Attribute("prst")?.Value;
        Text = TextOf(element);
    }

    public PresentationView Presentation { get; }

    /// <summary>The part this shape is written in: the slide, or the layout it inherits from.</summary>
    public string OwnerPart { get; }

    public XElement Element { get; }
    public PptShape? Parent { get; }

    /// <summary>Document order within the whole slide.</summary>
    public int Order { get; }

    public int Id { get; }
    public string Name { get; }
    public string AltText { get; }
    public XElement? NonVisualProperties { get; }
    public XElement? NvPr { get; }

    /// <summary>Slide coordinates, <c>null</c> when the shape carries no transform.</summary>
    public Rect? Bounds { get; private set; }

    public bool IsPlaceholder { get; }
    public string? PlaceholderType { get; }
    public uint? PlaceholderIdx { get; }

    /// <summary><c>a:prstGeom/@prst</c>, such as <c>rect</c>; <c>null</c> for a custom or absent shape.</summary>
    public string? Geometry { get; }

    public ShapeKind Kind { get; }

    /// <summary>The <c>spPr</c> that may carry the shape's fill and outline.</summary>
    public XElement? ShapeProperties => Element.Element(PptNs.P + "spPr") ?? Element.Element(PptNs.P + "grpSpPr");

    public string? GraphicUri { get; }

    /// <summary>The image part, for a picture, resolved to a package URI.</summary>
    public string? ImagePart =>
        Presentation.Target(OwnerPart, Element.Element(PptNs.P + "blipFill")?.Element(PptNs.A + "blip")
            ?.Attribute(PptNs.R + "embed")?.Value);

    /// <summary>The media part of a video or audio shape, resolved to a package URI.</summary>
    public string? MediaPart
    {
        get
        {
            // An embedded p14:media relationship is preferred over the linked videoFile or
            // audioFile target; the link is used only when the embed does not resolve.
            var relationship = NvPr?.Descendants(PptNs.P14 + "media").FirstOrDefault()?.Attribute(PptNs.R + "embed")?.Value;
            var link = NvPr?.Elements().FirstOrDefault(e => e.Name.LocalName is "videoFile" or "audioFile")?.Attribute(PptNs.R + "link")?.Value;
            return Presentation.Target(OwnerPart, relationship)
                ?? Presentation.Target(OwnerPart, link);
        }
    }

    public string Text { get; }

    /// <summary>Every ancestor, nearest first, used to ask whether a shape sits inside a group.</summary>
    public IEnumerable<PptShape> Ancestors()
    {
        for (var parent = Parent; parent != null; parent = parent.Parent)
        {
            yield return parent;
        }
    }

    public override string ToString() =>
        Text.Length > 0 ? $"{Kind} \"{(Text.Length > 40 ? Text[..40] + "…" : Text)}\"" : $"{Kind} '{Name}'";

    public static IReadOnlyList<PptShape> Read(PresentationView presentation, string ownerPart, XElement? spTree)
    {
        var shapes = new List<PptShape>();
        if (spTree != null)
        {
            // The top level starts from the identity map, because the slide's spTree coordinates
            // are already slide coordinates.
            Walk(presentation, ownerPart, spTree, null, Transform.Identity, shapes);
        }
        return shapes;
    }

    private static void Walk(PresentationView presentation, string ownerPart, XElement container,
        PptShape? parent, Transform transform, List<PptShape> shapes)
    {
        // Markup.Resolve runs over the children before the name switch, so only the elements it
        // yields are considered as shapes.
        foreach (var element in Markup.Resolve(container.Elements()))
        {
            switch (element.Name.LocalName)
            {
                case "sp" or "pic" or "grpSp" or "graphicFrame" or "cxnSp" or "contentPart":
                {
                    // Order is the count before adding, so a group takes its index ahead of its
                    // children: parents always precede their descendants in the list.
                    var shape = new PptShape(presentation, ownerPart, element, parent, shapes.Count);
                    shapes.Add(shape);

                    var xfrm = Xfrm(element);
                    if (xfrm is { } x && Offset(x, "off") is { } off && Offset(x, "ext") is { } ext)
                    {
                        // The shape's own off/ext sit in its parent's child space and go through
                        // the accumulated map; for a group they are mapped by the outer transform,
                        // not by its own.
                        shape.Bounds = transform.Apply(new Rect(off.X, off.Y, ext.X, ext.Y));
                    }
                    else if (shape.IsPlaceholder)
                    {
                        // A placeholder drawn on the slide without its own transform takes the one of
                        // the layout or master placeholder it is drawn from, through the slide's layout.
                        shape.Bounds = presentation.InheritedBounds(ownerPart, shape.PlaceholderType!, shape.PlaceholderIdx);
                    }

                    if (shape.Kind == ShapeKind.Group)
                    {
                        // A group missing any of off, ext, chOff or chExt passes the outer map to
                        // its children unchanged, as if its child space were the space it sits in.
                        var child = transform;
                        if (xfrm is { } g && Offset(g, "off") is { } goff && Offset(g, "ext") is { } gext
                            && Offset(g, "chOff") is { } choff && Offset(g, "chExt") is { } chext)
                        {
                            // A zero child extent keeps scale 1 to avoid dividing by zero.
                            // Example: ext 200 over chExt 100 gives scale 2; with off 1000 and
                            // chOff 50 the offset is 1000 - 50*2 = 900, so child x 50 lands at
                            // 1000.
                            var scaleX = chext.X == 0 ? 1 : gext.X / chext.X;
                            var scaleY = chext.Y == 0 ? 1 : gext.Y / chext.Y;
                            // The group's own map is applied first and the outer one after, which
                            // is the order Then composes.
                            child = transform.Then(new Transform(scaleX, scaleY,
                                goff.X - choff.X * scaleX, goff.Y - choff.Y * scaleY));
                        }
                        Walk(presentation, ownerPart, element, shape, child, shapes);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>The element's own <c>xfrm</c>, wherever the shape kind keeps it.</summary>
    private static XElement? Xfrm(XElement element) =>
        element.Elements().FirstOrDefault(e => e.Name.LocalName is "spPr" or "grpSpPr")?.Element(PptNs.A + "xfrm")
        ?? element.Elements().FirstOrDefault(e => e.Name.LocalName == "xfrm");

    private static (double X, double Y)? Offset(XElement xfrm, string name)
    {
        var offset = xfrm.Elements().FirstOrDefault(c => c.Name.LocalName == name);
        // Extents use cx/cy while offsets use x/y; both coordinates must parse or the whole pair
        // is null.
        var (x, y) = name is "ext" or "chExt" ? ("cx", "cy") : ("x", "y");
        return PresentationView.Emu(offset?.Attribute(x)) is { } px && PresentationView.Emu(offset?.Attribute(y)) is { } py
            ? (px, py)
            : null;
    }

    private static ShapeKind KindOf(XElement element, XElement? nvPr, string? graphicUri)
    {
        switch (element.Name.LocalName)
        {
            case "sp":
                return ShapeKind.Shape;
            case "pic":
                // The audioFile and videoFile elements are looked up in the DrawingML namespace
                // directly under nvPr.
                return nvPr?.Element(PptNs.A + "videoFile") != null ? ShapeKind.Video
                    : nvPr?.Element(PptNs.A + "audioFile") != null ? ShapeKind.Audio
                    : ShapeKind.Picture;
            case "grpSp":
                return ShapeKind.Group;
            case "cxnSp":
                return ShapeKind.Connector;
            case "contentPart":
                return ShapeKind.Ink;
            case "graphicFrame":
                switch (graphicUri)
                {
                    case "http://schemas.openxmlformats.org/drawingml/2006/table":
                        return ShapeKind.Table;
                    case "http://schemas.openxmlformats.org/drawingml/2006/chart":
                        return ShapeKind.Chart;
                    case "http://schemas.openxmlformats.org/drawingml/2006/diagram":
                        return ShapeKind.SmartArt;
                    case "http://schemas.microsoft.com/office/drawing/2017/model3d":
                        return ShapeKind.Model3d;
                    case "http://schemas.microsoft.com/office/powerpoint/2016/slidezoom":
                        return ShapeKind.SlideZoom;
                    case "http://schemas.microsoft.com/office/powerpoint/2016/sectionzoom":
                        return ShapeKind.SectionZoom;
                    case "http://schemas.microsoft.com/office/powerpoint/2016/summaryzoom":
                        return ShapeKind.SummaryZoom;
                    default:
                        return ShapeKind.Other;
                }
            default:
                return ShapeKind.Other;
        }
    }

    /// <summary>The text of a shape, its own paragraphs and, for a table, every cell's.</summary>
    private static string TextOf(XElement element)
    {
        // A group reports no text of its own; its children are separate entries carrying theirs.
        if (element.Name.LocalName == "grpSp")
        {
            return "";
        }
        // For a graphic frame only table paragraphs count, so chart or SmartArt text is never
        // included.
        var paragraphs = element.Name.LocalName == "graphicFrame"
            ? element.Descendants(PptNs.A + "tbl").Descendants(PptNs.A + "p")
            : element.Element(PptNs.P + "txBody")?.Elements(PptNs.A + "p") ?? Enumerable.Empty<XElement>();
        // Paragraphs join with "\n"; an empty txBody gives "", which ToString uses to fall back to
        // the name.
        return string.Join("\n", paragraphs.Select(ParagraphText));
    }

    /// <summary>The plain text of a paragraph, fields and breaks included.</summary>
    public static string ParagraphText(XElement paragraph) =>
        string.Concat(paragraph.Elements().Select(e => e.Name.LocalName switch
        {
            "r" or "fld" => e.Element(PptNs.A + "t")?.Value ?? "",
            "br" => " ",
            _ => "",
        }));

    /// <summary>An affine map from a group's own coordinate space to the space above it.</summary>
    private readonly record struct Transform(double ScaleX, double ScaleY, double OffsetX, double OffsetY)
    {
        public static Transform Identity => new(1, 1, 0, 0);

        public Rect Apply(Rect r) => new(r.X * ScaleX + OffsetX, r.Y * ScaleY + OffsetY, r.Width * ScaleX, r.Height * ScaleY);

        /// <summary>Composes this map with an inner one, applied first.</summary>
        public Transform Then(Transform inner) => new(
            ScaleX * inner.ScaleX, ScaleY * inner.ScaleY,
            inner.OffsetX * ScaleX + OffsetX, inner.OffsetY * ScaleY + OffsetY);
    }
}
