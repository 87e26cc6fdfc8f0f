using System.Globalization;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>
/// Turns the loose textual references in check parameters into concrete workbook objects.
/// Everything here throws <see cref="ExcelTargetMissingException"/> when the target is absent, so
/// the handlers can turn that into "Không đạt" uniformly.
/// </summary>
public static class ExcelLocate
{
    /// <summary>The sheet, or "Không tìm thấy trang tính '&lt;name&gt;'."</summary>
    public static ExcelWorksheet Worksheet(ExcelWorkbook workbook, string sheet)
    {
        var found = workbook.FindWorksheet(sheet);
        if (found is not null)
            return found;
        // A name that matches only a chart sheet gets its own message, so the student learns the
        // sheet exists but is the wrong kind.
        var chart = workbook.FindSheet(sheet);
        throw new ExcelTargetMissingException(chart is not null
            ? $"'{sheet}' là trang biểu đồ, không phải trang tính."
            : $"Không tìm thấy trang tính '{sheet}'.");
    }

    /// <summary>
    /// Resolves a table on a sheet: by 1-based index when the specifier is a bare number, otherwise
    /// by display name (case-insensitive) or internal name; null takes the sheet's only table.
    /// </summary>
    public static ExcelTable Table(ExcelWorksheet sheet, string? table)
    {
        var tables = sheet.Tables;
        if (table is null)
        {
            // No specifier with several tables is a fault in the check, not the submission, so it
            // raises CheckErrorException instead of a "Không đạt".
            return tables.Count switch
            {
                0 => throw new ExcelTargetMissingException($"Trang tính '{sheet.Name}' không còn bảng (table) nào."),
                1 => tables[0],
                _ => throw new CheckErrorException(
                    $"Trang tính '{sheet.Name}' có {tables.Count} bảng; check cần ghi rõ 'table'.")
            };
        }

        // Tables are numbered from the top-left corner, which can differ from document order,
        // so order by position before indexing.
        if (int.TryParse(table, NumberStyles.None, CultureInfo.InvariantCulture, out var index))
        {
            if (index < 1 || index > tables.Count)
                throw new ExcelTargetMissingException($"Trang tính '{sheet.Name}' không có bảng thứ {index}.");
            // NumberStyles.None rejects signs, spaces and separators, so "+1" or " 2" are looked
            // up as names instead; a parsed 0 or a number past the table count fails here rather
            // than in ElementAt.
            return tables.OrderBy(t => t.Ref.Start).ElementAt(index - 1);
        }

        // Display name is tried before internal name for each table, but the first table matching
        // either wins, so a display name equal to another table's internal name resolves in
        // document order.
        return tables.FirstOrDefault(t =>
                   t.DisplayName.Equals(table, StringComparison.OrdinalIgnoreCase) ||
                   t.Name.Equals(table, StringComparison.OrdinalIgnoreCase)) ??
               throw new ExcelTargetMissingException($"Không tìm thấy bảng '{table}' trên trang tính '{sheet.Name}'.");
    }

    public static ExcelTable Table(ExcelWorkbook workbook, TableParameters parameters, out ExcelWorksheet sheet)
    {
        sheet = Worksheet(workbook, parameters.Sheet);
        return Table(sheet, parameters.Table);
    }

    /// <summary>Column index by its header text, or "Bảng '&lt;x&gt;' không có cột '&lt;y&gt;'."</summary>
    public static int TableColumn(ExcelTable table, string header)
    {
        var index = table.ColumnIndex(header);
        if (index < 0)
            throw new ExcelTargetMissingException($"Bảng '{table.DisplayName}' không có cột '{header}'.");
        return index;
    }

    /// <summary>
    /// The charts narrowed by host sheet, alt text and title; then the one with the given index, or
    /// the only remaining chart when no index is given.
    /// </summary>
    public static ExcelChart Chart(ExcelWorkbook workbook, ChartParameters parameters)
    {
        IEnumerable<ExcelChart> charts = workbook.Charts;
        var where = new List<string>();
        if (parameters.Sheet is not null)
        {
            charts = charts.Where(c => ExcelWorkbook.SameSheetName(c.Host.Name, parameters.Sheet));
            where.Add($"trên trang '{parameters.Sheet}'");
        }

        if (parameters.AltText is not null)
        {
            charts = charts.Where(c => TextMatcher.Matches(parameters.AltText, c.AltText, null));
            where.Add($"có Alt Text \"{parameters.AltText}\"");
        }

        if (parameters.ChartTitle is not null)
        {
            charts = charts.Where(c =>
                TextMatcher.Matches(parameters.ChartTitle, c.TitleText, TextMatchOptions.Default with { IgnoreCase = true }));
            where.Add($"có tiêu đề \"{parameters.ChartTitle}\"");
        }

        // The filters are lazy; materialising once keeps the count and the lookup on the same set.
        var found = charts.ToList();
        // With no filters the criteria text is empty and the messages end with a bare space before
        // the period.
        var criteria = string.Join(", ", where);
        if (parameters.Chart is { } position)
        {
            // The position is compared with each chart's own Index, not with its place in the
            // filtered list, so narrowing by sheet or title never renumbers charts.
            return found.FirstOrDefault(c => c.Index == position) ??
                   throw new ExcelTargetMissingException($"Không tìm thấy biểu đồ thứ {position} {criteria}.");
        }

        // Several matches without a position also count as a check fault, as for tables.
        return found.Count switch
        {
            0 => throw new ExcelTargetMissingException($"Không tìm thấy biểu đồ {criteria}."),
            1 => found[0],
            _ => throw new CheckErrorException(
                $"Có {found.Count} biểu đồ {criteria}; check cần chỉ rõ 'chart' hoặc thêm điều kiện.")
        };
    }

    /// <summary>Joins up to <paramref name="shown"/> cell references and notes anything left over.</summary>
    public static string Cells(IReadOnlyCollection<CellRef> cells, int shown = 5)
    {
        var listed = cells.Take(shown);
        // With 7 cells and shown = 5 this gives the first five and "và 2 ô khác".
        return cells.Count > shown
            ? $"{string.Join(", ", listed)} và {cells.Count - shown} ô khác"
            : string.Join(", ", cells);
    }

    /// <summary>The formula tracer's window onto the open workbook.</summary>
    public static IFormulaSource FormulaSource(ExcelWorkbook workbook) => new WorkbookFormulaSource(workbook);

    private sealed class WorkbookFormulaSource : IFormulaSource
    {
        public WorkbookFormulaSource(ExcelWorkbook workbook) => _workbook = workbook;

        private readonly ExcelWorkbook _workbook;

        public CellValue Value(string sheet, CellRef cell)
        {
            // An unknown or absent sheet reads as #REF! so the tracer sees the same error Excel
            // would show rather than an exception.
            var worksheet = sheet is null ? null : _workbook.FindWorksheet(sheet);
            return worksheet is null ? CellValue.Error("#REF!") : worksheet.Value(cell);
        }

        public bool TryResolveName(string name, string? sheet, out QualifiedRef? reference)
        {
            reference = null;
            var definition = _workbook.FindName(name, sheet);
            // A defined name that exists but does not resolve to a range is reported as
            // unresolved, with the reference left null.
            return definition is not null && _workbook.TryResolveNameRange(definition, out reference);
        }
    }
}
