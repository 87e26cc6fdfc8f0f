/*
 * Presents one graded task outcome for display, deriving its label, localized prompt and hint,
 * status text and flags, point string, failed-check details and mark summary from the current
 * Outcome. Assigning a new Outcome raises change notifications for every derived property and
 * re-evaluates the regrade command. Regrading is handed to the owning ResultViewModel and is only
 * enabled while the grade status is Error.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Services;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;

namespace Privaria.App.ViewModels;

public sealed partial class ResultTaskViewModel : ObservableObject
{
    private readonly ResultViewModel _owner;
    private readonly string _language;

    public ResultTaskViewModel(ResultViewModel owner, TaskOutcome outcome, string language)
    {
        _owner = owner;
        _language = language;
        Outcome = outcome;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Label), nameof(SkillName), nameof(Prompt), nameof(Hint), nameof(HasHint), nameof(StatusText), nameof(IsPass), nameof(IsFail), nameof(IsError), nameof(CanRegrade), nameof(Points), nameof(Details), nameof(Marks))]
    [NotifyCanExecuteChangedFor(nameof(RegradeCommand))]
    public partial TaskOutcome Outcome { get; set; }

    public string Label => Loc.F("ResultTaskLabel", Outcome.ProjectNumber, Outcome.TaskNumber);
    /// <summary>The task's skill, or the "other" label when it names none (as in the skill table).</summary>
    public string SkillName => string.IsNullOrWhiteSpace(Outcome.Task.Skill) ? Loc.T("SkillOther") : Outcome.Task.Skill;
    public string Prompt => Text(Outcome.Task.Prompt) ?? "";
    public string? Hint => Outcome.Task.Hint is { } hint ? Text(hint) : null;
    public bool HasHint => Hint is not null;
    /// <summary>
    /// Any status other than Pass or Fail, Error included, shows the error text.
    /// </summary>
    public string StatusText => Outcome.Result.Status switch
    {
        GradeStatus.Pass => Loc.T("StatusPass"),
        GradeStatus.Fail => Loc.T("StatusFail"),
        _ => Loc.T("StatusError")
    };

    public bool IsPass => Outcome.Result.Status == GradeStatus.Pass;
    public bool IsFail => Outcome.Result.Status == GradeStatus.Fail;
    public bool IsError => Outcome.Result.Status == GradeStatus.Error;
    public string Points => $"{Outcome.Result.Points} / {Outcome.Result.MaxPoints}";
    /// <summary>
    /// For a non-passing result this lists one bullet line per check that did not pass, e.g. two
    /// failing checks give two "• message" lines; an Error result with no failing checks yields an
    /// empty string, not null.
    /// </summary>
    public string? Details => Outcome.Result.Status == GradeStatus.Pass
        ? null
        : string.Join(Environment.NewLine, Outcome.Result.Checks.Where(c => c.Status != GradeStatus.Pass).Select(c => "• " + c.Message));
    public string? Marks
    {
        get
        {
            // Unset marks become null and are dropped by OfType, so only the set marks are joined.
            var marks = string.Join(" · ", new[]
            {
                Outcome.Marks.Complete ? Loc.T("MarkComplete") : null,
                Outcome.Marks.Review ? Loc.T("MarkReview") : null,
                Outcome.Marks.FeedbackFlagged ? Loc.T("MarkFeedback") : null
            }.OfType<string>());
            // Null rather than an empty string when no mark is set.
            return marks.Length > 0 ? marks : null;
        }
    }

    public void Update(TaskOutcome outcome)
    {
        // The generated setter raises nothing when the value is unchanged, so for the same
        // instance an empty property name tells bindings that every property may have changed.
        if (ReferenceEquals(outcome, Outcome))
        {
            OnPropertyChanged(string.Empty);
            return;
        }
        Outcome = outcome;
    }

    [RelayCommand(CanExecute = nameof(CanRegrade))]
    private Task RegradeAsync() => _owner.RegradeAsync(this);

    public bool CanRegrade => IsError;
    /// <summary>
    /// Falls back to the first stored translation when the requested language has none; still null
    /// if the text holds no values.
    /// </summary>
    private string? Text(LocalizedText text) => text.Get(_language) ?? text.Values.Values.FirstOrDefault();
}
