/*
 * Data records for the exam API. Login and refresh bodies are answered by a TokenResponse that
 * carries the signed-in user. Exam listings describe the available packages. Download and key
 * requests name a package version, and failed answers share one error envelope.
 */
using System;
using System.Collections.Generic;
using Privaria.Exam.Package;

namespace Privaria.App.Api;

/// <summary>
/// Access-token lifetime is a relative int, while refresh-token expiry is an absolute
/// DateTimeOffset.
/// </summary>
public sealed record TokenResponse(
    string TokenType,
    string AccessToken,
    int ExpiresIn,
    string RefreshToken,
    DateTimeOffset RefreshTokenExpiresAt,
    ApiUser User);

/// <summary>
/// PracticeDurationMinutes and AssignedUntil are nullable; the other fields are always present.
/// </summary>
public sealed record ExamSummary(
    string ExamId,
    ExamApp App,
    string Title,
    string OfficeVersion,
    int Version,
    long Size,
    string Sha256,
    IReadOnlyList<string> Languages,
    int DurationMinutes,
    int? PracticeDurationMinutes,
    int PassScore,
    DateTimeOffset? AssignedUntil);

public sealed record ExamList(IReadOnlyList<ExamSummary> Exams);

/// <summary>
/// Version defaults to null, so new DownloadRequest() names no version.
/// </summary>
public sealed record DownloadRequest(int? Version = null);

/// <summary>
/// The link carries its own Sha256 and Size beside the Url and ExpiresAt.
/// </summary>
public sealed record DownloadLink(
    string ExamId,
    int Version,
    string Url,
    DateTimeOffset ExpiresAt,
    string Sha256,
    long Size);

/// <summary>
/// Unlike DownloadRequest, the version here is required and not nullable.
/// </summary>
public sealed record KeyRequest(int Version);

/// <summary>The signed-in user; Id keys the user's queued results.</summary>
public sealed record ApiUser(string Id, string Username, string? DisplayName);

public sealed record LoginRequest(string Username, string Password);

/// <summary>Body of auth/refresh and auth/logout.</summary>
public sealed record RefreshRequest(string RefreshToken);

/// <summary>The error envelope of every non-2xx answer: <c>{"error":{"code","message"}}</c>.</summary>
public sealed record ApiErrorBody(ApiErrorDetail? Error);

public sealed record ApiErrorDetail(string Code, string Message);
