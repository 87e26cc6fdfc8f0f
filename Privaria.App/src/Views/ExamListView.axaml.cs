/*
 * Code-behind for the exam list view, loading only its markup.
 */
using Avalonia.Controls;

namespace Privaria.App.Views;

public partial class ExamListView : UserControl
{
    public ExamListView()
    {
        InitializeComponent();
    }
}
