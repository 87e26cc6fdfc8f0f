using System.Diagnostics.CodeAnalysis;

namespace Privaria.Grader.Core.Checks.PowerPoint;

public sealed record ContentPreservedParameters : IValidatableParameters {
  /// <summary>
  /// The expected number of slides.
  /// </summary>
  public int? SlideCount { get; init; }

  /// <summary>
  /// Each text must appear, in the given order, in the slides.
  /// </summary>
  public IReadOnlyList<string> Texts { get; init; } = Array.Empty<string>();

  /// <summary>
  /// Each layout must appear, in the given order, in the slides.
  /// </summary>
  public IReadOnlyList<string> Layouts { get; init; } = Array.Empty<string>();

  /// <summary>
  /// Shapes that must be present on the specified slides.
  /// </summary>
  public IReadOnlyList<SlideShapeRef> Shapes { get; init; } = Array.Empty<SlideShapeRef>();

  /// <summary>
  /// Checks run lazily, only as the result is enumerated.
  /// </summary>
  public IEnumerable<string> Validate() {
    // Empty lists and a null slide count mean unspecified; this error appears only when all four
    // are missing.
    if (!SlideCount.HasValue && Texts.Count == 0 && Layouts.Count == 0 && Shapes.Count == 0) {
      yield return "give at least one of slideCount, texts, layouts, shapes";
    }
    // Shape selector errors follow, so one pass can report several problems.
    foreach (string error in Shapes.SelectMany(s => s.Shape.Validate())) {
      yield return error;
    }
  }
}

public sealed record SlideShapeRef {

  /// <summary>
  /// Which slides to check.
  /// </summary>
  public required SlideSelector Slide { get; init; }

  /// <summary>
  /// The shape to look for in the given slides.
  /// </summary>
  public required ShapeSelector Shape { get; init; }
}
