/*
 * Abstracts opening a window for a given task panel model and closing it.
 */
namespace Privaria.App.ViewModels;

/// 任务面板窗口生命周期。
public interface IShellWindows
{
    void ShowTaskPanel(TaskPanelViewModel panel);
    void CloseTaskPanel();
}
