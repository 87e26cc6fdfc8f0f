using System.Net;

namespace Privaria.App.Api;

/// <summary>An API failure, with the status (when there was a response) and the API's error code.</summary>
public sealed class ApiException(HttpStatusCode? status, string code, string message, Exception? inner = null)
    : Exception(message, inner)
{
    public const string NetworkErrorCode = "network_error";

    public HttpStatusCode? Status { get; } = status;
    public string Code { get; } = code;

    /// <summary>
    /// No response came back at all, so there is no status to report.
    /// </summary>
    public bool IsNetworkError => Status is null;
    /// <summary>
    /// A 401 means the stored sign-in no longer works and the user has to sign in again.
    /// </summary>
    public bool IsSessionExpired => Status == HttpStatusCode.Unauthorized;

    /// <summary>Worth another try after a delay: a flaky network, a 5xx, a timeout, a 401, or
    /// being asked to slow down. False for anything else the server answered, where repeating
    /// the same request is pointless.</summary>
    public bool IsRetryable => Status is null
                               || Status >= HttpStatusCode.InternalServerError
                               || Status is HttpStatusCode.Unauthorized
                                         or HttpStatusCode.RequestTimeout
                                         or HttpStatusCode.TooManyRequests;

    /// <summary>The request never made it (modem off, DNS failure, timeout): keeps the API's
    /// error-code contract for the UI instead of leaking an exception type.</summary>
    public static ApiException Network(Exception inner) =>
        new(null, NetworkErrorCode, inner.Message, inner);
}
