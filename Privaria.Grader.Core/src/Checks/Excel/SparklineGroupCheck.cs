using System.Collections.Generic;
using System.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Nhóm sparkline - Excel.
///
/// Mỗi cell có sparkline thuộc đúng nhóm (line/column/win-loss) và trỏ đúng dữ
/// liệu. Sparkline là mini-chart nhỏ đặt trong cell, không phải object.
/// </summary>
[Check(ExamApp.Excel, "sparkline_group")]
public sealed class SparklineGroupCheck : ExcelCheck<SparklineGroupParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, SparklineGroupParameters parameters)
    {
        var worksheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        // The return value is ignored; if Source fails to parse, source is left at its default
        // value.
        QualifiedRef.TryParse(parameters.Source, out var source);

        // Chấm một khoảng (vd. A1:A2): mỗi ô phải có sparkline của chính ô
        // tương ứng, trỏ đúng dữ liệu của nó, và thuộc đúng loại được hỏi.
        var range = parameters.ParsedRange;

        // Any kind other than Line or Column is treated as win/loss, which the file stores as
        // "stacked".
        var wantedType = parameters.Kind switch
        {
            SparklineType.Line => "line",
            SparklineType.Column => "column",
            _ => "stacked"
        };

        // Tách về từng (group, sparkline) vì một group có thể gồm nhiều ô.
        var all = worksheet.SparklineGroups
            .SelectMany(g => g.Sparklines.Select(s => (Group: g, Sparkline: s)))
            .ToList();

        // Mọi ô được hỏi đều phải có sparkline; ô không có sparkline bị tính là sai.
        var mismatched = new List<CellRef>();
        var cells = range.Cells().ToList();
        for (var i = 0; i < cells.Count; i++)
        {
            // The expected data shifts by one step per target cell. For a single-column range such
            // as E2:E4 and source B2:D4, cell i reads row 2+i, columns B..D. For any other shape
            // it reads column B+i, rows 2..4. A single target cell reads the whole source.
            var expected = range.IsSingleCell ? source.Range
                : range.Columns == 1
                ? new RangeRef(new CellRef(source.Range.Start.Row + i, source.Range.Start.Column),
                               new CellRef(source.Range.Start.Row + i, source.Range.End.Column))
                : new RangeRef(new CellRef(source.Range.Start.Row, source.Range.Start.Column + i),
                               new CellRef(source.Range.End.Row, source.Range.Start.Column + i));

            // Only the first sparkline found at the cell is graded, so duplicates elsewhere are
            // not examined.
            var hit = all.FirstOrDefault(s => s.Sparkline.Location == cells[i]);
            var right = hit.Sparkline?.Source is { } data
                        && hit.Group.Type == wantedType
                        && data.Range == expected
                        && ExcelWorkbook.SameSheetName(data.Sheet ?? worksheet.Name, source.Sheet ?? worksheet.Name);

            if (!right) mismatched.Add(cells[i]);
        }

        var label = parameters.Kind switch
        {
            SparklineType.Line => "Line",
            SparklineType.Column => "Column",
            _ => "Win/Loss"
        };

        return CheckResult.From(
            mismatched.Count == 0,
            $"Các ô {parameters.Range} có sparkline {label} đúng dữ liệu.",
            $"Ô {ExcelLocate.Cells(mismatched, 5)} chưa có sparkline {label} lấy dữ liệu đúng.",
            "sparkline " + label,
            mismatched.Count == 0 ? "sparkline " + label : "sai ở " + ExcelLocate.Cells(mismatched, 5));
    }
}
