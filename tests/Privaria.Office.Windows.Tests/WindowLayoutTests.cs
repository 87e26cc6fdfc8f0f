using Privaria.Office.Windows.Win32;

namespace Privaria.Office.Windows.Tests;

public class WindowLayoutTests
{
    [Fact]
    public void Default_options_put_the_panel_under_office_on_a_full_hd_work_area()
    {
        var plan = WindowLayout.Compute(new PixelRect(0, 0, 1920, 1040), new LayoutOptions());

        Assert.Equal(new PixelRect(0, 0, 1920, 1040), plan.WorkArea);
        Assert.Equal(new PixelRect(0, 0, 1920, 728), plan.Office);
        Assert.Equal(new PixelRect(0, 728, 1920, 1040), plan.Panel);
    }

    // Work areas off the origin (a monitor left of the primary, a taskbar on top), odd heights
    // where the office share rounds half away from zero, and an empty area.
    [Theory]
    [InlineData(-1280, 100, 0, 1123, 0.5, PanelPosition.Bottom, 612)]
    [InlineData(-1280, 100, 0, 1123, 0.5, PanelPosition.Top, 611)]
    [InlineData(0, 40, 1366, 768, 0.6, PanelPosition.Bottom, 477)]
    [InlineData(0, 40, 1366, 768, 0.6, PanelPosition.Top, 331)]
    [InlineData(0, 0, 800, 0, 0.7, PanelPosition.Bottom, 0)]
    public void Office_and_panel_share_the_work_area_at_one_split_edge(
        int left, int top, int right, int bottom, double fraction, PanelPosition panel, int split)
    {
        var work = new PixelRect(left, top, right, bottom);
        var plan = WindowLayout.Compute(work, new LayoutOptions { OfficeFraction = fraction, Panel = panel });

        var (upper, lower) = panel == PanelPosition.Top ? (plan.Panel, plan.Office) : (plan.Office, plan.Panel);
        Assert.Equal(work with { Bottom = split }, upper);
        Assert.Equal(work with { Top = split }, lower);
        Assert.Equal((int)Math.Round(work.Height * fraction, MidpointRounding.AwayFromZero), plan.Office.Height);
    }

    [Fact]
    public void Invisible_frame_is_added_back_per_side()
    {
        // A window whose visible frame is inset 7 px left, right and bottom but not on top.
        var window = new PixelRect(10, 10, 110, 110);
        var visible = new PixelRect(17, 10, 103, 103);

        var moved = WindowLayout.CompensateInvisibleFrame(new PixelRect(0, 0, 500, 300), window, visible);

        Assert.Equal(new PixelRect(-7, 0, 507, 307), moved);
    }
}
