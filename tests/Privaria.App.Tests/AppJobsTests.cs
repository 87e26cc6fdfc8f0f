/*
 * Runs MainWindowViewModel over AppServices rooted in a temporary folder, with an ApiClient
 * talking to FakeExamCenter. The tests drive its pages as a user would and check the current page,
 * the messages shown, the server's calls and the files left on disk. Start follows the start-up
 * order: load preferences, apply their language, remove leftovers, then build the shell. Windows
 * and Updater are small recorders that the exam flow tests reuse too. Localizer.Instance is shared
 * by every test, which is why Dispose puts the language back to vi.
 */
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.App.ViewModels;
using Privaria.Office.Windows.Win32;
using Velopack;

namespace Privaria.App.Tests;

/// <summary>
/// The program's own jobs as App joins them: start-up, sign in, the exam list, sign out, session
/// expiry, the interface language, clean-up, the update banner and uninstall.
/// </summary>
public sealed class AppJobsTests : IDisposable
{
    /// <summary>
    /// Records the task panel the shell shows or closes, so no window is opened.
    /// </summary>
    internal sealed class Windows : IShellWindows
    {
        public TaskPanelViewModel? Panel { get; private set; }
        public void ShowTaskPanel(TaskPanelViewModel panel) => Panel = panel;
        public void CloseTaskPanel() => Panel = null;
    }

    /// <summary>
    /// The found value decides the update check. Null turns updates off and means CheckAsync should
    /// not be called. "unreachable" makes the check throw. Any other text is returned as the
    /// version found, and empty text finds nothing.
    /// </summary>
    internal sealed class Updater(string? found) : IAppUpdater
    {
        public List<string> Calls { get; } = [];
        public bool CanUpdate => found is not null;
        public Task<string> CheckAsync()
        {
            Calls.Add("check");
            // The throw sits inside a conditional expression, so the exception leaves CheckAsync
            // directly rather than as a faulted task.
            return found == "unreachable" ? throw new HttpRequestException("no feed") : Task.FromResult(found!);
        }
        /// <summary>
        /// Reports full progress at once, so the install does not wait.
        /// </summary>
        public Task DownloadAsync(Action<int> progress) { Calls.Add("download"); progress(100); return Task.CompletedTask; }
        public void RestartIntoUpdate() => Calls.Add("restart");
    }

    /// <summary>
    /// Each test instance gets its own folder under the temp path, and Dispose removes it.
    /// </summary>
    private readonly string _root = Path.Combine(Path.GetTempPath(), "privaria-app-" + Guid.NewGuid().ToString("N"));
    private readonly FakeExamCenter _server = new();
    private readonly MemoryTokenStore _tokens = new();
    private AppServices? _services;

    private AppPaths Paths => new(_root);

    public void Dispose()
    {
        _services?.Api.Dispose();
        // The language is switched on the UI thread, which owns the views that other tests open.
        UiThread.Session.Dispatch(() => Localizer.Instance.Language = "vi", CancellationToken.None).Wait();
        if (Directory.Exists(_root))
            Directory.Delete(_root, recursive: true);
    }

    /// <summary>What App.OnFrameworkInitializationCompleted does, without the window.</summary>
    private MainWindowViewModel Start(IAppUpdater? updater = null)
    {
        // Gives a 1280 by 1024 screen rectangle to whatever places windows.
        _services = new AppServices(Paths, new ApiClient("http://exam.test", _tokens, _server), () => new PixelRect(0, 0, 1280, 1024));
        // The language is applied before the shell is built, so the first page opens translated.
        // With no preferences file it is vi.
        Localizer.Instance.Language = _services.Preferences.UiLanguage;
        _services.CleanUpLeftovers();
        return new MainWindowViewModel(_services, new Windows(), updater ?? new Updater(null));
    }

    internal static async Task Until(Func<bool> done)
    {
        // Polls every 20 ms up to 500 times, which is about ten seconds, then asserts so that a
        // timeout fails the test.
        for (var i = 0; i < 500 && !done(); i++)
            await Task.Delay(20);
        Assert.True(done());
    }

    private async Task<ExamListViewModel> SignInAsync(MainWindowViewModel shell)
    {
        var login = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        // The fake checks only the password, so any username with pw signs in.
        login.Username = " an ";
        login.Password = "pw";
        await login.LoginCommand.ExecuteAsync(null);
        var list = Assert.IsType<ExamListViewModel>(shell.CurrentPage);
        // The list loads in the background after the page changes, so wait for it before reading
        // it.
        await Until(() => !list.IsBusy);
        return list;
    }

    [Fact]
    public async Task Start_asks_for_sign_in_then_lists_the_exams_with_their_details()
    {
        var shell = Start();
        Assert.Equal("vi", Localizer.Instance.Language);

        var list = await SignInAsync(shell);

        Assert.Equal("Nguyễn An", list.UserName);
        Assert.Equal(["Exam 1", "Exam 2", "Exam 3"], list.Exams.Select(e => e.Title));
        Assert.Equal(["Word", "Excel", "PowerPoint"], list.Exams.Select(e => e.AppName));
        // Exam 2 is excel in the fake's word, excel, powerpoint cycle, with office version 2019,
        // 50 minutes and pass score 700.
        Assert.Equal(Loc.F("ExamDetails", "Excel", "2019", 50, 700), list.Exams[1].Details);
        // assignedUntil is null in every fake exam, hence the no-end-date text.
        Assert.Equal(Loc.T("ExamNoEndDate"), list.Exams[1].Availability);
        Assert.False(list.IsEmpty);
        Assert.Null(list.ErrorMessage);

        // Index 2 is Exam 3, so setup opens with exam id e3.
        list.Exams[2].SelectCommand.Execute(null);
        Assert.Equal("e3", Assert.IsType<ExamSetupViewModel>(shell.CurrentPage).Exam.ExamId);
    }

    [Fact]
    public async Task Start_resumes_a_stored_sign_in()
    {
        // Only a refresh token is stored. The shell must resume with it and reach the list without
        // the login page being used.
        _server.ValidRefresh = "r0";
        _tokens.Save("r0");

        var shell = Start();

        await Until(() => shell.CurrentPage is ExamListViewModel);
    }

    /// <summary>
    /// A wrong password reaches the server once. An empty password, or a username of only spaces,
    /// is refused before any call is made.
    /// </summary>
    [Theory]
    [InlineData("an", "wrong", "ErrorInvalidCredentials", 1)]
    [InlineData("an", "", "ErrorLoginEmpty", 0)]
    [InlineData("  ", "pw", "ErrorLoginEmpty", 0)]
    public async Task A_refused_sign_in_stays_with_its_message(string user, string password, string key, int calls)
    {
        var shell = Start();
        var login = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        login.Username = user;
        login.Password = password;

        await login.LoginCommand.ExecuteAsync(null);

        Assert.Same(login, shell.CurrentPage);
        Assert.Equal(Loc.T(key), login.ErrorMessage);
        Assert.Equal(calls, _server.Calls.Count);
        Assert.False(login.IsBusy);
    }

    [Fact]
    public async Task Refresh_reloads_the_list_and_an_empty_list_says_so()
    {
        var list = await SignInAsync(Start());
        // The next exams reply will carry an empty array.
        _server.ExamCount = 0;

        await list.RefreshCommand.ExecuteAsync(null);

        Assert.Empty(list.Exams);
        Assert.True(list.IsEmpty);
    }

    [Fact]
    public async Task Sign_out_forgets_the_sign_in_and_returns_to_sign_in()
    {
        var shell = Start();
        var list = await SignInAsync(shell);

        await list.LogoutCommand.ExecuteAsync(null);

        var login = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        Assert.Null(login.ErrorMessage);
        Assert.Null(_tokens.Load());
        // Sign-out must have reached the server, as its last call.
        Assert.Equal("auth/logout", _server.Calls[^1]);
    }

    [Fact]
    public Task A_refused_refresh_token_returns_to_sign_in_with_the_expiry_message() =>
        // The expiry arrives on the request's thread and is posted to the UI thread.
        UiThread.Session.Dispatch(async () =>
        {
            var shell = Start();
            var list = await SignInAsync(shell);
            // The next list refresh gets a 401, and its token refresh is refused too, which ends
            // the session.
            _server.ValidAccess = _server.ValidRefresh = null;

            await list.RefreshCommand.ExecuteAsync(null);

            await Until(() => shell.CurrentPage is LoginViewModel);
            Assert.Equal(Loc.T("ErrorSessionExpired"), ((LoginViewModel)shell.CurrentPage!).ErrorMessage);
            return true;
        }, CancellationToken.None);

    [Fact]
    public Task Switching_to_English_retranslates_the_open_screen_and_is_kept_for_the_next_start() => UiThread.Session.Dispatch(async () =>
    {
        var shell = Start();
        var login = Assert.IsType<LoginViewModel>(shell.CurrentPage);
        // With empty fields, login fails locally with ErrorLoginEmpty, which gives a translated
        // message to watch.
        await login.LoginCommand.ExecuteAsync(null);
        var changed = new List<string?>();
        login.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        login.UiLanguage = login.UiLanguages.Single(l => l.Code == "en");

        Assert.Equal("en", Localizer.Instance.Language);
        Assert.Contains(nameof(LoginViewModel.ErrorMessage), changed);
        Assert.Equal("Enter your username and password.", login.ErrorMessage);
        Assert.Equal("English", login.UiLanguage.ToString());
        // A second AppServices on the same paths reads the preferences file back, which shows that
        // the choice was saved.
        Assert.Equal("en", new AppServices(Paths, _services!.Api, () => default).Preferences.UiLanguage);
        return true;
    }, CancellationToken.None);

    /// <summary>
    /// An unsupported language falls back to vi while the font size is kept. An unreadable file
    /// gives the defaults, vi and 14.
    /// </summary>
    [Theory]
    [InlineData("""{"uiLanguage":"en","taskFontSize":18}""", "en", 18)]
    [InlineData("""{"uiLanguage":"fr","taskFontSize":18}""", "vi", 18)]
    [InlineData("not json", "vi", 14)]
    public void Preferences_load_with_a_supported_language(string file, string language, double fontSize)
    {
        Directory.CreateDirectory(_root);
        File.WriteAllText(Paths.PreferencesFile, file);

        var services = new AppServices(Paths, new ApiClient("http://exam.test", _tokens, _server), () => default);

        Assert.Equal(language, services.Preferences.UiLanguage);
        Assert.Equal(fontSize, services.Preferences.TaskFontSize);
    }

    [Fact]
    public void Start_removes_what_an_earlier_run_left_behind()
    {
        // Leftovers of an earlier run: a session folder holding a package file, and a work root
        // holding the preparer's marker file.
        var session = Directory.CreateDirectory(Path.Combine(Paths.SessionsRoot, Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(session, "package.enc"), "x");
        Directory.CreateDirectory(Paths.WorkRoot);
        File.WriteAllText(Path.Combine(Paths.WorkRoot, WorkspacePreparer.MarkerFileName), "");
        // A file beside the queue folder, which clean-up must leave in place.
        File.WriteAllText(Path.Combine(Paths.QueueDir + ".keep"), "");

        Start();

        Assert.False(Directory.Exists(session));
        Assert.False(Directory.Exists(Paths.WorkRoot));
        Assert.True(File.Exists(Paths.QueueDir + ".keep"));
    }

    /// <summary>
    /// With null there is no check at all. Empty text is checked but finds nothing. With
    /// unreachable, the failed check leaves the banner hidden. A version number shows the banner.
    /// </summary>
    [Theory]
    [InlineData(null, false, new string[0])]
    [InlineData("", false, new[] { "check" })]
    [InlineData("unreachable", false, new[] { "check" })]
    [InlineData("2.0.0", true, new[] { "check" })]
    public async Task The_update_banner_shows_only_a_found_update(string? found, bool shown, string[] calls)
    {
        var updater = new Updater(found);

        var shell = Start(updater);
        // The update check runs in the background, and 50 ms gives it time to finish.
        await Task.Delay(50);

        Assert.Equal(shown, shell.IsUpdateAvailable);
        Assert.Equal(calls, updater.Calls);
        if (shown)
            Assert.Equal(Loc.F("UpdateAvailable", "2.0.0"), shell.UpdateText);
    }

    [Fact]
    public async Task Installing_an_update_downloads_then_restarts_and_later_hides_the_banner()
    {
        var updater = new Updater("2.0.0");
        var shell = Start(updater);
        // Waits for both the first page and the background check that raises the banner.
        await Until(() => shell.CurrentPage is LoginViewModel && shell.IsUpdateAvailable);

        await shell.InstallUpdateCommand.ExecuteAsync(null);
        shell.DismissUpdateCommand.Execute(null);

        Assert.Equal(["check", "download", "restart"], updater.Calls);
        Assert.False(shell.IsUpdateAvailable);
    }

    [Fact]
    public void Updates_are_off_when_not_installed()
    {
        // As Program.Main does first.
        VelopackApp.Build().Run();

        // Outside an installation updates are off, and the version string has no + build suffix.
        Assert.False(new AppUpdater("https://exam.example/", false).CanUpdate);
        Assert.DoesNotContain("+", AppUpdater.CurrentVersion);
    }

    [Fact]
    public void Uninstall_removes_the_local_data()
    {
        Directory.CreateDirectory(Paths.QueueDir);
        File.WriteAllText(Paths.PreferencesFile, "{}");

        // Removes the whole app folder, including the queue and the preferences.
        AppUpdater.RemoveLocalData(Paths, WorkspacePreparer.ForCurrentUser(Paths.WorkRoot));

        Assert.False(Directory.Exists(_root));
    }

    [Fact]
    public void Settings_name_the_api()
    {
        Directory.CreateDirectory(_root);
        var file = Path.Combine(_root, "appsettings.json");
        File.WriteAllText(file, """{"apiBaseUrl":"http://127.0.0.1:5080"}""");
        Assert.Equal("http://127.0.0.1:5080", AppSettings.Load(file).ApiBaseUrl);

        File.WriteAllText(file, "{}");
        // A settings file without apiBaseUrl must fail to load.
        Assert.ThrowsAny<Exception>(() => AppSettings.Load(file));
    }
}
