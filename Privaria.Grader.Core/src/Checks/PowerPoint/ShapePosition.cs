using Privaria.Grader.Core.Matching;

namespace Privaria.Grader.Core.Checks.PowerPoint;

/// <summary>
/// The one place a check learns where a shape is on the slide.
/// <para>
/// The tolerance a check allows, where its brief fixes none, defaults to 0.05 in.
/// </para>
/// </summary>
internal static class ShapePosition
{
    public static readonly double DefaultTolerance = Units.InchesToEmu(0.05);

    /// <summary>Whether a shape lies in the named region of the slide.</summary>
    /// <remarks>
    /// Its centre is what is measured against the slide's halves.
    /// </remarks>
    public static bool InRegion(Rect shape, Rect slide, SlideRegion region)
    {
        // A centre exactly on the vertical midline counts as right, and one exactly on the
        // horizontal midline counts as bottom.
        bool left = shape.CenterX < slide.CenterX;
        bool top = shape.CenterY < slide.CenterY;

        return region switch
        {
            SlideRegion.Left => left,
            SlideRegion.Right => !left,
            SlideRegion.Top => top,
            SlideRegion.Bottom => !top,
            SlideRegion.TopLeft => left && top,
            SlideRegion.TopRight => !left && top,
            SlideRegion.BottomLeft => left && !top,
            SlideRegion.BottomRight => !left && !top,
            _ => false,
        };
    }

    /// <summary>A shape's frame, or a check failure when the shape has none.</summary>
    public static Rect BoundsOf(PptShape shape)
    => shape.Bounds ?? throw new CheckFailedException($"Không xác định được vị trí của {shape}.");

    /// <summary>
    /// An explicit tolerance wins even when zero. Only an absent one falls back to 0.05 in, which
    /// is 45720 EMU at 914400 EMU per inch.
    /// </summary>
    public static double Tolerance(Length? tolerance)
    => tolerance?.Emu ?? DefaultTolerance;
}
