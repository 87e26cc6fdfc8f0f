/*
 * Checks PackageDownloader against FakeExamServer serving the packed flow paper. The tests cover
 * resuming a partial download, discarding a file whose hash does not match, and refusing to
 * decrypt with a bad key, algorithm or key encoding. The constructor signs in synchronously, so
 * later calls carry a token. DownloadAsync leaves package.mospkg in the session folder.
 * DecryptAsync turns that file into a loaded ExamPackage and its folder.
 */
using Privaria.App.Api;
using Privaria.App.Services;
using Privaria.Exam.Package;
using Privaria.Exam.Package.Crypto;

namespace Privaria.App.Tests.Flow;

public sealed class PackageDownloaderTests : IDisposable
{
    private readonly FlowExam _exam = new();
    private readonly FakeExamServer _server;
    private readonly ApiClient _api;
    private readonly ExamSummary _summary;

    public PackageDownloaderTests()
    {
        _server = FakeExamServer.For(_exam);
        _api = new ApiClient("http://exam.test", new MemoryTokenStore(), _server);
        // Signed in before any test runs; the fake answers the login path with a token.
        _api.LoginAsync("an", "pw").GetAwaiter().GetResult();
        _summary = _server.Summary;
    }

    public void Dispose()
    {
        _api.Dispose();
        _exam.Dispose();
    }

    private string SessionDir => Path.Combine(_exam.Root, "s1");

    [Fact]
    public async Task A_partial_download_resumes_then_the_package_is_decrypted_and_loaded()
    {
        var downloader = new PackageDownloader(_api);
        Directory.CreateDirectory(SessionDir);
        // Half the file is already on disk, as after an interrupted download.
        var half = _server.Package.Length / 2;
        File.WriteAllBytes(Path.Combine(SessionDir, "package.mospkg"), _server.Package[..half]);
        var progress = new List<double>();

        var file = await downloader.DownloadAsync(_summary, SessionDir, new SyncProgress(progress.Add), default);
        // The single file request starts at the saved length, and the joined file matches the
        // server's bytes.
        Assert.Equal(half, _server.Ranges.Single()!.Ranges.Single().From);
        Assert.Equal(_server.Package, File.ReadAllBytes(file));
        // Progress counts the part already on disk, so the first report is above one half and the
        // last is 1.0.
        Assert.True(progress[0] > 0.5 && progress[^1] == 1.0);

        var (package, dir) = await downloader.DecryptAsync(_summary, file, SessionDir, default);
        Assert.Equal("flow-1", package.ExamId);
        Assert.True(File.Exists(Path.Combine(dir, "p1.docx")));
        // Decryption removes the encrypted file once the plain package is out.
        Assert.False(File.Exists(file));
    }

    [Fact]
    public async Task A_package_that_fails_verification_is_deleted_and_the_next_try_downloads_it_whole()
    {
        var downloader = new PackageDownloader(_api);
        var good = _server.Package;
        // One bit is flipped at byte 100, while the summary's hash still belongs to the good
        // bytes.
        _server.Package = good.Select((b, i) => i == 100 ? (byte)(b ^ 1) : b).ToArray();

        var error = await Assert.ThrowsAsync<PackageException>(() => downloader.DownloadAsync(_summary, SessionDir, null, default));
        Assert.Contains("does not match", error.Message);
        // The rejected file is deleted, so nothing is left to resume from.
        Assert.False(File.Exists(Path.Combine(SessionDir, "package.mospkg")));

        _server.Package = good;
        var file = await downloader.DownloadAsync(_summary, SessionDir, null, default);
        Assert.Equal(good, File.ReadAllBytes(file));
        // Neither request carried a Range header, so both downloads started from byte zero.
        Assert.All(_server.Ranges, r => Assert.Null(r));
    }

    [Theory]
    [InlineData("wrong-key", "could not be decrypted")]
    [InlineData("unknown-cipher", "not supported")]
    [InlineData("not-base64", "base64")]
    public async Task A_package_that_cannot_be_decrypted_says_why_and_leaves_no_plain_files(string fault, string reason)
    {
        var downloader = new PackageDownloader(_api);
        var file = await downloader.DownloadAsync(_summary, SessionDir, null, default);
        // The fault is injected only after a good download, so only the key request made by
        // DecryptAsync sees it.
        switch (fault)
        {
            case "wrong-key": _server.Key = Convert.ToBase64String(new byte[32]); break;
            case "unknown-cipher": _server.Algorithm = "rot13"; break;
            default: _server.Key = "%%%"; break;
        }

        var error = await Assert.ThrowsAsync<PackageException>(() => downloader.DecryptAsync(_summary, file, SessionDir, default));
        Assert.Contains(reason, error.Message);
        // A failed decryption leaves no package folder of plain files behind.
        Assert.False(Directory.Exists(Path.Combine(SessionDir, "package")));
    }

    /// <summary>Reports at once, unlike Progress, which posts.</summary>
    private sealed class SyncProgress(Action<double> report) : IProgress<double>
    {
        /// <summary>
        /// Progress&lt;T&gt; posts its reports, whereas this calls straight through, so the list is
        /// filled before DownloadAsync returns.
        /// </summary>
        public void Report(double value) => report(value);
    }
}
