namespace Privaria.Grader.Core.Catalog;

/// <summary>One catalogued checker type, exposed so editor tooling can render a parameter form per checker.</summary>
/// <param name="Type">Checker type such as "doc_property_equals".</param>
/// <param name="Status">Whether the checker is usable in a task definition.</param>
/// <param name="Reason">Why the checker is blocked or not applicable; null when there is nothing to add.</param>
public sealed record CatalogEntry(string Type, CatalogStatus Status, string? Reason = null);
