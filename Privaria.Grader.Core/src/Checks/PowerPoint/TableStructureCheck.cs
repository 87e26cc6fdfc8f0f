/*
 * Grades a table shape against optional row and column counts, expected cell texts and strings
 * that must be gone. It finds the table on the chosen slide and flattens each row into a list of
 * cell strings, with a cell's paragraphs joined by newlines. Every mismatch is added to one
 * problem list, so a single result reports them all.
 */
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
///     Quy mô (số dòng, số cột) và nội dung ô.
///     <para>Một trường không đặt thì bỏ qua. Dòng/cột chỉ số âm đếm lùi: -1 là ô cuối.</para>
///     <para>
///         <c>AbsentText</c>: chuỗi ghi ở đây vẫn còn sót ở đâu đó trong
///         bảng thì chấm lỗi.
///     </para>
/// </summary>
[Check(ExamApp.PowerPoint, "table_structure")]
internal sealed class TableStructureCheck : PptCheck<TableStructureParameters>
{
    protected override CheckResult Grade(PptContext context, TableStructureParameters parameters)
    {
        var slide = context.Slide(parameters.Slide);
        var table = context.Shape(slide, parameters.Shape ?? new ShapeSelector { Kind = ShapeKind.Table })
            .Element
            .Descendants(PptNs.A + "tbl")
            .FirstOrDefault();
        if (table is null)
        {
            throw new CheckFailedException($"{parameters.Shape?.Describe() ?? "Hình"} trên {slide} không phải bảng.");
        }

        var rows = table.Elements(PptNs.A + "tr")
            .Select(r => r.Elements(PptNs.A + "tc")
                .Select(c => string.Join("\n", c.Descendants(PptNs.A + "p").Select(PptShape.ParagraphText)))
                .ToList())
            .ToList();
        // Column count comes from the grid definitions, not from row cells, so it can differ from
        // how many cells a row holds.
        var columnCount = table.Element(PptNs.A + "tblGrid")?.Elements(PptNs.A + "gridCol").Count() ?? 0;

        var problems = new List<string>();
        if (parameters.Columns is { } columns && columnCount != columns)
        {
            problems.Add($"bảng có {columnCount} cột, cần {columns}");
        }

        if (parameters.Rows is { } tableRows && rows.Count != tableRows)
        {
            problems.Add($"bảng có {rows.Count} dòng, cần {tableRows}");
        }

        string? Cell(int row, int column)
        {
            // Indices are 1-based and negatives count back: with 4 rows, row -1 gives 4 + 1 - 1 =
            // 4, while row 0 or -5 falls outside 1..4 and yields null.
            row = row < 0 ? rows.Count + 1 + row : row;
            if (row is < 1 || row > rows.Count)
            {
                return null;
            }

            var line = rows[row - 1];
            // Columns resolve against this row's own cell count, so -1 is the last cell even in a
            // short row.
            column = column < 0 ? line.Count + 1 + column : column;
            return column is < 1 || column > line.Count ? null : line[column - 1];
        }

        foreach (var expected in parameters.Cells)
        {
            var actual = Cell(expected.Row, expected.Column);
            // A cell that does not exist counts as a mismatch and is shown as empty quotes.
            if (actual is null || !TextMatcher.Matches(expected.Text, actual, SlideSelector.Loose))
            {
                problems.Add($"ô ({expected.Row}, {expected.Column}) là \"{actual}\", cần \"{expected.Text}\"");
            }
        }

        var allCells = rows.SelectMany(x => x).ToList();
        // Each absent string is tested against every cell and reported once, however many cells
        // still contain it.
        problems.AddRange(parameters.AbsentText
            .Where(t => allCells.Any(x => TextMatcher.Contains(x, t, SlideSelector.Loose)))
            .Select(t => $"bảng vẫn còn \"{t}\""));

        // An unset count shows as "*" in the expected size.
        return CheckResult.From(
            problems.Count == 0,
            "Bảng đúng yêu cầu.",
            $"Bảng chưa đúng: {string.Join("; ", problems)}.",
            $"{parameters.Rows?.ToString() ?? "*"} × {parameters.Columns?.ToString() ?? "*"}",
            $"{rows.Count} × {columnCount}");
    }
}
