namespace Privaria.Grader.Core.Checks.Excel;

/// <summary>A table has a name.</summary>
public sealed record TableNameParameters : TableParameters
{
 /// <summary>The name.</summary>
 public required string Name { get; init; }
}

/// <summary>A table has a stripes, bands or filter button option.</summary>
public sealed record TableStyleOptionParameters : TableParameters
{
 /// <summary>The option.</summary>
 public required TableStyleOption Option { get; init; }

 /// <summary>Whether the option is on.</summary>
 public bool Value { get; init; } = true;
}

/// <summary>A table uses the given built-in style.</summary>
public sealed record TableStyleIsParameters : TableParameters
{
 /// <summary>The style.</summary>
 public required string Style { get; init; }
}

/// <summary>A table was converted to a range.</summary>
public sealed record TableConvertedToRangeParameters : SheetRangeParameters
{
 /// <summary>Whether the formatting must be left alone.</summary>
 public bool KeepFormatting { get; init; } = true;
}
