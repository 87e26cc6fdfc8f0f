// Stand-in for the Exam Center server: a small working replacement of the server the PRIVARIA
// program talks to (the api/v1 contract of its ApiClient), for development and tests on one machine.
// It signs in the users of users.json, issues short-lived access tokens and rotating refresh tokens,
// packs every package folder under exams/ with ExamPackager.Pack at start, serves the encrypted
// packages through expiring links (with Range), hands out their content keys, and keeps uploaded
// attempts in memory. Nothing persists across a restart.
//
//   dotnet run --project stubs/ExamCenter -- --urls http://127.0.0.1:5080
//
// Lifetimes are in appsettings.json ("ExamCenter"), and can be set from the environment,
// e.g. ExamCenter__AccessTokenSeconds=5.

using ExamCenter;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.WebUtilities;

// appsettings.json, users.json and exams/ are copied beside the program, so they are found whatever
// folder it is started from.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });

var section = builder.Configuration.GetSection("ExamCenter");
var options = new CenterOptions(
    TimeSpan.FromSeconds(section.GetValue("AccessTokenSeconds", 900)),
    TimeSpan.FromSeconds(section.GetValue("RefreshTokenSeconds", 43200)),
    TimeSpan.FromSeconds(section.GetValue("DownloadLinkSeconds", 600)));
var outputDir = Path.Combine(Path.GetTempPath(), $"privaria-examcenter-{Environment.ProcessId}");

var app = builder.Build();
var center = Center.Load(options, Path.Combine(AppContext.BaseDirectory, "users.json"), Path.Combine(AppContext.BaseDirectory, "exams"), outputDir, app.Logger);
app.Lifetime.ApplicationStopped.Register(() =>
{
    if (Directory.Exists(outputDir)) Directory.Delete(outputDir, recursive: true);
});

// Every failure answers with the error envelope the program reads.
app.UseExceptionHandler(error => error.Run(context =>
{
    var failure = context.Features.Get<IExceptionHandlerFeature>()?.Error;
    app.Logger.LogError(failure, "request failed");
    return Error(StatusCodes.Status500InternalServerError, "server_error", "Lỗi máy chủ.").ExecuteAsync(context);
}));
app.UseStatusCodePages(context =>
{
    var status = context.HttpContext.Response.StatusCode;
    return Error(status, status == 404 ? "not_found" : $"http_{status}", ReasonPhrases.GetReasonPhrase(status))
        .ExecuteAsync(context.HttpContext);
});

var api = app.MapGroup("/api/v1");

api.MapPost("/auth/login", async (HttpRequest request) =>
{
    var body = await Body<LoginRequest>(request);
    if (string.IsNullOrEmpty(body?.Username) || string.IsNullOrEmpty(body.Password))
        return Error(400, "invalid_request", "Cần có tên đăng nhập và mật khẩu.");
    var tokens = center.Login(body.Username, body.Password);
    return tokens is null ? Error(401, "invalid_credentials", "Tên đăng nhập hoặc mật khẩu không đúng.") : Results.Ok(tokens);
});

api.MapPost("/auth/refresh", async (HttpRequest request) =>
{
    var body = await Body<RefreshRequest>(request);
    if (string.IsNullOrEmpty(body?.RefreshToken)) return Error(400, "invalid_request", "Cần có refreshToken.");
    var tokens = center.Refresh(body.RefreshToken);
    return tokens is null ? Error(401, "invalid_token", "Phiên đăng nhập đã hết hạn.") : Results.Ok(tokens);
});

api.MapPost("/auth/logout", async (HttpRequest request) =>
{
    var body = await Body<RefreshRequest>(request);
    if (!string.IsNullOrEmpty(body?.RefreshToken)) center.Logout(body.RefreshToken);
    return Results.NoContent();
});

var secured = api.MapGroup("").AddEndpointFilter(async (context, next) =>
{
    var user = center.Authenticate(context.HttpContext.Request.Headers.Authorization);
    if (user is null) return Error(401, "unauthorized", "Phiên đăng nhập đã hết hạn.");
    context.HttpContext.Items[nameof(User)] = user;
    return await next(context);
});

secured.MapGet("/exams", (HttpContext http) =>
    Results.Ok(new ExamList(center.ExamsOf(UserOf(http)).Select(e => new ExamSummary(
        e.Manifest.ExamId, e.Manifest.App, e.Title, e.Manifest.OfficeVersion, e.Manifest.Version,
        e.Manifest.Package.Size, e.Manifest.Package.Sha256, e.Manifest.Languages, e.Manifest.DurationMinutes,
        e.Manifest.PracticeDurationMinutes, e.Manifest.PassScore, null)).ToList())));

secured.MapPost("/exams/{examId}/download", async (string examId, HttpContext http) =>
{
    var body = await Body<VersionRequest>(http.Request);
    var exam = center.Find(UserOf(http), examId, body?.Version);
    return exam is null ? NoExam(examId) : Results.Ok(center.CreateLink(exam));
});

secured.MapPost("/exams/{examId}/key", async (string examId, HttpContext http) =>
{
    var body = await Body<VersionRequest>(http.Request);
    var exam = center.Find(UserOf(http), examId, body?.Version);
    return exam is null
        ? NoExam(examId)
        : Results.Ok(new ContentKey(exam.Manifest.ExamId, exam.Manifest.Version, exam.Manifest.Cipher, exam.Manifest.ContentKey));
});

secured.MapPost("/attempts", async (HttpContext http) =>
{
    var user = UserOf(http);
    var body = await Body<AttemptSubmission>(http.Request);
    if (body is null) return Error(400, "invalid_request", "Nội dung bài nộp không đọc được.");
    if (body.AttemptId is not { } attemptId || attemptId == Guid.Empty)
        return Error(422, "validation_failed", "Cần có attemptId.");

    if (body.ExamId is null || center.Find(user, body.ExamId, body.Version ?? -1) is not { } exam) return NoExam(body.ExamId ?? "");
    var (attempt, problem) = Grade(body, attemptId, exam);
    if (attempt is null) return Error(422, "validation_failed", problem!);
    // A resent attempt is answered with the one stored the first time.
    var (kept, created) = center.Store(user, attempt);
    return created ? Results.Json(kept, statusCode: StatusCodes.Status201Created) : Results.Ok(kept);
});

secured.MapGet("/attempts", (HttpContext http, int? limit) =>
    Results.Ok(new AttemptList(center.AttemptsOf(UserOf(http), limit ?? 50))));

// The package file. It goes out without the Authorization header: the token in the path is its
// authorization, valid until the link expires and reusable for resuming (Range gives 206 or 416).
app.MapGet("/downloads/{token}/{file}", (string token, string file) =>
    center.Redeem(token) is { } exam && file == exam.Manifest.Package.File
        ? Results.File(exam.Pack.PackagePath, "application/octet-stream", enableRangeProcessing: true)
        : Error(403, "link_expired", "Liên kết tải đã hết hạn, hãy tải lại."));

app.Run();

static IResult Error(int status, string code, string message) =>
    Results.Json(new ErrorBody(new ErrorDetail(code, message)), statusCode: status);

static IResult NoExam(string examId) => Error(404, "not_found", $"Không có bài thi '{examId}' được giao cho bạn.");

static User UserOf(HttpContext http) => (User)http.Items[nameof(User)]!;

static async Task<T?> Body<T>(HttpRequest request) where T : class
{
    try
    {
        return await request.ReadFromJsonAsync<T>();
    }
    catch (Exception ex) when (ex is System.Text.Json.JsonException or InvalidOperationException)
    {
        // Not JSON, or not the expected shape: the caller answers 400.
        return null;
    }
}

// Works the attempt out from the submission: each task earns its share of the package's scores when it
// passed, and the attempt passes when the score reaches the pass score. A submitted score that differs
// from the tasks, or an exam that took longer than its time, is marked as an anomaly.
static (Attempt? Attempt, string? Problem) Grade(AttemptSubmission s, Guid attemptId, PublishedExam exam)
{
    var manifest = exam.Manifest;
    if (s.Mode is not ("exam" or "practice")) return (null, "mode phải là \"exam\" hoặc \"practice\".");
    if (s.Language is null || !manifest.Languages.Contains(s.Language)) return (null, $"Ngôn ngữ '{s.Language}' không có trong bài thi.");
    if (s.StartedAt is not { } started || s.FinishedAt is not { } finished || finished < started)
        return (null, "startedAt và finishedAt không hợp lệ.");
    if (s.DurationSeconds is not (>= 0 and var duration)) return (null, "durationSeconds không hợp lệ.");
    if (s.Score is not { } score || score < 0 || score > manifest.MaxScore) return (null, $"score phải từ 0 đến {manifest.MaxScore}.");
    if (s.Tasks is null || s.Tasks.Count == 0) return (null, "Bài nộp không có câu nào.");

    var shares = manifest.Tasks.ToDictionary(t => (t.ProjectId, t.TaskId), t => t.Score);
    var tasks = new List<AttemptTask>();
    foreach (var task in s.Tasks)
    {
        if (task.ProjectId is null || task.TaskId is null || !shares.TryGetValue((task.ProjectId, task.TaskId), out var share))
            return (null, $"Câu '{task.ProjectId}/{task.TaskId}' không có trong bài thi.");
        if (tasks.Any(t => t.ProjectId == task.ProjectId && t.TaskId == task.TaskId))
            return (null, $"Câu '{task.ProjectId}/{task.TaskId}' được nộp hai lần.");
        if (task.Status is not ("pass" or "fail" or "error")) return (null, $"Trạng thái '{task.Status}' không hợp lệ.");
        if (task.FeedbackNote is { Length: > 1000 }) return (null, "Ghi chú phản hồi dài quá 1000 ký tự.");
        tasks.Add(new AttemptTask(task.ProjectId, task.TaskId, task.Status, task.Status == "pass" ? share : 0));
    }

    var overTime = s.Mode == "exam" && duration > manifest.DurationMinutes * 60 + 60;
    var anomaly = score != tasks.Sum(t => t.Score) || overTime;
    return (new Attempt(attemptId, manifest.ExamId, exam.Title, manifest.Version, s.Mode, s.Language, started, finished,
        duration, score, manifest.MaxScore, manifest.PassScore, score >= manifest.PassScore, anomaly, DateTimeOffset.UtcNow,
        tasks), null);
}
