namespace Privaria.Grader.Core.Opc;

/// <summary>
/// A property-name reference inside an OPC property metadata-set.
/// </summary>
/// <param name="Set">The metadata-set this property belongs to.</param>
/// <param name="Name">The property name within <paramref name="Set"/>.</param>
public readonly record struct PropertyKey(PropertySet Set, string Name)
{
    /// <summary>
    /// Renders the property key for diagnostics. Keys in the
    /// <see cref="PropertySet.Custom"/> set are prefixed with <c>custom:</c>;
    /// all other keys render as the bare property name.
    /// </summary>
    public override string ToString() => Set switch
    {
        PropertySet.Custom => $"custom:{Name}",
        _ => Name
    };
}
