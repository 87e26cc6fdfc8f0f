using Privaria.Grader.Core.Checks;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Exam.Package;
using System;
using System.Linq;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Every column in a range has the required width, within a tolerance. A column without a
/// <c>customWidth</c> flag keeps the default width and fails.
/// </summary>
[Check(ExamApp.Excel, "column_width_equals")]
public sealed class ColumnWidthEqualsCheck : ExcelCheck<ColumnWidthEqualsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ColumnWidthEqualsParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var range = RangeRef.Parse(parameters.Columns);
        var wide = new List<(string Column, string Actual)>();
        for (int column = range.Start.Column; column <= range.End.Column; column++)
        {
            var info = sheet.Column(column);
            // A column with no width of its own yields null and is reported as the default width.
            double? points = info?.Width.HasValue == true ? Units.ExcelColumnCharacters(info.Width!.Value) : null;
            // Default width carries no customWidth flag.
            bool ok = info is { CustomWidth: true } && points.HasValue && Math.Abs(points.Value - parameters.Width) <= parameters.Tolerance;
            if (!ok) wide.Add((CellRef.ColumnName(column), points.HasValue ? NumberMatcher.Format(points.Value) : "mặc định"));
        }
        string want = NumberMatcher.Format(parameters.Width);
        return CheckResult.From(wide.Count == 0,
            $"Cột {parameters.Columns} rộng {want}.",
            $"Cột {string.Join(", ", wide.Select(w => w.Column))} chưa rộng đúng {want} (hiện {wide.FirstOrDefault().Actual}).",
            want, wide.Count == 0 ? want : wide[0].Actual);
    }
}

/// <summary>
/// The sheet carries a chart of the right kind whose series read the right values.
/// Optionally checks that the chart is placed to the right of or below its anchor region.
/// </summary>
[Check(ExamApp.Excel, "chart_exists")]
public sealed class ChartExistsCheck : ExcelCheck<ChartExistsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartExistsParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var onSheet = workbook.Charts.Where(c => c.Host == sheet.Entry).ToList();
        string wanted = Describe(parameters);
        if (onSheet.Count == 0)
            return CheckResult.Fail($"Trang tính '{sheet.Name}' chưa có biểu đồ.", wanted);
        var right = onSheet.Where(c => KindMatches(c, parameters)).ToList();
        if (right.Count == 0)
        {
            string found = string.Join(", ", onSheet.Select(ChartFacts.Describe));
            return CheckResult.Fail($"Biểu đồ trên '{sheet.Name}' là {found}, chưa phải {wanted}.", wanted, found);
        }
        // Only charts that already passed the kind test are checked for data, and the data failure
        // reports the first of them.
        var withData = right.Where(c => ChartFacts.HasSeries(c, sheet.Name, parameters.Values, parameters.Categories)).ToList();
        if (withData.Count == 0)
            return CheckResult.Fail($"Biểu đồ {ChartFacts.Describe(right[0])} chưa lấy đúng dữ liệu {parameters.Values}"
                + (parameters.Categories is null ? "" : $" với nhãn {parameters.Categories}") + ".",
                parameters.Values, string.Join("; ", right[0].Series.Select(s => s.ValuesRef)));
        if (parameters.Placement is { } placement)
        {
            // Placement is checked against the anchor region the chart must be set beside.
            var anchor = Anchor(workbook, sheet, parameters);
            // A chart counts as placed when its top-left anchor cell starts at or past the anchor
            // region's last column (Right) or last row (otherwise); touching the region's edge is
            // accepted, so with an anchor of A1:D10 a chart starting in column D passes for Right.
            // From is 0-based and the anchor 1-based, hence the + 1.
            var placed = withData.Where(c => c.From is { } f
                && (placement == ChartPlacement.Right ? f.Column + 1 >= anchor.End.Column : f.Row + 1 >= anchor.End.Row)).ToList();
            if (placed.Count == 0)
            {
                string where = placement == ChartPlacement.Right ? "bên phải" : "bên dưới";
                return CheckResult.Fail($"Biểu đồ chưa được đặt {where} vùng {anchor}.",
                    where, "vị trí khác");
            }
        }
        return CheckResult.Pass($"Đã có biểu đồ {wanted} đúng dữ liệu trên '{sheet.Name}'.", wanted, wanted);
    }

    private static bool KindMatches(ExcelChart chart, ChartExistsParameters parameters) => chart.Groups.Any(g =>
        ExcelChart.KindOf(g).Equals(parameters.Kind, StringComparison.OrdinalIgnoreCase)
        && (parameters.ThreeD is not { } also || g.Name.LocalName.Contains("3D", StringComparison.Ordinal) == also)
        && (parameters.Grouping is null || string.Equals(g.Element(Xl.C + "grouping")?.Attribute("val")?.Value ?? "clustered", parameters.Grouping, StringComparison.OrdinalIgnoreCase)));

    // The region a chart is expected beside: the region declared via chart_exists.of,
    // else the table that contains the values range, else the values range.
    private static RangeRef Anchor(ExcelWorkbook workbook, ExcelWorksheet sheet, ChartExistsParameters parameters)
    {
        // A malformed "of" reference is not rejected here: the TryParse result is ignored and the
        // default range is used as the anchor.
        if (parameters.Of is { } of) { QualifiedRef.TryParse(of, out var r); return r.Range; }
        QualifiedRef.TryParse(parameters.Values, out var values);
        // The first table whose range contains the whole values range wins; with no such table the
        // values range itself is the anchor.
        return sheet.Tables.FirstOrDefault(t => t.Ref.Contains(values.Range))?.Ref ?? values.Range;
    }

    private static string Describe(ChartExistsParameters p) =>
        p.Kind + (p.ThreeD == true ? " 3-D" : "") + (p.Grouping is null ? "" : " " + p.Grouping);
}

/// <summary>
/// The student switched row/column data roles: matching the chart's series to the expected
/// names IN ORDER catches both a role swap and a different chart.
/// </summary>
[Check(ExamApp.Excel, "chart_series_orientation")]
public sealed class ChartSeriesOrientationCheck : ExcelCheck<ChartSeriesOrientationParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ChartSeriesOrientationParameters parameters)
    {
        var chart = ExcelLocate.Chart(workbook, parameters);
        // An unnamed series becomes an empty string so it can be matched and listed without nulls.
        var names = chart.Series.Select(s => s.Name ?? "").ToList();
        // The counts are compared first because Zip stops at the shorter list, which would
        // otherwise let a chart with extra or missing series pass.
        bool ok = names.Count == parameters.Series.Count
                  && names.Zip(parameters.Series).All(p => TextMatcher.Matches(p.Second, p.First));
        return CheckResult.From(ok, "Biểu đồ đã đổi hàng/cột đúng: các chuỗi dữ liệu đúng yêu cầu.",
            $"Biểu đồ đang có {names.Count} chuỗi ({string.Join(", ", names)}), cần {parameters.Series.Count} chuỗi ({string.Join(", ", parameters.Series)}).",
            string.Join(", ", parameters.Series), string.Join(", ", names));
    }
}
