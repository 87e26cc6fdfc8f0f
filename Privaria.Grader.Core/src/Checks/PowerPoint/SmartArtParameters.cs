using System.Text.Json;
using System.Text.Json.Serialization;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// Tham số của check layout SmartArt: <see cref="Layout"/> là uniqueId của layout cần có, so với
/// <see cref="SmartArt.LayoutId"/>.
/// </summary>
/// <seealso cref="SmartArtNodesParameters"/>
public sealed record SmartArtLayoutParameters
{
    /// <summary>Slide chứa SmartArt.</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>Shape SmartArt trên slide — không có thì chọn theo loại SmartArt.</summary>
    public ShapeSelector? Shape { get; init; }

    /// <summary>uniqueId của layout cần có.</summary>
    public required string Layout { get; init; }
}

/// <summary>
/// Tham số của check node SmartArt: <see cref="Nodes"/> là text các node cấp trên cùng cần có, so với
/// <see cref="SmartArt.Nodes"/>.
/// </summary>
/// <seealso cref="SmartArtLayoutParameters"/>
public sealed record SmartArtNodesParameters
{
    /// <summary>Slide chứa SmartArt.</summary>
    public required SlideSelector Slide { get; init; }

    /// <summary>Shape SmartArt trên slide — không có thì chọn theo loại SmartArt.</summary>
    public ShapeSelector? Shape { get; init; }

    /// <summary>Text các node cấp trên cùng theo thứ tự.</summary>
    public required IReadOnlyList<string> Nodes { get; init; }

    /// <summary>
    /// Unlike Slide and Nodes, this setting is not required, so it is false whenever the parameters
    /// leave it out.
    /// </summary>
    public bool ReplacesText { get; init; }
}
