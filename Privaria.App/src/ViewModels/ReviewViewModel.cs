/*
 * Holds a result for the review screen; Back asks the shell to show that same ResultViewModel
 * again.
 */
using CommunityToolkit.Mvvm.Input;

namespace Privaria.App.ViewModels;

public sealed partial class ReviewViewModel : ViewModelBase
{
    private readonly MainWindowViewModel _shell;
    public ReviewViewModel(MainWindowViewModel shell, ResultViewModel result) { _shell = shell; Result = result; }
    public ResultViewModel Result { get; }

    [RelayCommand]
    private void Back() => _shell.ShowResult(Result);
}
