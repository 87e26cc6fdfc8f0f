using Avalonia;
using Avalonia.Headless;

// The Localizer is one per process: tests that switch the interface language must not overlap.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Privaria.App.Tests;

/// <summary>A UI thread for the jobs whose events are posted to it.</summary>
internal static class UiThread
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public static HeadlessUnitTestSession Session { get; } = HeadlessUnitTestSession.StartNew(typeof(UiThread));
}
