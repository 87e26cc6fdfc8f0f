using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Shape SmartArt: graphic frame mang <c>dgm:relIds</c> nối tới <b>layout</b> và <b>data model</b> (dãy node) của sơ đồ.
/// Lớp gói <c>(shape, layout, data model)</c> lại để các check kiểm tra layout và text các node.
/// </summary>
/// <param name="Shape">Shape SmartArt trên slide.</param>
/// <param name="LayoutId">uniqueId của layout (<c>urn:microsoft.com/office/officeart/2005/8/layout/...</c>);
/// rỗng nếu không đọc được layout.</param>
/// <param name="Nodes">Text các node cấp trên cùng theo thứ tự <c>srcOrd</c>; các paragraph của một node ghép bằng
/// khoảng trắng.</param>
internal sealed record SmartArt(PptShape Shape, string LayoutId, IReadOnlyList<string> Nodes)
{
    /// <summary>
    /// Tìm SmartArt trên slide theo selector (không có selector thì chọn theo loại SmartArt). Shape tìm được không mang
    /// <c>dgm:relIds</c> thì ném <see cref="CheckFailedException"/>.
    /// </summary>
    public static SmartArt Find(PptContext context, PptSlide slide, ShapeSelector? selector = null)
    {
        selector ??= new() { Kind = ShapeKind.SmartArt };
        var shape = context.Shape(slide, selector);
        var presentation = slide.Presentation;
        var relIds = shape.Element.Descendants(PptNs.Dgm + "relIds").FirstOrDefault()
            ?? throw new CheckFailedException($"{shape} trên {slide} không phải SmartArt.");
        var layoutTarget = presentation.Target(shape.OwnerPart, relIds.Attribute(PptNs.R + "lo")?.Value);
        var dataTarget = presentation.Target(shape.OwnerPart, relIds.Attribute(PptNs.R + "dm")?.Value);
        // A missing layout part or unreadable XML gives an empty LayoutId instead of throwing.
        var layoutId = layoutTarget is null ? "" : presentation.TryXml(layoutTarget)?.Root?.Attribute("uniqueId")?.Value ?? "";
        var dataModel = dataTarget is null ? null : presentation.TryXml(dataTarget)?.Root;
        // An unreadable data model gives an empty Nodes list, not an exception.
        return new(shape, layoutId, dataModel is null ? [] : TopLevelNodes(dataModel));
    }

    /// <summary>
    /// Text các node cấp trên cùng của sơ đồ. Trong <c>dgm:ptLst/dgm:pt</c>, điểm <c>type="doc"</c> là đỉnh sơ đồ;
    /// điểm <c>node</c> (mặc định khi thiếu <c>type</c>) hoặc <c>asst</c> là node. Node cấp trên cùng là đích của các
    /// <c>dgm:cxn</c> kiểu <c>parOf</c> (mặc định khi thiếu <c>type</c>) có <c>srcId</c> là đỉnh, sắp theo <c>srcOrd</c>;
    /// connection trỏ tới node không có thì bỏ qua. Text của node là các paragraph <c>dgm:t/a:p</c> ghép bằng khoảng trắng.
    /// Không có connection list thì trả rỗng.
    /// </summary>
    internal static IReadOnlyList<string> TopLevelNodes(XElement dataModel)
    {
        var points = dataModel.Element(PptNs.Dgm + "ptLst")?.Elements(PptNs.Dgm + "pt").ToList() ?? [];
        // With no doc point, document is null, so only connections that lack a srcId count as top
        // level.
        var document = points.FirstOrDefault(p => p.Attribute("type")?.Value == "doc")?.Attribute("modelId")?.Value;
        // Duplicate modelIds keep only the first point, because ToDictionary would throw on a
        // repeated key. Points with no modelId all share the empty key.
        var byId = points
            .Where(p => (p.Attribute("type")?.Value ?? "node") is "node" or "asst")
            .GroupBy(p => p.Attribute("modelId")?.Value ?? "")
            .ToDictionary(g => g.Key, g => g.First());
        var connections = dataModel.Element(PptNs.Dgm + "cxnLst");
        return connections?.Elements(PptNs.Dgm + "cxn")
            .Where(c => (c.Attribute("type")?.Value ?? "parOf") == "parOf" && c.Attribute("srcId")?.Value == document)
            .OrderBy(c => int.TryParse(c.Attribute("srcOrd")?.Value, out var order) ? order : 0)
            .Select(c => byId.GetValueOrDefault(c.Attribute("destId")?.Value ?? ""))
            .OfType<XElement>()
            .Select(node => string.Join(" ", node.Element(PptNs.Dgm + "t")?.Elements(PptNs.A + "p")
                .Select(PptShape.ParagraphText) ?? []).Trim())
            .ToList() ?? [];
    }
}
