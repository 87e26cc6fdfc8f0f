/*
 * Turns a language code into a code and display-name pair. Vietnamese and English have fixed
 * names; any other code takes its culture's native name, or the code itself when none is found.
 */
using System.Globalization;

namespace Privaria.App.Services;

/// <summary>A language shown in its own name; the combo boxes show <see cref="ToString"/>.</summary>
public sealed record LanguageOption(string Code, string Name)
{
    public static LanguageOption For(string code) => new(code, code switch
    {
        "vi" => "Tiếng Việt",
        "en" => "English",
        _ => NativeName(code),
    });

    private static string NativeName(string code)
    {
        try
        {
            var native = CultureInfo.GetCultureInfo(code).NativeName;
            return string.IsNullOrEmpty(native) ? code : native;
        }
        catch (CultureNotFoundException)
        {
            // An unknown culture name shows as the bare code rather than failing.
            return code;
        }
    }

    public override string ToString() => Name;
}
