namespace Privaria.App.Services;

/// <summary>
/// A token store that keeps nothing after the process ends.
/// </summary>
public sealed class MemoryTokenStore : ITokenStore
{
    private string? _token;

    /// <summary>
    /// Load returns null until Save is called and after Clear.
    /// </summary>
    public string? Load() => _token;
    public void Save(string refreshToken) => _token = refreshToken;
    public void Clear() => _token = null;
}
