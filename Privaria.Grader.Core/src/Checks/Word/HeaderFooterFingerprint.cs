/*
 * Record grouping a name, kind, feature list and optional sample text.
 */
namespace Privaria.Grader.Core.Checks.Word;

internal sealed record HeaderFooterFingerprint(string Name, string Kind,
    IReadOnlyList<string> Features, string? Sample = null);
