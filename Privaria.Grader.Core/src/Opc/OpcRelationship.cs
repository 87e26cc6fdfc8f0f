namespace Privaria.Grader.Core.Opc;

/// <summary>
/// One relationship of a .rels part.
/// </summary>
/// <param name="Id">The relationship id (<c>rId1</c>) that markup refers to.</param>
/// <param name="Type">The relationship type URI.</param>
/// <param name="Target">The target as written in the .rels part.</param>
/// <param name="IsExternal">Whether the target is outside the package (a URL or a file path).</param>
/// <param name="TargetPart">The resolved part name of an internal target; null when external.</param>
public sealed record OpcRelationship(string Id, string Type, string Target, bool IsExternal, string? TargetPart);
