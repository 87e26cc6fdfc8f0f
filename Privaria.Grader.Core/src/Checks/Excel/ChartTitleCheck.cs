/*
 * Checks the chart title in three steps, stopping at the first failure: a title exists, its
 * overlay placement matches, then its text matches when a text is required.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The chart's title: its text, and whether it overlays the plot area or sits above it.</summary>
[Check(ExamApp.Excel, "chart_title")]
public sealed class ChartTitleCheck : ExcelCheck<ChartTitleParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartTitleParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        if (!chart.HasTitle)
            return CheckResult.Fail("Biểu đồ chưa có tiêu đề.", parameters.Text ?? "có tiêu đề", null);
        // A title without an overlay element reads as false, meaning above the chart.
        var overlay = ChartFacts.Flag(chart.ChartElement.Element(Xl.C + "title")?.Element(Xl.C + "overlay"));
        if (overlay != parameters.Overlay)
            return CheckResult.Fail(
                parameters.Overlay ? "Tiêu đề cần đặt chồng lên biểu đồ (Centered Overlay)."
                                   : "Tiêu đề cần đặt phía trên biểu đồ (Above Chart), không chồng lên vùng vẽ.",
                parameters.Overlay ? "chồng lên" : "phía trên",
                overlay ? "chồng lên" : "phía trên");
        var title = chart.TitleText;
        // With no required text, any title passes this step.
        return CheckResult.From(parameters.Text == null || TextMatcher.Matches(parameters.Text, title),
            "Biểu đồ có tiêu đề đúng yêu cầu.",
            $"Tiêu đề biểu đồ là \"{title}\", cần \"{parameters.Text}\".", parameters.Text ?? "có tiêu đề", title);
    }
}
