/*
 * Code-behind for the sign-in view, loading only its markup.
 */
using Avalonia.Controls;

namespace Privaria.App.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }
}
