/*
 * Avalonia user control whose constructor loads its layout from XAML markup.
 */
using Avalonia.Controls;

namespace Privaria.App.Views;

public partial class ExamSetupView : UserControl
{
    public ExamSetupView()
    {
        // Must run first so the declared child controls exist.
        InitializeComponent();
    }
}
