/*
 * Builds the pre-exam screen for one exam, where the user picks one of the exam's languages and
 * either practice or exam mode. The language matching the app's current UI language is
 * preselected, or else the first offered. Start passes the exam, mode and language code to the
 * shell's loading step and is enabled only while a language is selected. Back returns to the exam
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;

namespace Privaria.App.ViewModels;

/// <summary>The pre-exam screen — language and mode.</summary>
public sealed partial class ExamSetupViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _shell;

    public ExamSetupViewModel(MainWindowViewModel shell, ExamSummary exam)
    {
        _shell = shell;
        Exam = exam;
        Languages = exam.Languages.Select(LanguageOption.For).ToList();
        // If the exam lists no languages, SelectedLanguage stays null and Start stays disabled.
        SelectedLanguage = Languages.FirstOrDefault(l => l.Code == Localizer.Instance.Language)
            ?? Languages.FirstOrDefault();
    }

    public ExamSummary Exam { get; }
    public string Title => Exam.Title;
    public string AppName => AppDisplay.Name(Exam.App);
    public IReadOnlyList<LanguageOption> Languages { get; }

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(StartCommand))]
    public partial LanguageOption? SelectedLanguage { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ModeDescription))]
    public partial bool IsPracticeMode { get; set; }

    /// <summary>
    /// IsExamMode is computed from IsPracticeMode, so its change notification has to be raised here
    /// by hand.
    /// </summary>
    partial void OnIsPracticeModeChanged(bool value) => OnPropertyChanged(nameof(IsExamMode));

    public bool IsExamMode
    {
        get => !IsPracticeMode;
        set => IsPracticeMode = !value;
    }

    /// <summary>
    /// A practice limit of 30 minutes gives PracticeModeLimited with 30; with no limit,
    /// PracticeModeUnlimited; exam mode shows duration and pass score.
    /// </summary>
    public string ModeDescription => IsPracticeMode
        ? Exam.PracticeDurationMinutes is { } minutes
            ? Loc.F("PracticeModeLimited", minutes)
            : Loc.T("PracticeModeUnlimited")
        : Loc.F("ExamModeDescription", Exam.DurationMinutes, Exam.PassScore);

    /// <summary>
    /// ModeDescription is built from localized strings, so a language switch must re-notify it.
    /// </summary>
    protected override void OnLanguageChanged() => OnPropertyChanged(nameof(ModeDescription));

    private bool CanStart() => SelectedLanguage is not null;

    [RelayCommand(CanExecute = nameof(CanStart))]
    private void Start() =>
        _shell.StartLoading(Exam, IsPracticeMode ? AttemptMode.Practice : AttemptMode.Exam, SelectedLanguage!.Code);

    [RelayCommand]
    private void Back() => _shell.ShowExamList();
}
