using System;

namespace Privaria.App.Api;

/// <summary>The (ExamId, Version, Algorithm, Key) tuple for an exam's content.</summary>
public sealed record ContentKey(
    string ExamId,
    int Version,
    string Algorithm,
    string Key);
