/*
 * Grades four table-layout properties in a Word document: cell spacing, column widths, a merged
 * row and evenly distributed row heights. Each check finds its table with WordLocate.Table, reads
 * WordprocessingML table, row and cell properties from the XML, and compares lengths in twips. It
 * returns a CheckResult with Vietnamese pass and fail messages plus expected and actual strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Calibration;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.Word;

[Check(ExamApp.Word, "table_cell_spacing")]
public sealed class TableCellSpacingCheck : WordCheck<TableCellSpacingParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TableCellSpacingParameters parameters)
    {
        WordTable table = WordLocate.Table(context.Document, parameters.Table);

        // The stored spacing is divided by this calibrated storedPerTyped factor before it is
        // compared with the typed target.
        double storedPerTyped = CalibrationTable.Load(ExamApp.Word, "table-cell-spacing").Get<double>("storedPerTyped");
        // If the table properties carry no tblCellSpacing, the first row-level exception (tblPrEx)
        // that has one is used.
        XElement? spacing = table.Properties?.Element(WordNames.W + "tblCellSpacing")
            ?? table.Rows.Select(r => r.Element(WordNames.W + "tblPrEx")?.Element(WordNames.W + "tblCellSpacing"))
                .FirstOrDefault(s => s is not null);
        // A spacing type other than null or dxa yields zero instead of a converted length.
        double spacingTwips = (WordNames.WAttr(spacing, "type") is null or "dxa" ? WordLengths.Attribute(spacing, "w") : 0) / storedPerTyped;
        string actual = spacing is null ? "không có" : WordLengths.Inches(spacingTwips);
        // The expected and found spacings must agree within 2 twips.
        return CheckResult.From(
            NumberMatcher.Matches(WordLengths.Twips(parameters.Spacing), spacingTwips, 2),
            $"Khoảng cách ô của bảng là {parameters.Spacing}.",
            spacing is null ? "Bảng chưa đặt khoảng cách giữa các ô." : $"Khoảng cách ô của bảng là {actual}, cần {parameters.Spacing}.",
            parameters.Spacing,
            actual);
    }
}

[Check(ExamApp.Word, "table_column_width")]
public sealed class TableColumnWidthCheck : WordCheck<TableColumnWidthParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TableColumnWidthParameters parameters)
    {
        WordTable table = WordLocate.Table(context.Document, parameters.Table);
        double target = WordLengths.Twips(parameters.Width);
        double tolerance = WordLengths.Twips(parameters.Tolerance);
        IReadOnlyList<double> widths = table.GridWidths;
        // Each cell width is divided by its span to give a per-column width. For example, a
        // 2880-twip cell spanning 2 columns counts as 1440. Widths of a type other than dxa are
        // skipped entirely.
        List<double> cells = table.Rows.SelectMany(WordTable.CellsOf)
            .Select(c => (Width: c.Element(WordNames.W + "tcPr")?.Element(WordNames.W + "tcW"),
                          Span: WordTables.Span(c)))
            .Where(c => WordNames.WAttr(c.Width, "type") is null or "dxa")
            .Select(c => WordLengths.Attribute(c.Width, "w") / c.Span)
            .ToList();

        string actual = string.Join(", ", widths.Select(WordLengths.Inches));
        // This finds the first grid or cell width outside the tolerance. NaN marks that every
        // width matched.
        double offender = widths.Concat(cells).FirstOrDefault(w => !NumberMatcher.Matches(target, w, tolerance), double.NaN);
        // A table with no grid columns fails even though no offender was found.
        bool passed = widths.Count > 0 && double.IsNaN(offender);

        return CheckResult.From(passed, $"Mọi cột rộng {parameters.Width}.",
            $"Có cột rộng {WordLengths.Inches(double.IsNaN(offender) ? 0 : offender)}, cần {parameters.Width}.",
            parameters.Width, actual);
    }
}

[Check(ExamApp.Word, "table_cells_merged")]
public sealed class TableCellsMergedCheck : WordCheck<TableCellsMergedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TableCellsMergedParameters parameters)
    {
        WordTable table = WordLocate.Table(context.Document, parameters.Table);
        XElement row = table.Rows.ElementAtOrDefault(parameters.Row - 1)
            ?? throw new WordTargetNotFoundException($"Bảng không có hàng {parameters.Row}.");
        // Cells whose legacy hMerge is "continue" are folded into the preceding cell, so only the
        // cells that start a merge are counted.
        List<XElement> cells = WordTable.CellsOf(row)
            .Where(c => c.Element(WordNames.W + "tcPr")?.Element(WordNames.W + "hMerge") is null
                        || WordNames.Val(c.Element(WordNames.W + "tcPr")?.Element(WordNames.W + "hMerge")) != "continue")
            .ToList();
        int columns = WordTables.ColumnCount(table);
        // Spans are summed over all physical cells, continuation cells included. In a 3-column
        // table, one cell with span 3 gives 3 and passes. A lone cell with span 2 gives 2 and
        // fails.
        int physicalSpan = cells.Count == 1 ? WordTable.CellsOf(row).Sum(WordTables.Span) : 0;
        bool passed = cells.Count == 1 && physicalSpan == columns;
        return CheckResult.From(passed, $"Hàng {parameters.Row} đã gộp thành một ô.",
            $"Hàng {parameters.Row} còn {cells.Count} ô.", "1 ô", $"{cells.Count} ô");
    }
}

[Check(ExamApp.Word, "table_rows_distributed")]
public sealed class TableRowsDistributedCheck : WordCheck<TableRowsDistributedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, TableRowsDistributedParameters parameters)
    {
        WordTable table = WordLocate.Table(context.Document, parameters.Table);
        // A row with no trHeight, or with hRule "auto", gets height 0.
        var heights = table.Rows
            .Select(r => r.Element(WordNames.W + "trPr")?.Element(WordNames.W + "trHeight"))
            .Select(h => h is null || WordNames.WAttr(h, "hRule") == "auto" ? 0 : WordLengths.Attribute(h, "val"))
            .ToList();
        string actual = string.Join(", ", heights.Select(h => h == 0 ? "tự động" : WordLengths.Inches(h)));
        // At least two rows are required, the first row must have an explicit height, and every
        // row must be within 1 twip of it. For example, 400, 401, 400 passes, but 400, 0 fails.
        bool passed = heights.Count > 1 && heights[0] > 0 && heights.All(h => Math.Abs(h - heights[0]) <= 1);
        return CheckResult.From(passed, "Các hàng đã cao bằng nhau.",
            "Các hàng chưa được phân phối đều chiều cao (Distribute Rows).", "bằng nhau", actual);
    }
}
