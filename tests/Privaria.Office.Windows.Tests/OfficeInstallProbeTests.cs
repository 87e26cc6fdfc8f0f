/*
 * Tests the pure parsing helpers of OfficeInstallProbe: the ProgId for each app, the major version
 * in a CurVer value, and the executable in a local server command line.
 */
using Privaria.Exam.Package;

namespace Privaria.Office.Windows.Tests;

public class OfficeInstallProbeTests
{
    [Theory]
    [InlineData(ExamApp.Word, "Word.Application")]
    [InlineData(ExamApp.Excel, "Excel.Application")]
    [InlineData(ExamApp.PowerPoint, "PowerPoint.Application")]
    public void Each_app_has_its_prog_id(ExamApp app, string progId) =>
        Assert.Equal(progId, OfficeInstallProbe.ProgIdFor(app));

    /// <summary>
    /// The major version is the number after the ProgId, so "Excel.Application.16" gives 16; no
    /// suffix, or an empty one after the dot, gives null.
    /// </summary>
    [Theory]
    [InlineData("Excel.Application.16", 16)]
    [InlineData("PowerPoint.Application.15", 15)]
    [InlineData("Word.Application", null)]
    [InlineData("Word.Application.", null)]
    public void Major_version_is_the_cur_ver_suffix(string curVer, int? major) =>
        Assert.Equal(major, OfficeInstallProbe.ParseMajorVersion(curVer));

    /// <summary>
    /// A quoted path is taken from inside the quotes. An unquoted path keeps its inner spaces, is
    /// trimmed, and loses its switch in either letter case, with or without an extension. Empty
    /// quotes, an unclosed quote, blank input and null all give null.
    /// </summary>
    [Theory]
    [InlineData("\"C:\\Program Files\\Microsoft Office\\root\\Office16\\EXCEL.EXE\" /automation",
        "C:\\Program Files\\Microsoft Office\\root\\Office16\\EXCEL.EXE")]
    [InlineData("  C:\\Program Files\\Office16\\WINWORD.EXE /Automation",
        "C:\\Program Files\\Office16\\WINWORD.EXE")]
    [InlineData("C:\\Office\\POWERPNT /automation", "C:\\Office\\POWERPNT")]
    [InlineData("\"\" /automation", null)]
    [InlineData("\"C:\\Office16\\EXCEL.EXE /automation", null)]
    [InlineData("   ", null)]
    [InlineData(null, null)]
    public void Executable_is_read_from_the_local_server_command_line(string? commandLine, string? exe) =>
        Assert.Equal(exe, OfficeInstallProbe.ParseExecutable(commandLine));
}
