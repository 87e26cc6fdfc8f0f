using Privaria.Grader.Core.Engine;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>A missing/ambiguous target is a grading mistake, not a crash.</summary>
internal sealed class WordTargetNotFoundException(string message) : Exception(message);

/// <summary>Base type for Word checks. Builds the file view and maps target-not-found
/// errors to a graceful <c>fail</c>.</summary>
public abstract class WordCheck<TParameters> : ICheck<TParameters> where TParameters : class
{
    internal abstract CheckResult Grade(WordCheckContext context, TParameters parameters);

    /// <summary>
    /// Only a target-not-found error becomes a failed result; every other exception propagates to
    /// the caller.
    /// </summary>
    public CheckResult Evaluate(CheckContext context, TParameters parameters)
    {
        try
        {
            return Grade(new WordCheckContext(context), parameters);
        }
        catch (WordTargetNotFoundException ex)
        {
            return CheckResult.Fail(ex.Message);
        }
    }
}

/// <summary>Shared helpers so every Word check can reach the documents of the
/// <see cref="CheckContext"/> and the Word-only live rendering data.</summary>
internal sealed class WordCheckContext(CheckContext context)
{
    public CheckContext Check { get; } = context;
    /// <summary>
    /// Each access goes through Open, but the shared Documents cache means the same path is parsed
    /// only once per check context.
    /// </summary>
    public WordDocumentView Document => Open(Check.DocumentPath);
    /// <summary>
    /// A missing start file is a check error raised on first access; HasStart lets a check test for
    /// it without throwing.
    /// </summary>
    public WordDocumentView Start => Open(Check.StartPath ?? throw new CheckErrorException("Check này cần tệp đề gốc để so sánh nhưng không được cung cấp."));
    public bool HasStart => Check.StartPath is not null;

    /// <summary>Word's per-paragraph page numbers.</summary>
    public Live.WordLiveState Live => Check.Live.Word
        ?? throw new CheckErrorException("Trạng thái Office lúc chấm không có phần Word (số trang của từng đoạn).");

    private WordDocumentView Open(string path) =>
        Check.Documents.GetOrAdd(path, p => WordDocumentView.Open(Check.Documents.Package(p)));
}
