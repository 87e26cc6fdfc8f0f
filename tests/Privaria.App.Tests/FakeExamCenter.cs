/*
 * Answers the app's HTTP requests in memory as ApiClient's message handler. Each request's path
 * after /api/v1/ is recorded, then the reply comes from Answer's override or from the built-in
 * replies. Login with password pw, and a refresh with the current refresh token, each issue a new
 * numbered token pair and retire the old one, so tokens rotate on every use. The exams list
 * answers only to the current access token.
 */
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Privaria.App.Tests;

/// <summary>
/// The sign-in half of the Exam Center: login, rotating refresh tokens, logout and the exam list,
/// with an access check on the list. <see cref="Answer"/> replaces the answer to any path.
/// </summary>
internal sealed class FakeExamCenter : HttpMessageHandler
{
    /// <summary>
    /// Counts issued token pairs. Concurrent refreshes share it, so it is raised with Interlocked.
    /// </summary>
    private int _generation;

    public List<string> Calls { get; } = [];
    public string? ValidAccess { get; set; }
    public string? ValidRefresh { get; set; }
    public bool Offline { get; set; }
    public int ExamCount { get; set; } = 3;
    /// <summary>
    /// A null result leaves that path to the built-in replies.
    /// </summary>
    public Func<string, HttpResponseMessage?> Answer { get; set; } = _ => null;

    public static HttpResponseMessage Reply(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    /// <summary>
    /// The envelope's message is the code followed by " message", for example "down message".
    /// </summary>
    public static HttpResponseMessage Error(HttpStatusCode status, string code) =>
        Reply(status, $$$"""{"error":{"code":"{{{code}}}","message":"{{{code}}} message"}}""");

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        var path = request.RequestUri!.PathAndQuery["/api/v1/".Length..];
        // Locked because overlapping requests add to the list at the same time.
        lock (Calls)
            Calls.Add(path);
        // Calls are recorded before the Offline and Answer checks, so failed and overridden calls
        // still count.
        if (Offline)
            throw new HttpRequestException("offline");
        if (Answer(path) is { } answer)
            return answer;
        // Requests without a body, such as the exams list, skip parsing.
        var body = request.Content is null ? null : JsonNode.Parse(await request.Content.ReadAsStringAsync(ct));
        switch (path)
        {
            case "auth/login":
                // Only the password is checked. The username can be anything.
                return (string?)body!["password"] == "pw" ? Tokens() : Error(HttpStatusCode.Unauthorized, "invalid_credentials");
            case "auth/refresh":
                // Slow enough that concurrent callers overlap.
                await Task.Delay(50, ct);
                return (string?)body!["refreshToken"] == ValidRefresh ? Tokens() : Error(HttpStatusCode.Unauthorized, "unauthorized");
            case "auth/logout":
                // Logout retires the refresh token, but the current access token stays valid.
                ValidRefresh = null;
                return new HttpResponseMessage(HttpStatusCode.NoContent);
            case "exams":
                // A null ValidAccess refuses every request, including one sent without a token.
                if (request.Headers.Authorization?.Parameter != ValidAccess || ValidAccess is null)
                    return Error(HttpStatusCode.Unauthorized, "unauthorized");
                // App names cycle by (i - 1) % 3: exam 1 is word, 2 is excel, 3 is powerpoint and
                // 4 is word again.
                var exams = Enumerable.Range(1, ExamCount).Select(i => $$"""
                    {"examId":"e{{i}}","app":"{{new[] { "word", "excel", "powerpoint" }[(i - 1) % 3]}}","title":"Exam {{i}}",
                     "officeVersion":"2019","version":1,"size":10,"sha256":"00","languages":["vi","en"],
                     "durationMinutes":50,"practiceDurationMinutes":null,"passScore":700,"assignedUntil":null}
                    """);
                return Reply(HttpStatusCode.OK, $$"""{"exams":[{{string.Join(",", exams)}}]}""");
            default:
                return Error(HttpStatusCode.NotFound, "not_found");
        }
    }

    private HttpResponseMessage Tokens()
    {
        // Each pair takes the next number, so the first issued is a1/r1 and the second a2/r2, and
        // the earlier pair stops being accepted.
        var n = Interlocked.Increment(ref _generation);
        ValidAccess = $"a{n}";
        ValidRefresh = $"r{n}";
        return Reply(HttpStatusCode.OK, $$$"""
            {"tokenType":"Bearer","accessToken":"a{{{n}}}","expiresIn":300,"refreshToken":"r{{{n}}}",
             "refreshTokenExpiresAt":"2030-01-01T00:00:00Z","user":{"id":"u1","username":"an","displayName":"Nguyễn An"}}
            """);
    }
}
