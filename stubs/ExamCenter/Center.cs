using System.Security.Cryptography;
using System.Text.Json;
using Privaria.Exam.Package.Crypto;

namespace ExamCenter;

/// <summary>A user from users.json. Exams lists the exam ids assigned to the user; null assigns every exam.</summary>
public sealed record User(string Id, string Username, string Password, string? DisplayName, IReadOnlyList<string>? Exams = null);

/// <summary>How a package folder under exams/ is published (exams/exams.json); a folder not listed there gets the defaults.</summary>
public sealed record ExamInfo(string? Title = null, string OfficeVersion = "Microsoft 365", int Version = 1);

/// <summary>A packed exam: what the server lists, serves and keys.</summary>
public sealed record PublishedExam(string Title, PackResult Pack)
{
    public ExamManifest Manifest => Pack.Manifest;
}

/// <summary>Lifetimes and limits, from the "ExamCenter" section of the configuration.</summary>
public sealed record CenterOptions(TimeSpan AccessToken, TimeSpan RefreshToken, TimeSpan DownloadLink);

/// <summary>Everything the stand-in keeps, in memory: users, tokens, packed exams, download links and attempts.</summary>
public sealed class Center
{
    private sealed record AccessGrant(User User, DateTimeOffset ExpiresAt);
    private sealed record RefreshGrant(User User, DateTimeOffset ExpiresAt);
    private sealed record DownloadGrant(string ExamId, DateTimeOffset ExpiresAt);
    private sealed record StoredAttempt(string UserId, Attempt Attempt);

    private readonly CenterOptions _options;
    private readonly Dictionary<string, User> _users;
    private readonly object _gate = new();
    private readonly Dictionary<string, AccessGrant> _access = new();
    private readonly Dictionary<string, RefreshGrant> _refresh = new();
    private readonly Dictionary<string, DownloadGrant> _downloads = new();
    private readonly Dictionary<Guid, StoredAttempt> _attempts = new();

    public Center(CenterOptions options, IEnumerable<User> users, IReadOnlyDictionary<string, PublishedExam> exams)
    {
        _options = options;
        _users = users.ToDictionary(u => u.Username, StringComparer.OrdinalIgnoreCase);
        Exams = exams;
    }

    public IReadOnlyDictionary<string, PublishedExam> Exams { get; }

    private static DateTimeOffset Now => DateTimeOffset.UtcNow;

    private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))
        .TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>Reads the users file and packs every package folder under <paramref name="examsDir"/> into <paramref name="outputDir"/>.</summary>
    public static Center Load(CenterOptions options, string usersFile, string examsDir, string outputDir, ILogger log)
    {
        var json = new JsonSerializerOptions(JsonSerializerDefaults.Web);
        var users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(usersFile), json) ?? [];
        var catalogFile = Path.Combine(examsDir, "exams.json");
        var catalog = File.Exists(catalogFile)
            ? JsonSerializer.Deserialize<Dictionary<string, ExamInfo>>(File.ReadAllText(catalogFile), json) ?? []
            : [];

        var exams = new Dictionary<string, PublishedExam>();
        foreach (var folder in Directory.EnumerateDirectories(examsDir).Order(StringComparer.Ordinal))
        {
            var name = Path.GetFileName(folder);
            var info = catalog.GetValueOrDefault(name) ?? new ExamInfo();
            try
            {
                var pack = ExamPackager.Pack(folder, outputDir, info.Version, info.OfficeVersion);
                exams[pack.Manifest.ExamId] = new PublishedExam(info.Title ?? pack.Manifest.ExamId, pack);
                log.LogInformation("exam {ExamId} v{Version} packed from {Folder}: {Size} bytes",
                    pack.Manifest.ExamId, pack.Manifest.Version, name, pack.Manifest.Package.Size);
            }
            catch (InvalidDataException ex)
            {
                // One broken sample must not keep the others from being served.
                log.LogWarning("exam folder {Folder} is skipped: {Message}", name, ex.Message);
            }
        }
        return new Center(options, users, exams);
    }

    // --- sign-in -----------------------------------------------------------------------------

    /// <summary>Null: wrong name or password.</summary>
    public TokenResponse? Login(string username, string password)
    {
        lock (_gate)
        {
            return _users.TryGetValue(username, out var user) && user.Password == password ? Issue(user) : null;
        }
    }

    /// <summary>
    /// Rotates a refresh token: the old one is spent and a new pair is issued. An unknown, expired or
    /// already spent token gives null.
    /// </summary>
    public TokenResponse? Refresh(string refreshToken)
    {
        lock (_gate)
        {
            return _refresh.Remove(refreshToken, out var grant) && grant.ExpiresAt > Now ? Issue(grant.User) : null;
        }
    }

    public void Logout(string refreshToken)
    {
        lock (_gate)
        {
            _refresh.Remove(refreshToken);
        }
    }

    public User? Authenticate(string? authorization)
    {
        const string scheme = "Bearer ";
        if (authorization is null || !authorization.StartsWith(scheme, StringComparison.OrdinalIgnoreCase)) return null;
        lock (_gate)
        {
            var token = authorization[scheme.Length..].Trim();
            if (!_access.TryGetValue(token, out var grant)) return null;
            if (grant.ExpiresAt > Now) return grant.User;
            _access.Remove(token);
            return null;
        }
    }

    private TokenResponse Issue(User user)
    {
        var access = NewToken();
        var refresh = NewToken();
        var refreshExpires = Now + _options.RefreshToken;
        _access[access] = new AccessGrant(user, Now + _options.AccessToken);
        _refresh[refresh] = new RefreshGrant(user, refreshExpires);
        return new TokenResponse("Bearer", access, (int)_options.AccessToken.TotalSeconds, refresh, refreshExpires,
            new UserInfo(user.Id, user.Username, user.DisplayName));
    }

    // --- exams ------------------------------------------------------------------------------

    public IEnumerable<PublishedExam> ExamsOf(User user) =>
        Exams.Values.Where(e => user.Exams is null || user.Exams.Contains(e.Manifest.ExamId));

    /// <summary>The exam when it exists, is assigned to the user and has that version.</summary>
    public PublishedExam? Find(User user, string examId, int? version) =>
        Exams.TryGetValue(examId, out var exam) && (user.Exams is null || user.Exams.Contains(examId))
                                                && (version is null || version == exam.Manifest.Version)
            ? exam
            : null;

    public DownloadLink CreateLink(PublishedExam exam)
    {
        var token = NewToken();
        var expires = Now + _options.DownloadLink;
        lock (_gate)
        {
            foreach (var (old, _) in _downloads.Where(d => d.Value.ExpiresAt <= Now).ToList()) _downloads.Remove(old);
            _downloads[token] = new DownloadGrant(exam.Manifest.ExamId, expires);
        }
        var manifest = exam.Manifest;
        return new DownloadLink(manifest.ExamId, manifest.Version, $"/downloads/{token}/{manifest.Package.File}", expires,
            manifest.Package.Sha256, manifest.Package.Size);
    }

    /// <summary>The exam a download token opens, while the link has not expired.</summary>
    public PublishedExam? Redeem(string token)
    {
        lock (_gate)
        {
            return _downloads.TryGetValue(token, out var grant) && grant.ExpiresAt > Now ? Exams[grant.ExamId] : null;
        }
    }

    // --- attempts ---------------------------------------------------------------------------

    /// <summary>Stores the attempt unless one with the same id got in first, and returns the one kept.</summary>
    public (Attempt Attempt, bool Created) Store(User user, Attempt attempt)
    {
        lock (_gate)
        {
            if (_attempts.TryGetValue(attempt.AttemptId, out var stored)) return (stored.Attempt, false);
            _attempts[attempt.AttemptId] = new StoredAttempt(user.Id, attempt);
            return (attempt, true);
        }
    }

    public IReadOnlyList<Attempt> AttemptsOf(User user, int limit)
    {
        lock (_gate)
        {
            return _attempts.Values.Where(a => a.UserId == user.Id).Select(a => a.Attempt)
                .OrderByDescending(a => a.ReceivedAt).Take(limit).ToList();
        }
    }
}
