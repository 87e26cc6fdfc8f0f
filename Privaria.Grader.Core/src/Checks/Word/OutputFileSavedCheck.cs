using System.Text;
using Privaria.Exam.Package;
using Privaria.Grader.Core.Engine;
using Privaria.Grader.Core.Matching;
using Privaria.Grader.Core.Opc;

namespace Privaria.Grader.Core.Checks.Word;

/// <summary>
/// Whether a file with the expected name and format was saved into the run's output folder.
/// The file is found from the folder listing and its format is judged from its content.
/// </summary>
[Check(ExamApp.Word, "output_file_saved")]
public sealed class OutputFileSavedCheck : WordCheck<OutputFileSavedParameters>
{
    internal override CheckResult Grade(WordCheckContext context, OutputFileSavedParameters parameters)
    {
        // The enum name lowercased is the extension, e.g. Docx gives ".docx".
        var ext = "." + parameters.Format.ToString().ToLowerInvariant();
        // The expected name is trimmed and listed names are trimmed too, so stray spaces on either
        // side still match, case-insensitively.
        var expected = parameters.Name.Trim() + ext;
        var dir = context.Check.Input.OutputDir;
        // A missing output folder counts as no file found, not as an error.
        var found = Directory.Exists(dir)
            ? Directory.EnumerateFiles(dir).FirstOrDefault(f =>
                string.Equals(Path.GetFileName(f).Trim(), expected, StringComparison.OrdinalIgnoreCase))
            : null;
        if (found is null)
        {
            var present = Directory.Exists(dir)
                ? string.Join(", ", Directory.EnumerateFiles(dir).Select(Path.GetFileName))
                : "";
            // The fail result lists what is present so the grader shows which names the candidate
            // did use; an empty folder shows as "(trống)".
            return CheckResult.Fail(
                $"Không thấy tệp \"{expected}\" trong thư mục Documents.",
                expected,
                present.Length == 0 ? "(trống)" : present);
        }

        var format = FormatProblem(found, parameters);
        return CheckResult.From(
            format is null,
            $"Đã lưu \"{expected}\" đúng định dạng.",
            $"Tệp \"{expected}\" chưa đúng: {format}.",
            expected: expected,
            actual: Path.GetFileName(found));
    }

    /// <summary>
    /// Why <paramref name="file"/> is not what its format claims, judged by its first bytes
    /// (and for txt, by its text), or null when it is.
    /// </summary>
    private static string? FormatProblem(string file, OutputFileSavedParameters parameters)
    {
        byte[] head;
        using (var stream = File.OpenRead(file))
        {
            // Reads at most eight bytes; a shorter file yields a shorter head, and an empty file
            // an empty one that matches no signature.
            head = new byte[Math.Min(8, stream.Length)];
            stream.ReadExactly(head);
        }

        var ascii = Encoding.ASCII.GetString(head);
        // Only the first two bytes are compared, but a file under four bytes is never treated as a
        // ZIP.
        var zip = head.Length >= 4 && head[0] == 0x50 && head[1] == 0x4B;
        switch (parameters.Format)
        {
            case OutputFormat.Pdf:
                return ascii.StartsWith("%PDF", StringComparison.Ordinal) ? null : "không phải tệp PDF";
            // XPS is a ZIP package ("PK").
            case OutputFormat.Xps:
                return zip ? null : "không phải tệp XPS";
            case OutputFormat.Rtf:
                return ascii.StartsWith("{\\rtf", StringComparison.Ordinal) ? null : "không phải tệp RTF";
            case OutputFormat.Txt:
                // Text is judged by rejecting known binary signatures, not by proving the bytes
                // are text.
                if (zip || ascii.StartsWith("%PDF", StringComparison.Ordinal)
                    || head.Take(2).SequenceEqual<byte>([0xD0, 0xCF])) // OLE2 compound file (legacy doc, xls, ppt)
                {
                    return "không phải văn bản thuần (plain text)";
                }

                // The document's text must be there too, so an empty .txt does not pass.
                var contains = parameters.Contains;
                // Without a Contains value any non-binary file passes, including an empty one.
                return contains is null
                       || TextMatcher.Contains(ReadText(file), contains, new TextMatchOptions { IgnoreCase = true })
                    ? null
                    : $"không có nội dung \"{contains}\" của tài liệu";

            default:
                return WordPackageProblem(file, parameters);
        }
    }

    /// <summary>
    /// The OOXML formats docx/dotx/docm/dotm: the content type of the main part names the kind
    /// of document, and the fragment, if given, must appear in a body paragraph. null when the
    /// file holds.
    /// </summary>
    private static string? WordPackageProblem(string file, OutputFileSavedParameters parameters)
    {
        // Docx and any other format falling through get the plain document content type.
        var required =
            parameters.Format switch
            {
                OutputFormat.Dotx => WordNames.TemplateContentType,
                OutputFormat.Docm => WordNames.MacroDocumentContentType,
                OutputFormat.Dotm => WordNames.MacroTemplateContentType,
                _ => WordNames.DocumentContentType,
            };
        try
        {
            using var package = OpcPackageReader.Open(file);
            var main = package.MainPartName;
            var contentType = package.ContentType(main);
            // An exact string match, so the content type must be written with the same casing and
            // no parameters.
            if (contentType != required)
            {
                return $"nội dung là {contentType}, không phải {parameters.Format.ToString().ToLowerInvariant()}";
            }

            // The body, not the package: the content type is what the save wrote, the text is what the
            // document says, and a candidate can do the former without the latter.
            var fragment = parameters.Contains;
            return fragment is null
                || WordDocumentView.Open(package).Paragraphs.Any(
                    p => TextMatcher.Contains(p.Text, fragment, new TextMatchOptions { IgnoreCase = true }))
                    ? null
                    : $"không có nội dung \"{fragment}\" của tài liệu";
        }
        catch (DocumentReadException exception)
        {
            return $"không đọc được như tệp Word ({exception.Message})";
        }
        catch (InvalidDataException exception)
        {
            return $"không đọc được như tệp Word ({exception.Message})";
        }
    }

    private static string ReadText(string file)
    {
        // UTF-8 first, Latin-1 fallback.
        var bytes = File.ReadAllBytes(file);
        try
        {
            using var stream = new MemoryStream(bytes);
            // The throwing UTF-8 decoder makes invalid bytes raise instead of becoming replacement
            // characters, which triggers the fallback.
            using var reader = new StreamReader(stream, new UTF8Encoding(false, true), leaveOpen: true);
            return reader.ReadToEnd();
        }
        catch (DecoderFallbackException)
        {
            // Latin-1 maps every byte to a character, so this fallback never fails.
            return Encoding.Latin1.GetString(bytes);
        }
    }
}
