using System.Text.Json;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// The grammar's own spelling of a wrap style, as its JSON serialisation gives it.
/// </summary>
static class WrapNames
{
    /// <summary>
    /// Quotes are trimmed from the serialised JSON string, giving the bare name.
    /// </summary>
    public static string Of(WrapStyle wrap) => JsonSerializer.Serialize(wrap).Trim('"');
}
