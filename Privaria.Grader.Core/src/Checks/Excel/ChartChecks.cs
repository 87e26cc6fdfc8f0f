using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// A chart's source data, named as <c>Sheet!A1:C5</c>. The series' bound values (and, when given, its
/// category range) are compared through <see cref="ChartFacts.SameRef"/>, with the data sheet used for
/// references that name no sheet.
/// </summary>
[Check(ExamApp.Excel, "chart_data_range")]
public sealed class ChartDataRangeCheck : ExcelCheck<ChartDataRangeParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartDataRangeParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        // The data sheet is the one the parameters name; otherwise an embedded chart's own host sheet.
        // A chart sheet gets none unless the parameters name one.
        var dataSheet = parameters.DataSheet ?? (chart.OnChartsheet ? null : chart.Host.Name);

        var series = chart.Series;
        // Series are paired with the expected ranges by position, so the same ranges in a
        // different series order fail. The count test is needed because Zip stops at the shorter
        // list: three series against two ranges would otherwise pass on the first two.
        var valuesOk = series.Count == parameters.Values.Count
                       && series.Zip(parameters.Values).All(pair =>
                              ChartFacts.SameRef(pair.First.ValuesRef, pair.Second, dataSheet));
        // One category range is expected for every series. A series whose own category reference
        // differs fails the whole check even when its values are right.
        var categoriesOk = parameters.Categories == null
                           || series.All(item => ChartFacts.SameRef(item.CategoriesRef, parameters.Categories, dataSheet));

        // The actual text joins each series' values and categories with " / ", series separated by
        // "; ", so it mirrors the layout of the wanted text below.
        var actual = string.Join("; ", series.Select(item =>
            item.ValuesRef + (item.CategoriesRef == null ? "" : " / " + item.CategoriesRef)));
        var wanted = string.Join("; ", parameters.Values)
                     + (parameters.Categories == null ? "" : " / " + parameters.Categories);
        return CheckResult.From(valuesOk && categoriesOk, "Vùng dữ liệu của biểu đồ đúng yêu cầu.",
            $"Vùng dữ liệu của biểu đồ là {actual}, cần {wanted}.",
            wanted, actual);
    }
}

/// <summary>
/// A chart sheet named <c>Sheet!Name</c>, holding the chart that was moved to it from <c>From!Values</c>. The sheet
/// check keeps a chart sheet distinct from a worksheet, so "a chart sheet exists" never passes for an arbitrary
/// worksheet.
/// </summary>
[Check(ExamApp.Excel, "chart_on_chartsheet")]
public sealed class ChartOnChartsheetCheck : ExcelCheck<ChartOnChartsheetParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartOnChartsheetParameters parameters)
    {
        var sheet = workbook.FindSheet(parameters.Sheet);
        if (sheet == null || !sheet.IsChartsheet)
        {
            return CheckResult.Fail(
                sheet == null ? $"Chưa có trang biểu đồ (chart sheet) tên '{parameters.Sheet}'." : $"'{sheet.Name}' là trang tính thường, chưa phải trang biểu đồ.",
                parameters.Sheet, sheet?.Name);
        }
        // Match sheet names exactly: an exam that asks for chart sheet "Summary" must not pass a workbook
        // that named it "summary".
        if (!string.Equals(sheet.Name.Trim(), parameters.Sheet.Trim(), StringComparison.Ordinal))
        {
            return CheckResult.Fail($"Trang biểu đồ tên '{sheet.Name}', cần đúng '{parameters.Sheet}'.",
                parameters.Sheet, sheet.Name);
        }

        // Charts are matched to this sheet by their Host. Charts on other sheets, including a copy
        // left behind, are handled below.
        var chartsHere = workbook.Charts.Where(item => item.Host == sheet).ToList();
        var dataSheet = parameters.From;
        // An empty chart sheet always fails. When Values is given, at least one chart on the sheet
        // must carry those series. With no From, HasSeries gets a null data sheet.
        if (chartsHere.Count == 0
            || (parameters.Values != null && !chartsHere.Any(chart => ChartFacts.HasSeries(chart, dataSheet, parameters.Values!, null))))
        {
            return CheckResult.Fail($"Trang biểu đồ '{sheet.Name}' không chứa biểu đồ cần chuyển.",
                parameters.Values, null);
        }

        // A copy leaves the original embedded chart on the source worksheet. This looks for an
        // embedded chart on From with the same series, so Move passes and Copy fails. It is
        // skipped when From or Values is not given.
        var stayed = parameters.From != null && parameters.Values != null
                     && workbook.Charts.Any(chart => !chart.OnChartsheet
                                                     && ExcelWorkbook.SameSheetName(chart.Host.Name, parameters.From)
                                                     && ChartFacts.HasSeries(chart, parameters.From, parameters.Values!, null));
        return stayed
            ? CheckResult.Fail($"Biểu đồ vẫn còn trên trang tính '{parameters.From}'; cần di chuyển (Move Chart), không sao chép.",
                "đã di chuyển", "vẫn còn")
            : CheckResult.Pass($"Biểu đồ đã được chuyển sang trang biểu đồ '{sheet.Name}'.", parameters.Sheet, sheet.Name);
    }
}

/// <summary>
/// The chart's Alt Text against a phrase, by the <see cref="TextMatcher"/>'s comparison.
/// </summary>
[Check(ExamApp.Excel, "chart_alt_text")]
public sealed class ChartAltTextCheck : ExcelCheck<ChartAltTextParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartAltTextParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        return CheckResult.From(TextMatcher.Matches(parameters.Text, chart.AltText),
            "Alt Text của biểu đồ đúng.",
            string.IsNullOrEmpty(chart.AltText)
                ? "Biểu đồ chưa có Alt Text."
                : $"Alt Text của biểu đồ là \"{chart.AltText}\", cần \"{parameters.Text}\".",
            parameters.Text, chart.AltText);
    }
}

/// <summary>
/// The title on the chosen axis, read from its <c>c:title/c:tx</c>.
/// </summary>
[Check(ExamApp.Excel, "chart_axis_title")]
public sealed class ChartAxisTitleCheck : ExcelCheck<ChartAxisTitleParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartAxisTitleParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        // Any axis choice other than Value reads the category axis. A missing axis or title gives
        // a null title, which gets the "no title" message.
        var axis = parameters.Axis == ChartAxis.Value ? chart.ValueAxis : chart.CategoryAxis;
        var title = ExcelChart.TextOf(axis?.Element(Xl.C + "title")?.Element(Xl.C + "tx"));
        return CheckResult.From(TextMatcher.Matches(parameters.Text, title),
            $"Tiêu đề trục là \"{parameters.Text}\".",
            title == null ? "Trục chưa có tiêu đề." : $"Tiêu đề trục là \"{title}\", cần \"{parameters.Text}\".",
            parameters.Text, title);
    }
}

/// <summary>
/// Whether the data table is shown, and whether its legend-key squares appear next to each row, as set by
/// <c>showKeys</c> on the chart's data table.
/// </summary>
[Check(ExamApp.Excel, "chart_data_table")]
public sealed class ChartDataTableCheck : ExcelCheck<ChartDataTableParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartDataTableParameters parameters)
    {
        var dataTable = ExcelLocate.Chart(workbook, parameters).DataTable;
        string Describe(bool keys) => keys ? "bảng dữ liệu có khóa chú giải" : "bảng dữ liệu không có khóa chú giải";

        // With no data table at all the check fails whatever ShowKeys asks for. The actual value
        // is left unset.
        if (dataTable == null)
            return CheckResult.Fail("Biểu đồ chưa hiển thị bảng dữ liệu (Data Table).", Describe(parameters.ShowKeys));

        // showKeys is read through Flag whether or not the element is present, so what an absent
        // element means depends on Flag.
        var hasKeys = ChartFacts.Flag(dataTable.Element(Xl.C + "showKeys"));
        return CheckResult.From(hasKeys == parameters.ShowKeys, $"Biểu đồ hiển thị {Describe(parameters.ShowKeys)}.",
            $"Biểu đồ đang hiển thị {Describe(hasKeys)}, cần {Describe(parameters.ShowKeys)}.",
            Describe(parameters.ShowKeys), Describe(hasKeys));
    }
}

/// <summary>
/// The chart has no legend.
/// </summary>
[Check(ExamApp.Excel, "chart_legend_absent")]
public sealed class ChartLegendAbsentCheck : ExcelCheck<ChartParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        // The legend only has to be absent. No legend position or formatting is looked at.
        return CheckResult.From(chart.Legend == null, "Biểu đồ không còn chú giải (legend).",
            "Biểu đồ vẫn còn chú giải (legend).",
            "không có legend", chart.Legend == null ? "không có legend" : "có legend");
    }
}

/// <summary>
/// The data labels are the series' values, carrying no other information when only values are asked for,
/// and — when positioned — sitting at the named position. Every series is checked.
/// </summary>
[Check(ExamApp.Excel, "chart_data_labels")]
public sealed class ChartDataLabelsCheck : ExcelCheck<ChartDataLabelsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartDataLabelsParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        var problems = new List<string>();

        foreach (var group in chart.Groups)
        {
            foreach (var ser in group.Elements(Xl.C + "ser"))
            {
                var name = ExcelChart.TextOf(ser.Element(Xl.C + "tx")) ?? "chuỗi";
                var labels = ChartFacts.Labels(group, ser);
                if (!labels.ShowValue)
                {
                    problems.Add($"'{name}' chưa hiện giá trị");
                    // A series that shows no values gets one problem only. Its other-info and
                    // position checks are skipped so they do not add noise.
                    continue;
                }
                // ShowOther counts only when OnlyValue is requested. Otherwise extra label content
                // such as category names is allowed.
                if (parameters.OnlyValue && labels.ShowOther)
                    problems.Add($"'{name}' hiện thêm thông tin ngoài giá trị");

                // A series with no explicit position takes its group's default. A default position
                // counts as a match when it equals the requested one. If both are null, the
                // mismatch message prints "mặc định".
                var position = labels.Position ?? ChartFacts.DefaultLabelPosition(group);
                if (parameters.Position != null && !string.Equals(position, parameters.Position, StringComparison.OrdinalIgnoreCase))
                    problems.Add($"'{name}' đặt nhãn ở {position ?? "mặc định"}");
            }
        }
        // Without this line a chart with no series would leave problems empty and pass, since the
        // loops above add nothing.
        if (chart.Groups.All(group => !group.Elements(Xl.C + "ser").Any()))
            problems.Add("biểu đồ không có chuỗi dữ liệu");

        var wanted = "nhãn giá trị" + (parameters.Position == null ? "" : $" ở {parameters.Position}");
        return CheckResult.From(problems.Count == 0, $"Biểu đồ hiện {wanted}.",
            "Nhãn dữ liệu chưa đúng: " + string.Join("; ", problems) + ".",
            wanted, problems.Count == 0 ? wanted : string.Join("; ", problems));
    }
}
