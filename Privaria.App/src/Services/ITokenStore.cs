namespace Privaria.App.Services;

/// <summary>
/// 刷新 token 持久化。
/// </summary>
public interface ITokenStore
{
    /// <summary>
    /// Nullable return: callers must handle having no stored refresh token.
    /// </summary>
    string? Load();
    void Save(string refreshToken);
    void Clear();
}
