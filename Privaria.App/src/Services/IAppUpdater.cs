using System;
using System.Threading.Tasks;

namespace Privaria.App.Services;

// 自动更新的抽象接口。
public interface IAppUpdater
{
    // 是否具备"应用内更新"能力。
    bool CanUpdate { get; }

    // 检查更新：返回可用版本号字符串。
    Task<string> CheckAsync();

    // 下载更新；通过回调报告进度。
    Task DownloadAsync(Action<int> progress);

    // 重启进入新版本。
    void RestartIntoUpdate();
}
