/*
 * Tests OpenFileCopy on two things: copying a file that another stream still holds open for
 * writing, and picking a free name in a directory. Each test instance gets its own temporary
 * directory, which Dispose deletes.
 */
namespace Privaria.Office.Windows.Tests;

public sealed class OpenFileCopyTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("openfilecopy-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void A_file_held_open_for_writing_is_copied_over_a_longer_destination()
    {
        string source = Path.Combine(_dir, "report.xlsx");
        string destination = Path.Combine(_dir, "copy.xlsx");
        File.WriteAllText(destination, "an older and much longer copy");
        // FileShare.Read lets Copy read the file while this stream keeps write access. The
        // destination is longer than the new content, so reading back exactly "saved" shows that
        // none of the old tail is left behind.
        using (var holder = new FileStream(source, FileMode.Create, FileAccess.ReadWrite, FileShare.Read))
        {
            holder.Write("saved"u8);
            // Pushes the written bytes to the file before Copy reads it.
            holder.Flush();

            OpenFileCopy.Copy(source, destination);
        }

        Assert.Equal("saved", File.ReadAllText(destination));
    }

    /// <summary>
    /// The suffix goes before the last extension and counts up from 2. Taken names are compared
    /// ignoring case, so REPORT.XLSX blocks report.xlsx, and a name without an extension just gets
    /// the suffix appended.
    /// </summary>
    [Theory]
    [InlineData("report.xlsx", new string[0], "report.xlsx")]
    [InlineData("report.xlsx", new[] { "report.xlsx" }, "report-2.xlsx")]
    [InlineData("report.xlsx", new[] { "REPORT.XLSX", "report-2.xlsx" }, "report-3.xlsx")]
    [InlineData("deck.v2.pptx", new[] { "deck.v2.pptx" }, "deck.v2-2.pptx")]
    [InlineData("notes", new[] { "notes" }, "notes-2")]
    public void A_taken_name_gets_the_next_free_suffix_before_its_extension(string name, string[] taken, string expected)
    {
        string[] takenPaths = [.. taken.Select(t => Path.Combine(_dir, t))];

        Assert.Equal(Path.Combine(_dir, expected), OpenFileCopy.UniqueDestination(_dir, name, takenPaths));
    }
}
