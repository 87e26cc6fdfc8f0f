using Avalonia.Controls;

namespace Privaria.App.Views;

/// <summary>
/// Pantalla de resumen final.
/// </summary>
public partial class SummaryView : UserControl
{
    public SummaryView()
    {
        // Loads the AXAML markup; its bindings expect a TaskPanelViewModel DataContext.
        InitializeComponent();
    }
}
