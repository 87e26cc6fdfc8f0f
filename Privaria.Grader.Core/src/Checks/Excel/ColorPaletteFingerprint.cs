namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>The chart colour style id.</summary>
public sealed record ColorPaletteFingerprint(int ColorStyleId);
