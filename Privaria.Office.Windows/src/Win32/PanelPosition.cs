/*
 * Names two panel placements; Bottom has value zero, so it is the enum's default.
 */
namespace Privaria.Office.Windows.Win32;

public enum PanelPosition
{
    Bottom,
    Top
}
