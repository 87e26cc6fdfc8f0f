using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Threading;

namespace Privaria.App.Views;

public partial class TaskPanelView : UserControl
{
    /// <summary>
    /// Compiled bindings expect a TaskPanelViewModel as DataContext; none is set here.
    /// </summary>
    public TaskPanelView()
    {
        InitializeComponent();
    }
}
