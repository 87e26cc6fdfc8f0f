/*
 * Grades Excel tasks by inspecting the submitted workbook: sheet layout, view and print settings,
 * hidden rows and columns, and the workbook theme. Each check is registered under a string key
 * through the Check attribute and gets its parameters typed through ExcelCheck. Each one builds a
 * CheckResult from a pass message, a fail message, an expected text and an actual text. The
 * shifted-cells check also loads the original exam workbook from the context and compares the two
 * cell by cell.
 */
using Privaria.Grader.Core.Engine;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>Các ô đã nhập có giữ đúng vị trí sau khi xóa vùng ô và dịch lên chưa.</summary>
[Check(ExamApp.Excel, "cells_shifted_up")]
public sealed class CellsShiftedUpCheck : ExcelCheck<CellsShiftedUpParameters>
{
    /// <summary>
    /// Rebuilds what the sheet should look like if the deleted range had been removed with the
    /// cells below moved up, then compares every cell of that area with the submitted sheet.
    /// </summary>
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context,
        CellsShiftedUpParameters parameters)
    {
        var edited = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        // The expected values come from the starting exam file, not the submission, so a sheet
        // missing from it is a problem with the exam itself.
        var original = ExcelWorkbook.StartOf(context).FindWorksheet(parameters.Sheet)
                       ?? throw new CheckErrorException(
                           $"Tệp đề gốc không có trang tính '{parameters.Sheet}'.");

        var deleted = parameters.ParsedRange;
        var rows = deleted.Rows;
        // When Through is not given, the area ends at the lowest non-empty original cell in the
        // deleted columns at or below the range start. If no such cell exists, it ends at the
        // range's own last row.
        var last = parameters.Through
                   ?? original.NonEmptyCells().Where(c => c.Ref.Column >= deleted.Start.Column &&
                                                          c.Ref.Column <= deleted.End.Column &&
                                                          c.Ref.Row >= deleted.Start.Row)
                       .Select(c => c.Ref.Row).DefaultIfEmpty(deleted.End.Row).Max();

        var failures = new List<CellRef>();

        for (var row = deleted.Start.Row; row <= last; row++)
        {
            for (var column = deleted.Start.Column; column <= deleted.End.Column; column++)
            {
                // Example: deleting A2:B3 (rows = 2) with last = 6 means A2 should now hold
                // original A4, and A3 should hold A5. A5 and A6 should be blank, because 7 and 8
                // are past last.
                var cell = new CellRef(row, column);
                // Các dòng cuối không còn ô nào dịch lên tới nên phải trống.
                var expected = row + rows <= last ? original.Value(new CellRef(row + rows, column))
                    : CellValue.Blank;
                var actual = edited.Value(cell);
                if (!SameValue(expected, actual)) failures.Add(cell);
            }
        }

        // Ô ở cột sát hai bên vùng đã xóa phải giữ nguyên như bản gốc.
        var stale = original.NonEmptyCells()
            .Where(c => c.Ref.Row >= deleted.Start.Row && c.Ref.Row <= last &&
                        (c.Ref.Column == deleted.Start.Column - 1 ||
                         c.Ref.Column == deleted.End.Column + 1))
            .Where(c => !SameValue(c.Value, edited.Value(c.Ref)))
            .Select(c => c.Ref).ToList();
        // Only cells that were non-empty in the original neighbouring columns are compared, so a
        // value newly typed into an empty neighbour is not flagged. These failures are listed
        // after the in-range ones.
        failures.AddRange(stale);

        // The list of failing cells goes into both the fail message and the actual text. When
        // nothing failed, the actual text repeats the expected one.
        return CheckResult.From(failures.Count == 0,
            $"Đã xóa {parameters.Range} và dịch các ô bên dưới lên đúng vị trí.",
            $"Các ô chưa được dịch lên đúng (sai ở {ExcelLocate.Cells(failures)}).",
            "đã dịch lên", failures.Count == 0 ? "đã dịch lên" : $"sai ở {ExcelLocate.Cells(failures)}");
    }

    /// <summary>Giá trị so sánh được theo kiểu: số bằng số, chuỗi bằng chuỗi.</summary>
    internal static bool SameValue(CellValue a, CellValue b) =>
        a.IsEmpty && b.IsEmpty ? true :
        a.Kind != b.Kind ? false :
        a.Kind == CellValueKind.Number ? NumberMatcher.Matches(a.Number, b.Number) :
        a.Text == b.Text && a.Number.Equals(b.Number);
}

/// <summary>Có cố định dòng/cột không (Freeze Panes).</summary>
[Check(ExamApp.Excel, "freeze_panes")]
public sealed class FreezePanesCheck : ExcelCheck<FreezePanesParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, FreezePanesParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        var pane = sheet.SheetView?.Element(Xl.Main + "pane");
        // Only the frozen and frozenSplit pane states count as frozen; a plain split pane with the
        // same counts still fails.
        var frozen = pane?.Attribute("state")?.Value is "frozen" or "frozenSplit";
        // A missing pane or attribute reads as 0. Any fractional value is truncated by the int
        // cast.
        int Get(string name) => (int)(Xl.Double(pane?.Attribute(name)?.Value) ?? 0);
        var rows = Get("ySplit");
        var columns = Get("xSplit");
        var actual = frozen ? Describe(rows, columns) : "chưa cố định";
        // The row and column counts must both match exactly, so freezing extra rows fails just
        // like freezing none.
        return CheckResult.From(frozen && rows == parameters.YSplit && columns == parameters.XSplit,
            $"Đã cố định {Describe(parameters.YSplit, parameters.XSplit)} trên '{sheet.Name}'.",
            frozen ? $"Đang cố định {actual}, cần {Describe(parameters.YSplit, parameters.XSplit)}."
                : $"Trang tính '{sheet.Name}' chưa cố định dòng/cột (Freeze Panes).",
            Describe(parameters.YSplit, parameters.XSplit), actual);

        static string Describe(int rows, int columns) => $"{rows} dòng, {columns} cột";
    }
}

/// <summary>Vùng in của trang tính (Print Area chính là Defined Name "Print_Area").</summary>
[Check(ExamApp.Excel, "print_area")]
public sealed class PrintAreaCheck : ExcelCheck<PrintAreaParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, PrintAreaParameters parameters)
    {
        var sheet = workbook.FindSheet(parameters.Sheet)
                    ?? throw new ExcelTargetMissingException($"Không tìm thấy trang tính '{parameters.Sheet}'.");
        // The print area is searched only among names scoped to this sheet's index. A print area
        // defined for another sheet does not count.
        var definedName = workbook.DefinedNames
            .FirstOrDefault(n => n.IsPrintArea && n.LocalSheetIndex == sheet.Index);
        if (definedName is null)
            return CheckResult.Fail($"Trang tính '{sheet.Name}' chưa đặt vùng in (Print Area).", parameters.Range);
        // The expected ranges are sorted so the comparison does not depend on the order in which
        // the parts are written.
        var expectedRanges = parameters.Range.Split(',').Select(RangeRef.Parse)
            .OrderBy(r => r.Start).ThenBy(r => r.End).ToList();
        // Each comma-separated part of the defined name must parse and either carry no sheet name
        // or name this same sheet; otherwise it becomes null.
        var parsedParts = definedName.Text.Split(',').Select(part => QualifiedRef.TryParse(part, out var qualified)
                && (qualified.Sheet is null
                    || ExcelWorkbook.SameSheetName(qualified.Sheet, sheet.Name))
            ? qualified.Range
            : (RangeRef?)null).ToList();
        // Any null part fails the match. Otherwise both lists are compared sorted, so
        // "A1:B2,D1:D5" matches parts stored as D1:D5 then A1:B2, while an extra or missing part
        // fails.
        var matches = parsedParts.All(range => range is not null)
            && parsedParts.Select(range => range!.Value).OrderBy(r => r.Start).ThenBy(r => r.End)
                .SequenceEqual(expectedRanges);
        return CheckResult.From(matches,
            $"Vùng in của '{sheet.Name}' là {parameters.Range}.",
            $"Vùng in của '{sheet.Name}' đang là {definedName.Text}, cần {parameters.Range}.",
            parameters.Range, definedName.Text);
    }
}

/// <summary>Trang tính có hiện công thức không.</summary>
[Check(ExamApp.Excel, "show_formulas")]
public sealed class ShowFormulasCheck : ExcelCheck<ShowFormulasParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ShowFormulasParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);
        // Xl.IsTrue interprets the showFormulas attribute, so a sheet with no sheet view or no
        // attribute is judged by how Xl.IsTrue treats a null value.
        var show = Xl.IsTrue(sheet.SheetView?.Attribute("showFormulas")?.Value);
        string Describe(bool value) => value ? "hiện công thức" : "hiện giá trị";
        return CheckResult.From(show == parameters.Value,
            $"Trang tính '{sheet.Name}' {Describe(parameters.Value)}.",
            $"Trang tính '{sheet.Name}' đang {Describe(show)}, cần {Describe(parameters.Value)}.",
            Describe(parameters.Value), Describe(show));
    }
}

/// <summary>Không còn hàng/cột nào ẩn trong các trang tính.</summary>
[Check(ExamApp.Excel, "no_hidden_rows_cols")]
public sealed class NoHiddenRowsColsCheck : ExcelCheck<NoHiddenRowsColsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, NoHiddenRowsColsParameters parameters)
    {
        // A null Sheets list means every worksheet is checked. Otherwise only the listed sheets
        // are checked, in the given order.
        IEnumerable<ExcelWorksheet> sheets = parameters.Sheets is null
            ? workbook.Worksheets
            : parameters.Sheets.Select(s => ExcelLocate.Worksheet(workbook, s));
        var hidden = new List<string>();
        foreach (var sheet in sheets)
        {
            hidden.AddRange(sheet.HiddenRows.Order().Select(r => $"'{sheet.Name}' dòng {r}"));
            // A column entry covers the span Min to Max, so one hidden span is reported once, as
            // for example "C:E", and a single column without a colon.
            hidden.AddRange(sheet.Columns.Where(c => c.Hidden).Select(c =>
                $"'{sheet.Name}' cột {CellRef.ColumnName(c.Min)}{(c.Max > c.Min ? $":{CellRef.ColumnName(c.Max)}" : "")}"));
        }

        // At most five hidden items are shown, with an ellipsis in the fail message when there are
        // more.
        return CheckResult.From(hidden.Count == 0,
            "Sổ làm việc không còn hàng hoặc cột ẩn.",
            $"Vẫn còn hàng/cột ẩn: {string.Join("; ", hidden.Take(5))}{(hidden.Count > 5 ? "…" : "")}.",
            "không còn hàng/cột ẩn", hidden.Count == 0 ? "không còn hàng/cột ẩn" : string.Join("; ", hidden.Take(5)));
    }
}

/// <summary>Sổ làm việc đang dùng theme nào.</summary>
[Check(ExamApp.Excel, "theme_is")]
public sealed class ThemeIsCheck : ExcelCheck<ThemeIsParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, ThemeIsParameters parameters)
    {
        var actual = workbook.ThemeName;
        // The theme name is compared with the default text options, except that letter case is
        // ignored.
        var matches = TextMatcher.Matches(parameters.Name, actual, TextMatchOptions.Default with { IgnoreCase = true });
        return CheckResult.From(matches,
            $"Sổ làm việc dùng theme {parameters.Name}.",
            $"Sổ làm việc đang dùng theme '{actual}', chưa phải {parameters.Name}.",
            parameters.Name, actual);
    }
}
