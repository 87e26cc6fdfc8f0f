namespace Privaria.Grader.Core.Checks.Word;

internal sealed record WordComment(
    string Id,
    string Text,
    string AnchorText,
    WordParagraph Paragraph,
    bool Resolved);

/// <summary>
/// Selects a comment by its anchored text or, alternatively, by the
/// section it lives in.
/// </summary>
public sealed record CommentLocator
{
    public string? AnchorText { get; init; }
    public string? Section { get; init; }

    /// <summary>
    /// AnchorText wins when both are set; with neither set, the label is just the bare word for
    /// comment.
    /// </summary>
    public override string ToString() => (AnchorText, Section) switch
    {
        (not null, _) => $"bình luận gắn với \"{AnchorText}\"",
        (_, not null) => $"bình luận trong phần \"{Section}\"",
        _ => "bình luận",
    };
}

/// <summary>"Bình luận X đã được đánh dấu đã giải quyết."</summary>
public sealed record CommentResolvedParameters
{
    /// <summary>
    /// Unlike deletion, this may be omitted, leaving a locator with neither field set.
    /// </summary>
    public CommentLocator Comment { get; init; } = new();
}

/// <summary>"Đã xoá bình luận X."</summary>
public sealed record CommentDeletedParameters
{
    public required CommentLocator Comment { get; init; }

    public bool KeepOthers { get; init; } = true;
}
