/*
 * Drives ApiClient with FakeExamCenter as its message handler and checks what each call leaves
 * behind: the paths the server saw, the refresh token in the memory store, the signed-in user and
 * how often SessionExpired fired. Each test gets a new server, store and client, so token
 * numbering restarts: the first pair issued is a1/r1 and the next is a2/r2.
 */
using System.Net;
using Privaria.App.Api;
using Privaria.App.Services;

namespace Privaria.App.Tests;

/// <summary>ApiClient's rules: refresh, rotation, the retry after 401, the error envelope, network errors.</summary>
public sealed class ApiClientTests : IDisposable
{
    private readonly FakeExamCenter _server = new();
    private readonly MemoryTokenStore _tokens = new();
    private readonly ApiClient _api;
    /// <summary>
    /// Counts SessionExpired events. It is raised with Interlocked because the event can arrive on
    /// a request's thread.
    /// </summary>
    private int _expired;

    public ApiClientTests()
    {
        _api = new ApiClient("http://exam.test/", _tokens, _server);
        _api.SessionExpired += (_, _) => Interlocked.Increment(ref _expired);
    }

    public void Dispose() => _api.Dispose();

    /// <summary>A token from an earlier run, as the start-up finds it.</summary>
    private void Stored()
    {
        // The server accepts r0, but no access token has been issued, so the first authenticated
        // call has to refresh before it can succeed.
        _server.ValidRefresh = "r0";
        _tokens.Save("r0");
    }

    [Fact]
    public async Task Concurrent_calls_share_one_refresh_and_keep_the_rotated_token()
    {
        Stored();

        // These are four overlapping calls. The fake's refresh waits 50 ms, so all four find no
        // access token while a single refresh is still running.
        var lists = await Task.WhenAll(Enumerable.Range(0, 4).Select(_ => _api.ListExamsAsync()));

        Assert.All(lists, l => Assert.Equal(3, l.Count));
        // Exactly one refresh is allowed, because a second one would rotate again and leave r2 in
        // the store instead of r1.
        Assert.Single(_server.Calls, "auth/refresh");
        Assert.Equal("r1", _tokens.Load());
        Assert.Equal("an", _api.User!.Username);
    }

    [Fact]
    public async Task A_401_refreshes_once_and_retries_the_call()
    {
        await _api.LoginAsync("an", "pw");
        // After login the client holds a1, which the server no longer accepts. The exams call gets
        // a 401, and the client refreshes with r1 to get a2/r2.
        _server.ValidAccess = "expired elsewhere";

        var exams = await _api.ListExamsAsync();

        Assert.Equal(3, exams.Count);
        Assert.Equal(["auth/login", "exams", "auth/refresh", "exams"], _server.Calls);
        Assert.Equal("r2", _tokens.Load());
    }

    [Fact]
    public async Task A_second_401_after_the_refresh_surfaces_as_is()
    {
        await _api.LoginAsync("an", "pw");
        // Only the exams path is overridden, so the refresh still succeeds and the retried call
        // meets the same 401.
        _server.Answer = path => path == "exams" ? FakeExamCenter.Error(HttpStatusCode.Unauthorized, "forbidden_exam") : null;

        var e = await Assert.ThrowsAsync<ApiException>(() => _api.ListExamsAsync());

        Assert.Equal("forbidden_exam", e.Code);
        // There are two exams calls, the original and one retry. The session is not ended because
        // the refresh itself worked.
        Assert.Equal(2, _server.Calls.Count(c => c == "exams"));
        Assert.Equal(0, _expired);
    }

    [Fact]
    public async Task A_refused_refresh_token_ends_the_session()
    {
        await _api.LoginAsync("an", "pw");
        // With both tokens cleared, the exams call gets a 401 and the refresh with r1 no longer
        // matches, so the refresh gets a 401 as well.
        _server.ValidAccess = _server.ValidRefresh = null;

        var e = await Assert.ThrowsAsync<ApiException>(() => _api.ListExamsAsync());

        Assert.True(e.IsSessionExpired);
        Assert.Null(_tokens.Load());
        Assert.Null(_api.User);
        Assert.Equal(1, _expired);
        // With the stored token removed, there is nothing to resume from.
        Assert.False(await _api.TryResumeAsync());
    }

    [Fact]
    public async Task A_failed_refresh_other_than_401_keeps_the_stored_token()
    {
        Stored();
        // The refresh gets a 503. That error is retryable and must not be taken as a refused
        // token.
        _server.Answer = path => path == "auth/refresh" ? FakeExamCenter.Error(HttpStatusCode.ServiceUnavailable, "down") : null;

        var e = await Assert.ThrowsAsync<ApiException>(() => _api.TryResumeAsync());

        Assert.Equal("down", e.Code);
        Assert.True(e.IsRetryable);
        Assert.Equal("r0", _tokens.Load());
        Assert.Equal(0, _expired);
    }

    /// <summary>
    /// When the body holds an envelope, its code and message are used. Otherwise the code is http_
    /// plus the status number and the message is the status line, so 502 gives http_502 and HTTP
    /// 502 Bad Gateway. A 200 whose body is {} or null carries no tokens and gives
    /// invalid_response. Only 429 and 502 are expected to be retryable here.
    /// </summary>
    [Theory]
    [InlineData(HttpStatusCode.TooManyRequests, """{"error":{"code":"rate_limited","message":"slow down"}}""", "rate_limited", "slow down", true)]
    [InlineData(HttpStatusCode.UnprocessableEntity, """{"error":{"code":"bad_input","message":"no"}}""", "bad_input", "no", false)]
    [InlineData(HttpStatusCode.BadGateway, "<html>proxy</html>", "http_502", "HTTP 502 Bad Gateway", true)]
    [InlineData(HttpStatusCode.NotFound, "", "http_404", "HTTP 404 Not Found", false)]
    [InlineData(HttpStatusCode.OK, "{}", "invalid_response", null, false)]
    [InlineData(HttpStatusCode.OK, "null", "invalid_response", null, false)]
    public async Task Failures_read_the_error_envelope_or_fall_back(HttpStatusCode status, string body, string code,
        string? message, bool retryable)
    {
        // Every path gets the same reply, so login itself is the failing call.
        _server.Answer = _ => FakeExamCenter.Reply(status, body);

        var e = await Assert.ThrowsAsync<ApiException>(() => _api.LoginAsync("an", "pw"));

        Assert.Equal(code, e.Code);
        // The rows for invalid_response pass null, so their message is not checked.
        if (message is not null)
            Assert.Equal(message, e.Message);
        Assert.Equal(retryable, e.IsRetryable);
        // Login is not authenticated: never retried, never a refresh.
        Assert.Single(_server.Calls);
    }

    [Fact]
    public async Task Network_failures_are_api_errors_and_sign_out_still_clears_locally()
    {
        await _api.LoginAsync("an", "pw");
        // Offline makes the handler throw HttpRequestException after it has recorded the call.
        _server.Offline = true;

        var e = await Assert.ThrowsAsync<ApiException>(() => _api.LoginAsync("an", "pw"));
        Assert.True(e.IsNetworkError);
        Assert.Equal(ApiException.NetworkErrorCode, e.Code);

        // Logout while offline still has to clear the stored token and the user.
        await _api.LogoutAsync();
        Assert.Null(_tokens.Load());
        Assert.Null(_api.User);
    }
}
