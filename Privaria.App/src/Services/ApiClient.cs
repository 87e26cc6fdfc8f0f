using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Privaria.App.Api;

namespace Privaria.App.Services;

/// <summary>
/// Thin typed wrapper around the Exam Center HTTP API.
///
/// Refresh is single-flight: exams download several files in parallel, and under rotation every
/// caller that holds the now-dead token must share one refresh call, or the second refresh would
/// present an already-rotated token and trip the server's reuse detector.
/// </summary>
public sealed class ApiClient : IDisposable
{
    private const string ApiPrefix = "api/v1/";

    private readonly HttpClient _http;
    private readonly ITokenStore _tokens;
    private readonly SemaphoreSlim _refreshGate = new SemaphoreSlim(1, 1);

    private string? _accessToken;

    public ApiClient(string apiBaseUrl, ITokenStore tokens, HttpMessageHandler? handler = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(apiBaseUrl);

        Origin = new Uri(apiBaseUrl.TrimEnd('/') + "/", UriKind.Absolute);

        _tokens = tokens;
        _http = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: true);
        // ApiPrefix has no leading slash, so request paths such as "exams" resolve to Origin +
        // "api/v1/exams".
        _http.BaseAddress = new Uri(Origin, ApiPrefix);
        _http.Timeout = TimeSpan.FromSeconds(30);

        // Shares a caller's handler without owning it, since _http already disposes it; disposing
        // it twice is avoided this way.
        Downloads = handler is null ? new HttpClient() : new HttpClient(handler, disposeHandler: false);
        // No timeout, so large package downloads are bounded only by the caller's cancellation
        // token.
        Downloads.Timeout = Timeout.InfiniteTimeSpan;
    }

    /// <summary>The base address every request is resolved against.</summary>
    public Uri Origin { get; }

    /// <summary>A client without the API timeout and JSON handling, for package ZIPs.</summary>
    public HttpClient Downloads { get; }

    public ApiUser? User { get; private set; }

    /// <summary>
    /// Raised when a refresh token is no longer accepted.
    /// </summary>
    public event EventHandler? SessionExpired;

    /// <summary>
    /// Resolve a server path or full URL against the configured origin.
    /// </summary>
    public Uri Resolve(string url) => new Uri(Origin, url);

    public async Task<ApiUser> LoginAsync(string username, string password, CancellationToken ct = default)
    {
        TokenResponse tokens = await SendAsync<TokenResponse>(HttpMethod.Post, "auth/login",
            new LoginRequest(username, password), authenticated: false, ct).ConfigureAwait(false);
        return Accept(tokens);
    }

    /// <summary>
    /// Try to resume a saved session at start-up. False on either means "show sign-in":
    /// nothing stored, or the held refresh token no longer accepted (which also ends an
    /// already-running session).
    /// </summary>
    public async Task<bool> TryResumeAsync(CancellationToken ct = default)
    {
        // No stored refresh token means no network call at all.
        if (_tokens.Load() is null)
            return false;

        try
        {
            return await RefreshAsync(staleAccessToken: null, ct).ConfigureAwait(false);
        }
        catch (ApiException e) when (e.IsSessionExpired)
        {
            return false;
        }
    }

    public async Task LogoutAsync(CancellationToken ct = default)
    {
        string? refreshToken = _tokens.Load();
        // Local state is cleared before the server call, so sign-out takes effect even if the
        // request fails or is cancelled.
        _tokens.Clear();
        _accessToken = null;
        User = null;

        if (refreshToken is null)
            return;

        try
        {
            await SendAsync<object?>(HttpMethod.Post, "auth/logout",
                new RefreshRequest(refreshToken), authenticated: false, ct).ConfigureAwait(false);
        }
        catch (ApiException e)
        {
            // Local state is already cleared; a server that cannot be reached will expire
            // the grant on its own. Recorded for field diagnostics, but never blocks sign-out.
            AppLog.Write($"sign-out request failed: {e.Code}");
        }
    }

    public async Task<IReadOnlyList<ExamSummary>> ListExamsAsync(CancellationToken ct = default)
    {
        var list = await SendAsync<ExamList>(HttpMethod.Get, "exams", null, true, ct).ConfigureAwait(false);
        return list.Exams;
    }

    public Task<DownloadLink> CreateDownloadLinkAsync(string examId, int version, CancellationToken ct = default)
        => SendAsync<DownloadLink>(HttpMethod.Post, $"exams/{Uri.EscapeDataString(examId)}/download",
            new DownloadRequest(version), true, ct);

    public Task<ContentKey> GetContentKeyAsync(string examId, int version, CancellationToken ct = default)
        => SendAsync<ContentKey>(HttpMethod.Post, $"exams/{Uri.EscapeDataString(examId)}/key",
            new KeyRequest(version), true, ct);

    public Task<Attempt> SubmitAttemptAsync(AttemptSubmission submission, CancellationToken ct = default)
        => SendAsync<Attempt>(HttpMethod.Post, "attempts", submission, true, ct);

    public async Task<IReadOnlyList<Attempt>> ListAttemptsAsync(int limit = 50, CancellationToken ct = default)
    {
        AttemptList list = await SendAsync<AttemptList>(HttpMethod.Get,
            $"attempts?limit={limit}", null, true, ct).ConfigureAwait(false);
        return list.Attempts;
    }

    private ApiUser Accept(TokenResponse tokens)
    {
        _accessToken = tokens.AccessToken;
        // The rotated refresh token is saved at once; the old one is no longer usable with the
        // server.
        _tokens.Save(tokens.RefreshToken);
        User = tokens.User;
        return tokens.User;
    }

    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body, bool authenticated,
        CancellationToken ct)
    {
        // The token this request goes out with. Recorded before the awaits below: a login can
        // complete while we wait, and comparing against _accessToken afterwards would mistake
        // that fresh token for the one that just got rejected.
        string? sentToken = _accessToken;

        // With no access token yet, the request refreshes first instead of sending a request that
        // must fail with 401.
        if (authenticated && sentToken is null && !await RefreshAsync(null, ct).ConfigureAwait(false))
            throw Expired();

        HttpResponseMessage response = await SendOnceAsync(method, path, body, authenticated, ct)
            .ConfigureAwait(false);
        try
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized && authenticated)
            {
                // One retry, after refreshing. A second 401 on the fresh token is a genuine
                // authorization failure and surfaces as-is.
                if (!await RefreshAsync(sentToken ?? _accessToken, ct).ConfigureAwait(false))
                    throw Expired();

                using HttpResponseMessage retried = await SendOnceAsync(method, path, body, authenticated, ct)
                    .ConfigureAwait(false);
                // The first response is still disposed by the finally below; the retried one by
                // its using.
                return await ReadAsync<T>(retried, ct).ConfigureAwait(false);
            }

            return await ReadAsync<T>(response, ct).ConfigureAwait(false);
        }
        finally
        {
            response?.Dispose();
        }
    }

    private async Task<HttpResponseMessage> SendOnceAsync(HttpMethod method, string path, object? body,
        bool authenticated, CancellationToken ct)
    {
        using var request = new HttpRequestMessage(method, path);
        if (body is not null)
            request.Content = JsonContent.Create(body, body.GetType(), options: ApiJson.Options);

        if (authenticated)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _accessToken);

        try
        {
            return await _http.SendAsync(request, ct).ConfigureAwait(false);
        }
        catch (HttpRequestException e)
        {
            throw ApiException.Network(e);
        }
        catch (TaskCanceledException e) when (!ct.IsCancellationRequested)
        {
            throw ApiException.Network(e);
        }
    }

    private async Task<bool> RefreshAsync(string? staleAccessToken, CancellationToken ct)
    {
        // Only one refresh runs at a time; others wait here and then see the new token.
        await _refreshGate.WaitAsync(ct).ConfigureAwait(false);
        try
        {
            // Another caller may have refreshed while we waited.
            if (_accessToken is not null && _accessToken != staleAccessToken)
                return true;

            string? refreshToken = _tokens.Load();
            if (refreshToken is null)
                return false;

            using HttpResponseMessage response = await SendOnceAsync(HttpMethod.Post, "auth/refresh",
                new RefreshRequest(refreshToken), authenticated: false, ct).ConfigureAwait(false);

            // Only 401 ends the session; other failures are thrown by ReadAsync and leave the
            // stored token in place.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                _tokens.Clear();
                _accessToken = null;
                User = null;
                return false;
            }

            TokenResponse tokens = await ReadAsync<TokenResponse>(response, ct).ConfigureAwait(false);
            Accept(tokens);
            return true;
        }
        finally
        {
            // Released in finally so that a thrown refresh does not leave every later caller
            // blocked.
            _refreshGate.Release();
        }
    }

    private ApiException Expired()
    {
        // The event is raised on the caller's thread before the exception is thrown, and on every
        // expired request, not once per session.
        SessionExpired?.Invoke(this, EventArgs.Empty);
        return new ApiException(HttpStatusCode.Unauthorized, "unauthorized", "Sign in again.");
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken ct)
    {
        if (!response.IsSuccessStatusCode)
            throw await ToExceptionAsync(response, ct).ConfigureAwait(false);

        // Callers that do not care about the body pass T = object (see LogoutAsync).
        if (response.StatusCode == HttpStatusCode.NoContent || typeof(T) == typeof(object))
            return default!;

        try
        {
            T? value = await response.Content.ReadFromJsonAsync<T>(ApiJson.Options, ct).ConfigureAwait(false);

            // The server answered, and the answer is empty. That is a protocol fault, not a
            // success value the caller should have to reason about.
            return value ?? throw new JsonException("empty response body");
        }
        catch (JsonException e)
        {
            throw new ApiException(response.StatusCode, "invalid_response",
                $"The server answered with unexpected data: {e.Message}", e);
        }
        catch (HttpRequestException e)
        {
            throw ApiException.Network(e);
        }
    }

    internal static async Task<ApiException> ToExceptionAsync(HttpResponseMessage response, CancellationToken ct)
    {
        ApiErrorDetail? detail = null;
        try
        {
            ApiErrorBody? body = await response.Content
                .ReadFromJsonAsync<ApiErrorBody>(ApiJson.Options, ct).ConfigureAwait(false);
            detail = body?.Error;
        }
        catch (Exception e) when (e is JsonException or NotSupportedException or HttpRequestException)
        {
            // Not every failure body is our envelope (a proxy may answer 502 in HTML).
        }

        // Without the JSON error envelope, a 503 becomes code "http_503" with the message "HTTP
        // 503" plus the reason phrase.
        return new ApiException(response.StatusCode, detail?.Code ?? $"http_{(int)response.StatusCode}",
            detail?.Message ?? $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}");
    }

    public void Dispose()
    {
        _http.Dispose();
        Downloads.Dispose();
        _refreshGate.Dispose();
    }
}
