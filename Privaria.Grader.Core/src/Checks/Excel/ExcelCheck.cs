namespace Privaria.Grader.Core.Checks.Excel;

using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Opc;

/// <summary>
/// The base of a check that grades an .xlsx submission. The workbook is opened from
/// the context as the typed read model; subclasses implement <see cref="Grade"/>
/// against that model.
/// </summary>
/// <remarks>A target that is not in the workbook fails the check; a formula whose expected
/// value cannot be computed is a check error.</remarks>
public abstract class ExcelCheck<TParameters> : ICheck<TParameters>
	where TParameters : class
{
	protected abstract CheckResult Grade(ExcelWorkbook workbook, CheckContext context,
		TParameters parameters);

	public CheckResult Evaluate(CheckContext context, TParameters parameters)
	{
		try
		{
			// The workbook is opened inside the try, so a target found missing while opening also
			// becomes a failed check rather than an error.
			return Grade(ExcelWorkbook.Of(context), context, parameters);
		}
		catch (ExcelTargetMissingException missing)
		{
			// A missing target is the submission's fault and is graded as a fail with the
			// exception's message shown to the candidate.
			return CheckResult.Fail(missing.Message);
		}
		catch (FormulaNotSupportedException unsupported)
		{
			// An unsupported formula means the expected value cannot be known, so it surfaces as a
			// check error instead of a wrong pass or fail.
			throw new CheckErrorException(
				"Không tính được giá trị kỳ vọng: " + unsupported.Message + ".", unsupported);
		}
	}
}

/// <summary>The submission does not carry what the parameters target: a sheet that does
/// not exist, a cell outside the dimensions, a color the sheet does not use, a table not
/// on the named grid, a chart that is not there. The check fails with this message.</summary>
public sealed class ExcelTargetMissingException : Exception
{
	public ExcelTargetMissingException(string message) : base(message) { }
}
