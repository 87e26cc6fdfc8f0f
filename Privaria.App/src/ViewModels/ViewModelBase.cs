using System;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using Privaria.App.Api;
using Privaria.App.Services;

namespace Privaria.App.ViewModels;

/// <summary>
/// Common base: subscribes to <see cref="Localizer"/> so derived view-models can
/// rebuild their localized strings when the user switches language at runtime, and
/// provides the shared API-error description used by every screen.
/// </summary>
public abstract class ViewModelBase : ObservableObject
{
    /// <summary>
    /// Subscribes on the shared Localizer singleton, which outlives the view-model; without a call
    /// to Detach the singleton keeps every instance alive.
    /// </summary>
    protected ViewModelBase() => Localizer.Instance.PropertyChanged += OnLocalizerChanged;

    /// <summary>
    /// Runs only for a change of the Language property, not for other Localizer notifications; the
    /// default does nothing.
    /// </summary>
    protected virtual void OnLanguageChanged()
    {
    }

    /// <summary>
    /// A readable sentence for a failed request, shown in the screen's status line.
    /// </summary>
    protected static string Describe(Exception e) => e switch
    {
        ApiException { IsNetworkError: true } => Loc.T("ErrorNetwork"),
        ApiException { Code: "invalid_credentials" } => Loc.T("ErrorInvalidCredentials"),
        ApiException { Code: "rate_limited" } => Loc.T("ErrorRateLimited"),
        ApiException { IsSessionExpired: true } => Loc.T("ErrorSessionExpired"),
        ApiException { Code: "not_found" } => Loc.T("ErrorExamNotFound"),
        ApiException api => Loc.F("ErrorServer", api.Message),
        _ => Loc.F("ErrorUnexpected", e.Message),
    };

    private void OnLocalizerChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Filters on the property name so that unrelated Localizer notifications do not make every
        // screen rebuild its strings.
        if (e.PropertyName == nameof(Localizer.Language))
            OnLanguageChanged();
    }

    /// <summary>Detach the shared-Localizer subscription (terminal; no finalizer).</summary>
    public virtual void Detach() => Localizer.Instance.PropertyChanged -= OnLocalizerChanged;
}
