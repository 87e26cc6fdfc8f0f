/*
 * Wraps one exam summary for a list row, with display strings built from its fields and a
 * generated SelectCommand that runs the caller's callback. AppDisplay maps the exam's app value to
 * a display name.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Privaria.App.Api;
using Privaria.App.Services;
using System;
using Privaria.Exam.Package;

namespace Privaria.App.ViewModels;

public sealed partial class ExamItemViewModel : ObservableObject
{
    private readonly Action select;
    public ExamItemViewModel(ExamSummary exam, Action select) { this.select = select; Exam = exam; }
    public ExamSummary Exam { get; }
    public string Title => Exam.Title;
    public string AppName => AppDisplay.Name(Exam.App);
    public string Details => Loc.F("ExamDetails", AppName, Exam.OfficeVersion, Exam.DurationMinutes, Exam.PassScore);
    /// <summary>
    /// When AssignedUntil is null, the no-end-date text is shown. Otherwise the date is converted
    /// to local time and shown as a short date in the current UI culture.
    /// </summary>
    public string Availability => Exam.AssignedUntil is { } end
        ? Loc.F("ExamAssignedUntil", end.ToLocalTime().ToString("d", System.Globalization.CultureInfo.CurrentUICulture))
        : Loc.T("ExamNoEndDate");
    public string Id => Exam.ExamId;
    [RelayCommand] private void Select() => select();
    /// <summary>
    /// Details and Availability are rebuilt on every read, so raising these notifications makes
    /// bindings fetch fresh text.
    /// </summary>
    public void Refresh() { OnPropertyChanged(nameof(Details)); OnPropertyChanged(nameof(Availability)); }
}

public static class AppDisplay
{
    public static string Name(ExamApp app) => app switch
    {
        ExamApp.Word => "Word",
        ExamApp.Excel => "Excel",
        ExamApp.PowerPoint => "PowerPoint",
        _ => app.ToString()
    };
}
