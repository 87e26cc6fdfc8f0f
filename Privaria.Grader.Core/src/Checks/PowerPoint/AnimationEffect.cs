using System.Xml.Linq;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Một hiệu ứng chuyển động theo <c>p:cTn</c>: gốc <c>mainSeq</c> thì là một bước
/// (Entrance/Exit/Emphasis/MotionPath/OLE Action); bên trong một bước lại có thể có
/// <c>withEffect</c> hoặc <c>afterEffect</c>.
/// </summary>
internal sealed record AnimationEffect(XElement TimeNode)
{
    /// <summary>
    /// A missing attribute gives "" here and 0 below, so ToString always prints Class/Id/Subtype.
    /// </summary>
    public string PresetClass => TimeNode.Attribute("presetClass")?.Value ?? "";

    public int PresetId => int.TryParse(TimeNode.Attribute("presetID")?.Value, out int id) ? id : 0;

    public int PresetSubtype
        => int.TryParse(TimeNode.Attribute("presetSubtype")?.Value, out int s) ? s : 0;

    /// <summary>
    /// Quét mọi <c>p:cTn</c> con cháu, lấy thời lượng (ms) lớn nhất đọc được từ
    /// thuộc tính <c>dur</c>; null nếu không có giá trị nào.
    /// </summary>
    public double? DurationMs
        => TimeNode.Descendants(PptNs.P + "cTn")
            .Select(c => Animations.Milliseconds(c.Attribute("dur")?.Value))
            .Where(d => d is not null)
            .Max();

    /// <summary>
    /// A missing or unparsable preset ID or subtype shows as 0, so it cannot be told apart from a
    /// real 0.
    /// </summary>
    public override string ToString() => $"{PresetClass}/{PresetId}/{PresetSubtype}";
}
