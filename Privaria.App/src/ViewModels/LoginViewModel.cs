/*
 * Drives the sign-in screen. LoginAsync checks the fields, signs in through the shell's API client
 * and, on success, moves the shell to the exam list; a failure clears the password and shows the
 * described error. The message is kept as a function rather than a string, so a language switch
 * made through UiLanguage shows it again in the new language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;

namespace Privaria.App.ViewModels;

/// <summary>The sign-in screen, with the interface language choice.</summary>
public sealed partial class LoginViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _shell;

    /// <summary>Builds the message in the current language, so a switch retranslates it.</summary>
    private Func<string>? _message;

    /// <param name="message">Why sign-in is asked for (an expired session, an unreachable server).</param>
    public LoginViewModel(MainWindowViewModel shell, Func<string>? message = null)
    {
        _shell = shell;
        _message = message;
    }

    [ObservableProperty]
    public partial string Username { get; set; } = "";

    [ObservableProperty]
    public partial string Password { get; set; } = "";

    [ObservableProperty]
    public partial bool IsBusy { get; set; }

    public string? ErrorMessage => _message?.Invoke();

    public IReadOnlyList<LanguageOption> UiLanguages { get; } =
        Localizer.SupportedLanguages.Select(LanguageOption.For).ToList();

    public LanguageOption UiLanguage
    {
        get => LanguageOption.For(Localizer.Instance.Language);
        set
        {
            // Null, or the language already in use, is ignored, so rebinding the combo box to the
            // same choice does not rewrite the preferences.
            if (value is not null && value.Code != Localizer.Instance.Language)
            {
                _shell.Services.SetUiLanguage(value.Code);
                OnPropertyChanged();
            }
        }
    }

    [RelayCommand]
    private async Task LoginAsync()
    {
        // A whitespace-only username is refused, but the password is only checked for emptiness,
        // since it is sent untrimmed.
        if (string.IsNullOrWhiteSpace(Username) || string.IsNullOrEmpty(Password))
        {
            ShowMessage(() => Loc.T("ErrorLoginEmpty"));
            return;
        }

        IsBusy = true;
        // Clears an earlier message before the request runs.
        ShowMessage(null);
        try
        {
            await _shell.Services.Api.LoginAsync(Username.Trim(), Password);
            _shell.ShowExamList();
        }
        catch (ApiException caught)
        {
            // The password is cleared so a retry needs it typed again, while the username is kept.
            Password = "";
            ShowMessage(() => Describe(caught));
        }
        finally
        {
            IsBusy = false;
        }
    }

    private void ShowMessage(Func<string>? message)
    {
        _message = message;
        OnPropertyChanged(nameof(ErrorMessage));
    }

    protected override void OnLanguageChanged() => OnPropertyChanged(nameof(ErrorMessage));
}
