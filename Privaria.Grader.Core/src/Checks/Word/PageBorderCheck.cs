/*
 * Grades a Word page border: each section in scope must have a w:pgBorders element whose display
 * value matches the requested scope and whose four edges all match the wanted style, width and
 * colour with no shadow or frame. Grade goes through the sections and stops at the first problem,
 * and SideProblem checks the edges in a fixed order. Describe reports what was found, using only
 * the top edge.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>Khung viền toàn trang kiểu Box, đủ cả bốn phía, cho mọi trang hoặc chỉ trang đầu.</summary>
[Check(ExamApp.Word, "page_border")]
public sealed class PageBorderCheck : WordCheck<PageBorderParameters>
{
    /// <summary>
    /// Edges are checked in this order, so a failure message names the first bad edge.
    /// </summary>
    private static readonly string[] Sides = ["top", "left", "bottom", "right"];

    internal override CheckResult Grade(WordCheckContext context, PageBorderParameters parameters)
    {
        var document = context.Document;
        var yeuCau = $"Box {parameters.Style} {NumberMatcher.Format(parameters.Width)}pt {parameters.Color}" +
                     (parameters.Scope == BorderScope.FirstPage ? ", chỉ trang đầu" : "");
        // For FirstPage scope only the first section is graded; otherwise every section must carry
        // the border.
        var sections = parameters.Scope == BorderScope.FirstPage ? document.Sections.Take(1) : document.Sections;
        foreach (var section in sections)
        {
            var borders = section.Properties.Element(WordNames.W + "pgBorders");
            // A missing display attribute means the border shows on all pages, so it is read as
            // allPages.
            var display = WordNames.WAttr(borders, "display") ?? "allPages";
            var wanted = parameters.Scope == BorderScope.FirstPage ? "firstPage" : "allPages";
            // Checks run in order: a missing pgBorders, then a wrong display value, then problems
            // on single edges. A null result means the section passes.
            var problem = borders == null ? "chưa có viền trang"
                : display != wanted ? $"viền áp dụng cho {display}, cần {wanted}"
                : SideProblem(borders, parameters, document);
            if (problem != null)
                return CheckResult.Fail($"Viền trang section {section.Index + 1} chưa đúng: {problem}.", yeuCau, Describe(borders, document));
        }
        return CheckResult.Pass("Viền trang đúng yêu cầu.", yeuCau, yeuCau);
    }

    /// <summary>Từng phía phải hiện diện, đúng kiểu/độ dày/màu và không có bóng hay 3-D.</summary>
    private static string? SideProblem(XElement borders, PageBorderParameters parameters, WordDocumentView view)
    {
        foreach (var side in Sides)
        {
            var border = borders.Element(WordNames.W + side);
            if (border == null || WordNames.Val(border) is null or "none" or "nil") return $"thiếu cạnh {side} (cần kiểu Box)";
            if (!string.Equals(WordNames.Val(border), parameters.Style, StringComparison.OrdinalIgnoreCase))
                return $"cạnh {side} kiểu {WordNames.Val(border)}";
            if (WordNames.WAttr(border, "shadow").OnOffValue() || WordNames.WAttr(border, "frame").OnOffValue())
                return $"cạnh {side} có bóng/3-D (cần kiểu Box)";
            // w:sz is in eighths of a point, so a sz of 12 gives 1.5pt.
            var pointsValue = WordLengths.Attribute(border, "sz") / 8;
            if (!NumberMatcher.Matches(parameters.Width, pointsValue, 0.01))
                return $"cạnh {side} dày {NumberMatcher.Format(pointsValue)}pt";
            if (!parameters.Color.Matches(border, view.Theme))
                return $"cạnh {side} màu {WordColors.Describe(WordColors.Read(border, view.Theme))}";
        }
        return null;
    }

    /// <summary>
    /// Here borders is null when the section had no pgBorders, and the text then says there is no
    /// border.
    /// </summary>
    private static string Describe(XElement? borders, WordDocumentView view)
    {
        var top = borders?.Element(WordNames.W + "top");
        return top == null ? "không có viền"
            : $"{WordNames.Val(top)} {NumberMatcher.Format(WordLengths.Attribute(top, "sz") / 8)}pt {WordColors.Describe(WordColors.Read(top, view.Theme))}, {WordNames.WAttr(borders!, "display") ?? "allPages"}";
    }
}
