using CommunityToolkit.Mvvm.ComponentModel;
using Privaria.App.Services;

namespace Privaria.App.ViewModels;

/// <summary>One line of the loading ceremony.</summary>
public sealed partial class LoadingStepViewModel : ObservableObject
{
    /// <summary>The *key* of the step's title — <see cref="Title"/> is that key in the current
    /// language, so a step's title can be re-read after a language switch (the loading screen
    /// lives on while it's open).</summary>
    public LoadingStepViewModel(string titleKey) => TitleKey = titleKey;

    public string TitleKey { get; }
    public string Title => Loc.T(TitleKey);

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Marker))]
    public partial StepState State { get; set; }

    [ObservableProperty]
    public partial string? Detail { get; set; }

    /// <summary>
    /// Any state not listed, including the default, shows the empty circle.
    /// </summary>
    public string Marker => State switch
    {
        StepState.Running => "…",
        StepState.Done => "✓",
        StepState.Failed => "✗",
        _ => "○",
    };

    /// <summary>
    /// Title is computed from its key, so a language switch must raise its change here for the view
    /// to re-read it.
    /// </summary>
    public void Refresh() => OnPropertyChanged(nameof(Title));
}
