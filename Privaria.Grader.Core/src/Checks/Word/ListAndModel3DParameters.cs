using Privaria.Exam.Package;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>A 3D model picture was inserted in the paragraph.</summary>
public sealed record Model3DInsertedParameters : IValidatableParameters
{
    public required ParagraphLocator Paragraph { get; init; }
    public bool Inline { get; init; } = true;

    public IEnumerable<string> Validate() => Paragraph.Validate("paragraph");
}

/// <summary>Every paragraph in the locator is bulleted, with AlignAtMargin /
/// Hanging if constrained.</summary>
public sealed record ParagraphsBulletedParameters : IValidatableParameters
{
    public required ParagraphLocator Paragraphs { get; init; }
    public bool AlignAtMargin { get; init; } = true;
    public string Hanging { get; init; } = "0.25in";

    public IEnumerable<string> Validate() =>
        Paragraphs.Validate("paragraphs").Concat(WordLengths.Validate(Hanging, "hanging"));
}

/// <summary>Every paragraph in the locator is a bullet drawn from the named symbol
/// font at the given decimal code (U+XXXX / 0xXXXX accepted too).</summary>
public sealed record BulletSymbolIsParameters : IValidatableParameters
{
    public required ParagraphLocator Paragraphs { get; init; }
    public required string Font { get; init; }
    public required string Code { get; init; }

    public IEnumerable<string> Validate()
    {
        var fromParagraphs = Paragraphs.Validate("paragraphs");
        // Code is rejected only when SymbolCodes.Parse returns null; Font gets no check here.
        var onCode = SymbolCodes.Parse(Code) is not null
            ? Array.Empty<string>()
            : new[] { $"code '{Code}' is not a decimal number or U+XXXX/0xXXXX" };
        return fromParagraphs.Concat(onCode);
    }
}

/// <summary>Every paragraph in the locator is at exactly the given multilevel
/// depth (1–9).</summary>
public sealed record ListLevelIsParameters : IValidatableParameters
{
    public required ParagraphLocator Paragraph { get; init; }
    public required int Level { get; init; }

    public IEnumerable<string> Validate() =>
        Paragraph.Validate("paragraph").Concat(
            Level is < 1 or > 9 ? new[] { "level is 1 to 9" } : Array.Empty<string>());
}

/// <summary>The ordered paragraphs' own list numbers, in order, match the constraint:
/// an exact list, or a 1-step run from..to.</summary>
public sealed record ListNumberingSequenceParameters : IValidatableParameters
{
    public required ParagraphLocator Paragraphs { get; init; }
    public int? From { get; init; }
    public int? To { get; init; }
    public IReadOnlyList<int>? Numbers { get; init; }

    public IEnumerable<string> Validate()
    {
        var fromParagraphs = Paragraphs.Validate("paragraphs");
        // Exactly one shape is accepted: Numbers alone, or From and To together with To ≥ From.
        // From equal to To gives a one-number run, and an empty Numbers list passes.
        var ok = (Numbers is null && From is not null && To is not null && To >= From)
              || (Numbers is not null && From is null && To is null);
        // With Numbers null the bounds are missing, partial or reversed; otherwise bounds were
        // given alongside it.
        var onShape = ok
            ? Array.Empty<string>()
            : Numbers is null
                ? new[] { "give numbers, or from and to (to ≥ from)" }
                : new[] { "give numbers or from/to, not both" };
        return fromParagraphs.Concat(onShape);
    }

    /// <summary>
    /// Only meaningful once Validate passed: with Numbers null both bounds must be set, or Value
    /// throws. The run is inclusive, so From=3, To=5 counts 5-3+1 = 3 numbers: 3, 4, 5.
    /// </summary>
    internal IReadOnlyList<int> Expected =>
        Numbers ?? new List<int>(Enumerable.Range(From!.Value, To!.Value - From.Value + 1)).AsReadOnly();
}
