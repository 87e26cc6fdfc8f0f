using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace Privaria.App.Services;

/// <summary>
/// Resolves interface strings at runtime, independent of the OS locale, so a candidate who keeps Windows
/// English can still run the app in Vietnamese. Values are looked up per use rather than frozen into the
/// widget tree, and a change raises PropertyChanged for every key, which is what lets open screens retranslate
/// in place on the next binding evaluation instead of having to be rebuilt.
/// Keys name the text they stand for, for example SignIn. A missing key renders as [key] so an
/// untranslated string is visible in the UI rather than silently blank.
/// </summary>
public sealed class Localizer : INotifyPropertyChanged
{
    /// <summary>The process-wide instance.</summary>
    public static Localizer Instance { get; } = new();

    /// <summary>The interface languages the app offers, primary first.</summary>
    public static readonly IReadOnlyList<string> SupportedLanguages = ["vi", "en"];

    private static readonly ResourceManager Resources = new("Privaria.App.Resources.Strings", typeof(Localizer).Assembly);

    /// <summary>
    /// The app starts in Vietnamese whatever the OS locale is.
    /// </summary>
    private CultureInfo _culture = CultureInfo.GetCultureInfo("vi");

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>The two letter ISO code of the active interface language.</summary>
    public string Language
    {
        get => _culture.TwoLetterISOLanguageName;
        set
        {
            // The check runs before anything else, so a code such as "fr" throws and leaves the
            // active language as it was.
            if (!SupportedLanguages.Contains(value))
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, "unsupported interface language");
            }
            // Setting the active language again returns before any notification, so bindings are
            // not re-evaluated for no change.
            if (value == Language)
            {
                return;
            }
            _culture = CultureInfo.GetCultureInfo(value);
            // Code that reads the current UI culture directly, rather than going through this
            // class, follows the switch as well.
            CultureInfo.CurrentUICulture = _culture;
            // Indexer bindings listen under the indexer's property name, so raising both "Item"
            // and "Item[]" makes every this[key] binding re-read its string in the new language.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Language"));
        }
    }

    /// <summary>The string for a key, or "[key]" when the catalog does not carry it.</summary>
    public string this[string key] => Resources.GetString(key, _culture) ?? $"[{key}]";

    /// <summary>The string for a key, with placeholders filled per the active culture.</summary>
    public string Format(string key, params object[] args) => string.Format(_culture, this[key], args);
}
