/*
 * Passes only when every cell in the range has a formula that meets each required function entry,
 * and reports all failing cells together.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Excel;

[Check(ExamApp.Excel, "formula_uses_function")]
public sealed class FormulaUsesFunctionCheck : ExcelCheck<FormulaUsesFunctionParameters>
{
    protected override CheckResult Grade(ExcelWorkbook workbook, CheckContext context, FormulaUsesFunctionParameters parameters)
    {
        var sheet = ExcelLocate.Worksheet(workbook, parameters.Sheet);

        // Each entry is a name, or alternatives separated by '|', any one of which is accepted.
        var required = parameters.Functions
            .Select(f => f.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            .ToList();

        var missing = new List<CellRef>();
        foreach (var cell in parameters.ParsedRange.Cells())
        {
            var formula = sheet.Cell(cell)?.Formula;
            var used = formula?.Functions.ToHashSet(StringComparer.OrdinalIgnoreCase) ?? [];
            // Entries are all required, and alternatives within an entry are interchangeable;
            // names match regardless of case. With entries SUM|SUMIF and &, a cell whose formula
            // uses SUMIF and the & operator passes. An & alternative is checked as an operator
            // because it is not a function name. A cell with no formula always fails.
            if (formula is null || !required.All(any => any.Any(f => f == "&" ? formula.HasOperator("&") : used.Contains(f))))
                missing.Add(cell);
        }

        var needed = string.Join(", ", parameters.Functions);
        return CheckResult.From(
            missing.Count == 0,
            $"Công thức trong {parameters.Range} dùng {needed}.",
            $"Ô {ExcelLocate.Cells(missing)} chưa có công thức dùng {needed}.",
            needed,
            missing.Count == 0 ? needed : $"sai ở {ExcelLocate.Cells(missing)}");
    }
}
