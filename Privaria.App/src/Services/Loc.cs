namespace Privaria.App.Services;

/// <summary>
/// Short aliases for the one call the code makes everywhere.
/// </summary>
public static class Loc
{
    /// <summary>
    /// Both aliases pass straight through to the shared Localizer instance.
    /// </summary>
    public static string T(string key) => Localizer.Instance[key];

    public static string F(string key, params object[] args) =>
        Localizer.Instance.Format(key, args);
}
