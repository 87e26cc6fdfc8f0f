using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
///     Helper tách biểu đồ ra khỏi part của nó (quan hệ lấy từ part chứa khung biểu đồ)
///     để check biểu đồ đọc phần nội dung.
/// </summary>
internal static class Charts
{
    public static (PptShape Frame, XElement Chart) Find(PptContext context, PptSlide slide, ShapeSelector? selector)
    {
        var frame = context.Shape(slide, selector ?? new ShapeSelector { Kind = ShapeKind.Chart });
        // The relationship id is resolved against the part that owns the frame, which is not
        // necessarily the slide part.
        var id = frame.Element.Descendants(PptNs.C + "chart").FirstOrDefault()?.Attribute(PptNs.R + "id")?.Value;
        var path = slide.Presentation.Target(frame.OwnerPart, id)
                   ?? throw new CheckFailedException($"{frame} trên {slide} không phải biểu đồ.");
        // A frame that is not a chart fails the answer. An unreadable chart part is raised as an
        // error instead.
        var chart = slide.Presentation.Xml(path).Root?.Element(PptNs.C + "chart")
                    ?? throw new CheckErrorException($"Không đọc được biểu đồ {path}.");
        return (frame, chart);
    }

    /// <summary>
    ///     Các nhóm dữ liệu (barChart, lineChart, pieChart, ...) nằm trong plotArea.
    /// </summary>
    public static IEnumerable<XElement> Groups(XElement chart) => chart.Element(PptNs.C + "plotArea")
        ?.Elements()
        .Where(e => e.Name.LocalName.EndsWith("Chart", StringComparison.Ordinal)) ?? Array.Empty<XElement>();

    /// <summary>
    ///     Giá trị trong cache của một chuỗi tham chiếu (c:cat, c:val...) theo thứ tự idx.
    /// </summary>
    public static IReadOnlyList<string> Cache(XElement? reference) => reference?.Descendants()
        .FirstOrDefault(e => e.Name.LocalName is "strCache" or "numCache")
        ?.Elements(PptNs.C + "pt")
        .OrderBy(p => int.TryParse(p.Attribute("idx")?.Value, out var i) ? i : 0)
        .Select(p => p.Element(PptNs.C + "v")?.Value ?? "")
        .ToList() ?? new List<string>();
}

/// <summary>
///     Loại biểu đồ và kiểu bố trí.
///     <para>
///         <c>ChartType</c> là loại nhóm dữ liệu: <c>barChart</c>, <c>lineChart</c>,
///         <c>pieChart</c>, <c>areaChart</c>, <c>scatterChart</c>, <c>radarChart</c>,
///         <c>doughnutChart</c>, <c>bubbleChart</c>.
///         Vẽ cột thường là <c>barChart</c> với <c>barDir col</c>; cột ngang là
///         <c>barChart</c> với <c>barDir bar</c>.
///     </para>
/// </summary>
[Check(ExamApp.PowerPoint, "chart_type_is")]
internal sealed class ChartTypeCheck : PptCheck<ChartTypeParameters>
{
    protected override CheckResult Grade(PptContext context, ChartTypeParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var (_, chart) = Charts.Find(context, slide, parameters.Shape);

        var groups = Charts.Groups(chart).ToList();
        var actual = string.Join(", ", groups.Select(g => g.Name.LocalName));
        // The type name is matched ignoring case.
        var group = groups.FirstOrDefault(g =>
            string.Equals(g.Name.LocalName, parameters.ChartType, StringComparison.OrdinalIgnoreCase));
        // A combo chart with several groups fails even when one of its groups has the requested
        // type.
        if (group is null || groups.Count != 1)
        {
            return CheckResult.Fail(
                $"Biểu đồ trên {slide} là {actual}, cần {parameters.ChartType}.",
                parameters.ChartType,
                actual);
        }

        // This reads only direct children of the group, so settings made per series are not seen.
        string? Value(string name) => group.Element(PptNs.C + name)?.Attribute("val")?.Value;

        var problems = new List<string>();
        // When barDir or grouping is absent, the value is null, which never equals a requested
        // value.
        if (parameters.BarDirection is { } direction && Value("barDir") != direction)
        {
            problems.Add($"hướng cột là {Value("barDir")}");
        }

        if (parameters.Grouping is { } grouping && Value("grouping") != grouping)
        {
            problems.Add($"kiểu nhóm là {Value("grouping")}");
        }

        if (parameters.Markers is { } markers)
        {
            // Markers count as present only when the group enables them and no series sets its
            // symbol to none. A single hidden series makes the whole chart count as having no
            // markers.
            var shown = Value("marker")
                is "1" or "true";
            var hidden = group.Elements(PptNs.C + "ser").Any(s => s.Element(PptNs.C + "marker")
                ?.Element(PptNs.C + "symbol")?.Attribute("val")?.Value == "none");
            var present = shown && !hidden;
            if (present != markers)
            {
                problems.Add(markers ? "chưa có điểm đánh dấu (markers)" : "đang có điểm đánh dấu");
            }
        }

        return CheckResult.From(
            problems.Count == 0,
            $"Biểu đồ trên {slide} đúng loại {parameters.ChartType}.",
            $"Biểu đồ trên {slide} chưa đúng: {string.Join("; ", problems)}.",
            parameters.ChartType,
            actual);
    }
}
