/*
 * Record pairing a name with string-keyed properties; Sample defaults to null when omitted.
 */
namespace Privaria.Grader.Core.Checks.Word;

internal sealed record StyleSetFingerprint(string Name,
    IReadOnlyDictionary<string, string> Properties, string? Sample = null);
