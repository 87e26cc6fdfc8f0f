using Avalonia.Controls;

namespace Privaria.App.Views;

/// <summary>
/// Every task of the finished attempt with its prompt, hint, grade and marks; the DataContext is a
/// ReviewViewModel.
/// </summary>
public partial class ReviewView : UserControl
{
    public ReviewView()
    {
        InitializeComponent();
    }
}
