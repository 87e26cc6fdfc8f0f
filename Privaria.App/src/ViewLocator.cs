/*
 * Lets Avalonia's data templating turn any view model into a newly built view. Match accepts every
 * ViewModelBase, and Build picks the view by runtime type.
 */
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Privaria.App.ViewModels;
using Privaria.App.Views;

namespace Privaria.App;

public sealed class ViewLocator : IDataTemplate
{
    /// <summary>
    /// An unmapped view model shows up as a TextBlock with its type name, and null gives a
    /// TextBlock with no text.
    /// </summary>
    public Control Build(object? param) => param switch
    {
        LoginViewModel    => new LoginView(),
        ExamListViewModel => new ExamListView(),
        ExamSetupViewModel => new ExamSetupView(),
        LoadingViewModel  => new LoadingView(),
        ResultViewModel   => new ResultView(),
        ReviewViewModel   => new ReviewView(),
        _                 => new TextBlock { Text = param?.GetType().Name }
    };

    // Matches any of our ViewModels (they all extend ViewModelBase).
    public bool Match(object? data) => data is ViewModelBase;
}
