/*
 * Serves the packed flow paper from memory as an HttpMessageHandler, so ApiClient and
 * PackageDownloader run without a network. For packs FlowExam's package folder and captures the
 * encrypted bytes, hash and content key. SendAsync then routes by request path, answering JSON for
 * API calls and raw bytes for the file link. Package, Key, Algorithm and Offline are settable so a
 * test can corrupt or cut off later requests. Ranges and Attempts record what clients sent.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json.Nodes;
using Privaria.App.Api;
using Privaria.Exam.Package;
using Privaria.Exam.Package.Crypto;

namespace Privaria.App.Tests.Flow;

/// <summary>
/// The few server answers the flow needs: sign-in, the exam list, the download link, the package
/// file with Range support, the content key and the attempt upload. Offline, every request fails
/// as a dropped network would.
/// </summary>
internal sealed class FakeExamServer : HttpMessageHandler
{
    /// <summary>
    /// Settable so a test can swap in corrupted bytes. The advertised size follows the new bytes
    /// but Sha256 does not, so such a package fails its hash check.
    /// </summary>
    public required byte[] Package { get; set; }
    public required string Sha256 { get; init; }
    /// <summary>
    /// Key and Algorithm are read on each key request, so changing them after a download affects
    /// only decryption.
    /// </summary>
    public required string Key { get; set; }
    public required ExamSummary Summary { get; init; }
    public string Algorithm { get; set; } = "aes-256-gcm-chunked-v1";
    public bool Offline { get; set; }
    /// <summary>
    /// One entry per file request, null when the client sent no Range header.
    /// </summary>
    public List<RangeHeaderValue?> Ranges { get; } = [];
    public List<Guid> Attempts { get; } = [];

    /// <summary>The paper packed and encrypted as the Exam Center serves it.</summary>
    public static FakeExamServer For(FlowExam exam)
    {
        // Packs the paper folder into Root/out, then reads back the encrypted file and its
        // manifest.
        var packed = ExamPackager.Pack(exam.PackageDir, Path.Combine(exam.Root, "out"), 1, "2019");
        return new FakeExamServer
        {
            Package = File.ReadAllBytes(packed.PackagePath),
            Sha256 = packed.Manifest.Package.Sha256,
            Key = packed.Manifest.ContentKey,
            Summary = new ExamSummary("flow-1", ExamApp.Word, "Flow", "2019", 1, packed.Manifest.Package.Size,
                packed.Manifest.Package.Sha256, ["vi", "en"], 30, null, 500, null),
        };
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // Thrown before any routing, so an offline request is neither answered nor recorded.
        if (Offline)
            throw new HttpRequestException("offline");
        var path = request.RequestUri!.AbsolutePath;
        if (path == "/files/flow-1")
        {
            Ranges.Add(request.Headers.Range);
            // Only the first range's start is honoured; its end is ignored and the rest of the
            // file is sent. Example: a request from byte 1000 gets 206 with Package[1000..], while
            // no Range header gives 200 with the whole file.
            var from = (int)(request.Headers.Range?.Ranges.First().From ?? 0);
            return new HttpResponseMessage(from > 0 ? HttpStatusCode.PartialContent : HttpStatusCode.OK)
            {
                Content = new ByteArrayContent(Package[from..]),
            };
        }
        // Sizes and hashes come from the current fields. A null answer marks an unknown path.
        string? json = path switch
        {
            "/api/v1/auth/login" => """{"tokenType":"Bearer","accessToken":"a","expiresIn":600,"refreshToken":"r","refreshTokenExpiresAt":"2030-01-01T00:00:00Z","user":{"id":"u1","username":"an","displayName":null}}""",
            "/api/v1/exams" => $$"""{"exams":[{"examId":"flow-1","app":"word","title":"Flow","officeVersion":"2019","version":1,"size":{{Package.Length}},"sha256":"{{Sha256}}","languages":["vi","en"],"durationMinutes":30,"practiceDurationMinutes":null,"passScore":500,"assignedUntil":null}]}""",
            "/api/v1/exams/flow-1/download" => $$"""{"examId":"flow-1","version":1,"url":"/files/flow-1","expiresAt":"2030-01-01T00:00:00Z","sha256":"{{Sha256}}","size":{{Package.Length}}}""",
            "/api/v1/exams/flow-1/key" => $$"""{"examId":"flow-1","version":1,"algorithm":"{{Algorithm}}","key":"{{Key}}"}""",
            "/api/v1/attempts" => await AttemptAsync(request, ct),
            _ => null,
        };
        // Unknown paths get a 404 with a JSON error body.
        return json is null
            ? new HttpResponseMessage(HttpStatusCode.NotFound) { Content = Json("""{"error":{"code":"not_found","message":"no"}}""") }
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = Json(json) };
    }

    private async Task<string> AttemptAsync(HttpRequestMessage request, CancellationToken ct)
    {
        // The attempt body is parsed and echoed back with server-side fields added.
        var attempt = JsonNode.Parse(await request.Content!.ReadAsStringAsync(ct))!.AsObject();
        Attempts.Add(attempt["attemptId"]!.GetValue<Guid>());
        var score = attempt["score"]!.GetValue<int>();
        attempt["examTitle"] = "Flow";
        attempt["maxScore"] = 1000;
        attempt["passScore"] = 500;
        // Pass mark 500 out of 1000: a score of 500 passes, 499 does not.
        attempt["passed"] = score >= 500;
        attempt["anomaly"] = false;
        attempt["receivedAt"] = "2030-01-01T00:00:00Z";
        // The submitted tasks are replaced with an empty list in the reply.
        attempt["tasks"] = new JsonArray();
        return attempt.ToJsonString();
    }

    private static StringContent Json(string json) => new(json, Encoding.UTF8, "application/json");
}
