/*
 * Holds one summary row's label, state text and flags, all fixed at construction, plus an Open
 * command that runs whatever action the creator passed in.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace Privaria.App.ViewModels;

/// <summary>
/// One summary row with its state flags and an open command.
/// </summary>
public sealed partial class SummaryItemViewModel : ObservableObject
{
    private readonly Action _open;

    public SummaryItemViewModel(string label, string state, bool complete, bool review, bool feedback,
        bool canOpen, Action open)
    {
        _open = open;
        Label = label;
        State = state;
        Complete = complete;
        Review = review;
        Feedback = feedback;
        CanOpen = canOpen;
    }

    public string Label { get; }

    public string State { get; }

    public bool Complete { get; }

    public bool Review { get; }

    public bool Feedback { get; }

    public bool CanOpen { get; }

    /// <summary>
    /// The toolkit's source generator turns this method into a public OpenCommand property, so each
    /// execution calls the stored action.
    /// </summary>
    [RelayCommand]
    private void Open() => _open();
}
