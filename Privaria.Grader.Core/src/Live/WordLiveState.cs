namespace Privaria.Grader.Core.Live;

/// <summary>
/// The document's state under Word's own layout engine. The .docx says what page-break
/// counting rules <em>would</em> display; this is what one real client did, on one real run.
/// </summary>
public sealed record WordLiveState
{
    /// <summary>
    /// What the document's title-bar counter reads after full pagination.
    /// </summary>
    public required int PageCount { get; init; }

    /// <summary>
    /// <c>Range.Information(wdActiveEndPageNumber)</c> for each body paragraph, in order.
    /// </summary>
    public required IReadOnlyList<int> ParagraphPages { get; init; }
}
