using System.Collections.Generic;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Common;

/// <summary>Checker "doc_property_equals": a document property equals a value under the matching options.</summary>
public sealed record DocPropertyEqualsParameters : TextMatchOptions, IValidatableParameters
{
    /// <summary>Property name, or custom:&lt;name&gt; for a custom property.</summary>
    public required string Prop { get; init; }

    /// <summary>Expected value.</summary>
    public required string Value { get; init; }

    /// <summary>Reports why these parameters are unusable, or nothing when they are fine.</summary>
    /// <returns>One message per validation problem; empty when valid.</returns>
    public IEnumerable<string> Validate()
    {
        // Only whether Prop resolves matters here; the resolved property itself is discarded.
        if (!DocumentProperties.TryResolve(Prop, out _))
        {
            // Listing every known name lets the task author correct the prop without looking the
            // names up elsewhere.
            yield return
                $"prop '{Prop}' is not a document property; use one of {string.Join(", ", DocumentProperties.KnownPropertyNames)} or custom:<name>";
        }
    }
}
