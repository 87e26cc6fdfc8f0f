using System.Collections.Generic;
using System.Linq;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Common;

/// <summary>Checker "personal_info_removed" ("doc_inspected_personal_info" in Excel): a document carries no personal information it should not.</summary>
public sealed record PersonalInfoRemovedParameters : IValidatableParameters
{
    /// <summary>Document properties that must not hold any value.</summary>
    public IReadOnlyList<string> Props { get; init; } = DefaultProps;

    /// <summary>Whether the remove-personal-information setting must also be on.</summary>
    public bool RequireFlag { get; init; } = true;

    /// <summary>Default properties that must be empty.</summary>
    public static readonly IReadOnlyList<string> DefaultProps = ["creator", "lastModifiedBy"];

    /// <summary>Reports why these parameters are unusable, or nothing when they are fine.</summary>
    /// <returns>One message per validation problem; empty when valid.</returns>
    public IEnumerable<string> Validate()
    {
        // An empty list or a false flag alone still leaves something to check; only both together
        // leave nothing, so one message covers that case.
        if (Props.Count == 0 && !RequireFlag)
        {
            yield return "props is empty and requireFlag is false, so nothing would be checked";
        }

        // Each unresolvable name gets its own message, so all bad entries surface in one pass, and
        // a repeated bad name is reported per occurrence.
        foreach (string prop in Props.Where(p => !DocumentProperties.TryResolve(p, out _)))
        {
            yield return "prop '" + prop + "' is not a document property";
        }
    }
}
