/*
 * Code-behind for an Avalonia user control built from XAML markup.
 */
using Avalonia.Controls;

namespace Privaria.App.Views;

public partial class ResultView : UserControl
{
    public ResultView()
    {
        // Loads the paired AXAML layout into this control.
        this.InitializeComponent();
    }
}
