using Avalonia.Controls;

namespace Privaria.App.Views;

/// <summary>
/// The loading steps of an exam; the DataContext is a LoadingViewModel.
/// </summary>
public partial class LoadingView : UserControl
{
    public LoadingView()
    {
        InitializeComponent();
    }
}
