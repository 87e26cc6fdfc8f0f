/*
 * Two PowerPoint checks. The first compares the print options in the live snapshot with whichever
 * copies, collate and output values the parameters give, and lists every mismatch. The second
 * works out the notes page orientation from the presentation's notes width and height and compares
 * it with the expected orientation.
 */
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>The applied print options against what the paper asks for.</summary>
[Check(ExamApp.PowerPoint, "print_options_equal", RequiresLive = true)]
internal sealed class PrintOptionsEqualCheck : PptCheck<PrintOptionsParameters>
{
    protected override CheckResult Grade(PptContext context, PrintOptionsParameters parameters)
    {
        // With no live print options the check throws, so the run reports an error instead of
        // grading a wrong answer.
        if (context.Context.Live.PowerPoint?.Print is not { } print)
        {
            throw new CheckErrorException("Live snapshot không có tùy chọn in của PowerPoint.");
        }

        var mismatches = new List<string>();
        // A parameter left null is skipped here and shown as "*" in the expected summary, so an
        // empty parameter set always passes.
        if (parameters.Copies is { } copies && print.Copies != copies)
        {
            mismatches.Add($"số bản là {print.Copies} thay vì {copies}");
        }
        if (parameters.Collate is { } collate && print.Collate != collate)
        {
            mismatches.Add(collate ? "chưa in theo bộ (collated)" : "đang in theo bộ (collated)");
        }
        // Output types are compared ignoring case, so "Slides" matches "slides".
        if (parameters.Output is { } output && !string.Equals(print.OutputType, output, StringComparison.OrdinalIgnoreCase))
        {
            mismatches.Add($"kiểu in là {print.OutputType} thay vì {output}");
        }

        var found = $"copies={print.Copies}, collate={print.Collate}, output={print.OutputType}";
        return CheckResult.From(mismatches.Count == 0,
            "Tùy chọn in đúng yêu cầu.",
            "Tùy chọn in chưa đúng: " + string.Join("; ", mismatches) + ".",
            $"copies={parameters.Copies?.ToString() ?? "*"}, collate={parameters.Collate?.ToString() ?? "*"}, output={parameters.Output ?? "*"}",
            found);
    }
}

/// <summary>The notes orientation on its own, without the slide size.</summary>
[Check(ExamApp.PowerPoint, "notes_orientation_is")]
internal sealed class NotesOrientationCheck : PptCheck<NotesOrientationParameters>
{
    protected override CheckResult Grade(PptContext context, NotesOrientationParameters parameters)
    {
        var presentation = context.Presentation;
        // Only a notes width strictly greater than its height counts as landscape, so a square
        // page, such as 100 by 100, grades as portrait.
        var orientation = presentation.NotesWidth > presentation.NotesHeight ? PageOrientation.Landscape : PageOrientation.Portrait;
        return CheckResult.From(orientation == parameters.Orientation,
            "Hướng trang ghi chú đúng yêu cầu.",
            $"Trang ghi chú đang nằm {(orientation == PageOrientation.Landscape ? "ngang" : "dọc")}.",
            parameters.Orientation.ToString().ToLowerInvariant(),
            orientation.ToString().ToLowerInvariant());
    }
}
